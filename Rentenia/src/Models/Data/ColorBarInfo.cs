/*
 * Holds a color bar's value range, unit and gray flag, mapped to the JSON keys range, unit and
 * is_gray.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using System.Windows;

namespace Rentenia.Models.Data;

public readonly record struct ColorBarInfo([property: JsonPropertyName("range")] List<float> Range, [property: JsonPropertyName("unit")] string Unit, [property: JsonPropertyName("is_gray")] bool IsGray);

