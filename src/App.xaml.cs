using System;
using System.Threading;
using System.Windows;

namespace FileSplitJoin;

/// <summary>
/// Holds both running markers for the program's whole life, then runs a command-line mode or opens
/// the main window. The modes show no window and no dialog: a failure is exit code 1.
/// </summary>
public partial class App : Application
{
    Mutex? local, global;
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        string mode = e.Args.Length > 0 ? e.Args[0] : "";
        bool windowless = mode is "--self-test" or "--compatibility-test" or "--export-icon";
        try
        {
            local = new Mutex(false, @"Local\FreeFileSplitJoin.8.Running");
            global = RunningMarker.OpenGlobal();
            if (!windowless) { new MainWindow(e.Args).Show(); return; }
            // Both tests write their report before they throw, so a failure still leaves it.
            if (mode == "--self-test") await SelfTest.Run(e.Args[1]);
            else if (mode == "--compatibility-test") await CompatibilitySelfTest.Run(e.Args[1]);
            else IconExporter.Export(e.Args[1], "split");
            Shutdown(0);
        }
        catch (Exception ex)
        {
            if (!windowless) MessageBox.Show(ex.Message, "Free File Split Join", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown(1);
        }
    }
    protected override void OnExit(ExitEventArgs e) { global?.Dispose(); local?.Dispose(); base.OnExit(e); }
}
