using System;
using Velopack;

namespace IxvoTia;

static class Program
{
    [STAThread]
    static void Main()
    {
        // Must run first: the updater may handle install or update hooks here and exit before the
        // UI starts.
        VelopackApp.Build().Run();
        MitraDelegate.main();
    }
}
