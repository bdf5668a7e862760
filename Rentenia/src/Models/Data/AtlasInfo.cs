/*
 * Immutable record holding an atlas name together with a float range and its unit label.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct AtlasInfo
{
    public string AtlasName { get; init; }
    public List<float> Range { get; init; }
    public string Unit { get; init; }
}
