/*
 * Entry point: runs Velopack's startup handling, showing a message on the first run after
 * installation, then creates and runs the WPF App. An exception escaping either step is shown in a
 * message box, and the program then returns.
 */
using System;
using System.Windows;
using Velopack;

namespace IxmeZo;

public class Program
{
    /// <summary>
    /// WPF requires the main thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Velopack handling runs before any WPF object is created.
            VelopackApp.Build().OnFirstRun(_ =>
                               {
                                   MessageBox.Show("软件安装成功。后续请使用桌面快捷方式访问本软件。");
                               })
                       .Run();

            App app = new App();
            app.Run();
        }
        catch (Exception ex)
        {
            // fatal error: show details and exit
            MessageBox.Show($"Unhandled exception: {ex}");
            return;
        }
    }
}
