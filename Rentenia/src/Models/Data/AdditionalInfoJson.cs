using System.Collections.Generic;

namespace Rentenia.Models.Data;

/// <summary>
/// The result folder's additional_info.json, read by DataBlockLoader. Every collection defaults to
/// empty, so a result without a section still loads.
/// </summary>
public record AdditionalInfoJson
{
    public ScanInfo ScanInfo { get; init; }
    public MenuConfig[] Menu { get; init; } = [];
    public Dictionary<string, ModuleConfigBase> Modules { get; init; } = [];
    public List<AxialImage> AxialImages { get; init; } = [];
    public List<AtlasInfo> AtlasInfoList { get; init; } = [];
    public Dictionary<string, AtlasInfo> AtlasInfoListDict { get; init; } = [];
    public List<MosaicImageInfo> MosaicImageInfoList { get; init; } = [];
    public List<RoiOverlayInfo> MosaicRoiOverlayInfoList { get; init; } = [];
    public List<AxialOverviewImageInfo> AxialOverviewImageInfoList { get; init; } = [];
}
