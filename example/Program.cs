using System;
using System.Windows;
using taltaVel.CeeWriter;

namespace taltaVel.CeeWriter.Example
{
    /// <summary>
    /// A minimal WPF host: it runs the Application that CeementWriter hooks, records two
    /// launch-link touch points and shuts down, so the worker flushes them on Exit.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            app.Startup += new StartupEventHandler(OnStartup);
            app.Run();
        }

        private static void OnStartup(object sender, StartupEventArgs e)
        {
            // Recognized as the printers utility, filed under "Printer Gadget".
            L2RecordTouchPointInfo.RecordTouchPointInfo("control.exe printers addprinter", null, "Devices");
            // Recognized as the privacy statement, always filed under "Promotion".
            L2RecordTouchPointInfo.RecordTouchPointInfo("help/privacy.html", "Gadget", null);
            Application.Current.Shutdown();
        }
    }
}
