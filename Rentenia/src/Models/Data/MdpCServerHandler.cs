/*
 * Lets a data block reach the base handler's processing only when all four atlas files named in
 * CheckList exist in its source directory; otherwise it returns a failed result carrying an error
 * code.
 */
using Microsoft.Extensions.Logging;

namespace Rentenia.Models.Data;

public class MdpCServerHandler : ServerHandler
{
    public MdpCServerHandler(ILogger logger, RenteniaHttpClientFactory renteniaHttpClientFactory)
        : base(logger, renteniaHttpClientFactory)
    {
    }

    private static readonly string[] CheckList = [
        "AnImage_ArterialTerritories.nii.gz",
        "AnImage_BrainLobes_AAL3.nii.gz",
        "AnImage_CerebrumCerebellum.nii.gz",
        "LimbicSystem.nii.gz"
    ];
    
    public override Task<(bool, string)> ProcessData(DataBlock dataBlock, CancellationToken token)
    {
        // Any stops at the first missing file.
        var isMissing = CheckList.Any(file => !File.Exists(System.IO.Path.Combine(dataBlock.SourceDir, file)));
        if (!isMissing)
        {
            return base.ProcessData(dataBlock, token);
        }

        // The result is already known, so Task.FromResult returns it without doing any
        // asynchronous work.
        return Task.FromResult((false, "RoiAtlasNotFoundError"));
    }
}
