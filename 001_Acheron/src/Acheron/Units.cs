using Windows.Foundation;

namespace Acheron;

public static class Units
{
    public static double s(double x) => Screen.s(x);

    public static double S => Screen.scale;
}
