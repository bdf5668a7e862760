/*
 * Entry point: runs the Velopack startup hooks, then creates and runs the App, showing any
 * exception that escapes either step in a message box.
 */
using System;
using Astroke.ViewModels;
using Velopack;

namespace Astroke;

/// <summary>
/// Program
/// </summary>
public class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Velopack runs before the App is created; the first-run callback only shows an
            // installation notice.
            VelopackApp
                .Build()
                .OnFirstRun(_ =>
                {
                    System.Windows.MessageBox.Show("软件安装成功。后续请使用桌面快捷方式访问本软件。");
                })
                .Run();
            var app = new App();
            app.Run();
        }
        catch (Exception e)
        {
            System.Windows.MessageBox.Show($"Unhandled exception: {e}");
        }
    }
}
