/*
 * Bundles a file name with its working directory, computing the extensionless name and the
 * combined path once at construction.
 */
using System.IO;

namespace Rentenia.Models;

public readonly struct ServerFileLocation(string fileName, string workingDirectory)
{
    public readonly string FileName = fileName;
    public readonly string FileNameNoExtension = Path.GetFileNameWithoutExtension(fileName);
    public readonly string WorkingDirectory = workingDirectory;
    public readonly string FullPath = Path.Combine(workingDirectory, fileName);
}
