/*
 * Represents a source directory that gets zipped into an archive with a timestamp name in the
 * configured temp folder. The constructor fetches a logger from the global service provider, so
 * that provider must already be built before any instance is created. Pack runs the compression on
 * a worker thread and sets ZipPath only after it succeeds; on failure it logs the source directory
 * and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rentenia.Models.Data;

public class DataBlock
{
    public DataBlock(string sourceDir)
    {
        ZipPath = string.Empty;
        ResultPath = string.Empty;
        Key = string.Empty;
        SourceDir = sourceDir;
        _logger = ServiceProviderFactory.ServiceProvider.GetRequiredService<ILogger>();
    }
    
    public string ZipPath { get; private set; }
    
    public string ResultPath { get; set; }
    
    public string Key { get; set; }
    
    public string SourceDir { get; }
    
    public Dictionary<string, string> ArgsDict { get; init; }

    public async Task Pack(CancellationToken token)
    {
        try
        {
            // The name is local time down to ten-thousandths of a second, giving 18 digits
            // followed by .zip.
            var tempFileName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".zip";
            var zipPath = Path.Combine(ServiceConfigurations.TempFolder, tempFileName);
            Directory.CreateDirectory(ServiceConfigurations.TempFolder);
            await Task.Run(() => RenteniaUtility.CreateFromDirectory(SourceDir, zipPath, token), token)
                      .ConfigureAwait(false);
            // Set only after the archive is complete, so a failed or cancelled pack leaves ZipPath
            // unchanged.
            ZipPath = zipPath;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error packing {path}", SourceDir);
            throw;
        }
    }

    private readonly ILogger _logger;
}
