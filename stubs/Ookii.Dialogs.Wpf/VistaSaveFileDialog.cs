// Stand-in for the package Ookii.Dialogs.Wpf, written for this project.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf;

/// <summary>
/// Save-file dialog; WPF's own <see cref="SaveFileDialog"/> does the work.
/// </summary>
public class VistaSaveFileDialog
{
    public bool OverwritePrompt { get; set; } = true;
    public bool CheckFileExists { get; set; }
    public bool CheckPathExists { get; set; } = true;
    public bool AddExtension { get; set; } = true;
    public string FileName { get; set; } = string.Empty;
    public string Filter { get; set; } = string.Empty;
    public string DefaultExt { get; set; } = string.Empty;

    /// <summary>
    /// Shows the dialog over the active window. True when the user chose a file, which is then in
    /// <see cref="FileName"/>.
    /// </summary>
    public bool? ShowDialog()
    {
        var dialog = new SaveFileDialog
        {
            OverwritePrompt = OverwritePrompt,
            CheckFileExists = CheckFileExists,
            CheckPathExists = CheckPathExists,
            AddExtension = AddExtension,
            FileName = FileName,
            Filter = Filter,
            DefaultExt = DefaultExt
        };
        var result = dialog.ShowDialog();
        if (result == true) FileName = dialog.FileName;
        return result;
    }
}
