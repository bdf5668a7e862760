/*
 * A legend entry: a color with a short and a full display name.
 */
using System.Windows.Media;

namespace Rentenia.Models;

public class LegendItem
{
    public Color ItemColor { get; init; }
    public string ItemFullName { get; init; } = string.Empty;
    public string ItemName { get; init; } = string.Empty;
}
