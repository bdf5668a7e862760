using System.Collections.Generic;

namespace Rentenia.Models.Data
{
    public readonly record struct RoiSummaryDataJson
    {
        public bool? Visible { get; init; }
        public List<RoiGroup>? Groups { get; init; }
    }

    public readonly record struct RoiGroup
    {
        public string? Name { get; init; }
        public string? FullName { get; init; }
        /// <summary>
        /// Binds the uppercase JSON key "ID".
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ID")]
        public string? Id { get; init; }
        public string? Color { get; init; }

        public List<RoiData>? Regions { get; init; }
        public int? Score { get; init; }

        /// <summary>
        /// The hyphenated JSON key is not a valid C# name, so it is mapped explicitly.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("Z-Index")]
        public int? ZIndex { get; init; }
    }

    /// <summary>
    /// One region of interest in a group. The paths are relative to the result folder: MaskFilePath
    /// is a multi-frame DICOM mask on the structure's slices, MosaicMaskFilePath the same mask laid
    /// out as the mosaic images are (a PNG, black where empty).
    /// </summary>
    public readonly record struct RoiData
    {
        public string? Name { get; init; }
        public float Volume { get; init; }
        public string? MaskFilePath { get; init; }
        public string? MosaicMaskFilePath { get; init; }
        public List<LocationData>? Locations { get; init; }
    }
}
