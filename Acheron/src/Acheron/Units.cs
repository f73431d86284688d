using Windows.Foundation;

namespace Acheron;

public static class Units
{
    public static double s(double x) => Screen.s(x);

    public static double S => Screen.scale;
}

/// <summary>Lengths scaled from a number itself: 16.s() and 16.S are Units.s(16).</summary>
public static class UnitsAcheron
{
    extension(double x)
    {
        public double s() => Units.s(x);
        public double S => Units.s(x);
    }

    extension(int x)
    {
        public double s() => Units.s(x);
        public double S => Units.s(x);
    }
}
