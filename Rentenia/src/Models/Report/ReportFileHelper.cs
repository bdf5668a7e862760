using System.IO;
using System.Runtime.InteropServices;

namespace Rentenia.Models.Report;

public static class ReportFileHelper
{
    public static bool IsFileInUse(string filePath)
    {
        try
        {
            // Opening with no sharing fails if any other handle is open, which is the lock test.
            using (File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) // not allow any share
            {
                return false; // success, not locked
            }
        }
        catch (IOException ex)
        {
            // Other IO errors, such as a missing file, report not in use.
            return IsFileLocked(ex); // Only consider as locked if it's a specific lock error
        }
        catch (UnauthorizedAccessException)
        {
            return true; // No permission
        }
    }

    private static bool IsFileLocked(IOException ex)
    {
        // Low 16 bits of the HRESULT hold the Win32 error code compared below.
        var errorCode = Marshal.GetHRForException(ex) & 0xFFFF;
        return errorCode is 32 or 33; // 32 = File is in use, 33 = Another process has locked the file
    }
}
