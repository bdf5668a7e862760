using System.IO;
using System.Runtime.InteropServices;
using WMessageBox = System.Windows.MessageBox;

namespace Rentenia.Models.Report;

public static class ReportImageHelper
{
    /// <summary>
    /// 检查文件是否被其他程序占用。
    /// </summary>
    /// <param name="filePath">文件路径。</param>
    /// <returns>如果文件被占用，返回 true；否则返回 false。</returns>
    public static bool IsFileInUse(string filePath)
    {
        // An exclusive read/write open fails while any other handle is open. A missing file throws
        // FileNotFoundException, whose code is neither 0x20 nor 0x21, so it reports false.
        try
        {
            using FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);

            return false;//文件没有被占用
        }
        catch (IOException ex)
        {
            // 检查是否是由于文件被占用导致的异常
            return IsFileLocked(ex);
        }
        catch (UnauthorizedAccessException)
        {
            // 如果没有足够的权限访问文件
            return true;
        }
    }

    // 判断异常是否是由于文件被占用导致的
    private static bool IsFileLocked(IOException ex)
    {
        static bool IsLockViolation(int hr)
        {
            switch (hr)
            {
                // 0x80070020: The process cannot access the file because it is being used by another process.
                // 0x80070021: The process cannot access the file because another process has locked a portion of the file.
                case 0x20:
                case 0x21:
                    return true;
            }

            return false;
        }

        // The low 16 bits hold the Win32 code: 0x80070020 & 0xFFFF = 0x20.
        int hr = Marshal.GetHRForException(ex) & 0xFFFF;

        return IsLockViolation(hr);
    }
}
