/*
 * Immutable record for one named location with a percentage and volume, read from JSON and able to
 * nest child locations.
 */
using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

public readonly record struct LocationData {
    public required string Name {
        get; init;
    }
    public required float Percentage {
        get; init;
    }
    public required float Volume {
        get; init;
    }
    public float? RegionPercentage {
        get; init;
    }
    public int? Weight {
        get; init;
    }
    /// <summary>
    /// The child list maps to the JSON key SecondLocations and stays null when that key is absent.
    /// </summary>
    [JsonPropertyName("SecondLocations")]
    public List<LocationData>? SubLocations {
        get; init;
    }
}
