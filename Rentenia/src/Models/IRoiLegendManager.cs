using System.Windows.Media;

namespace Rentenia.Models;

/// <summary>
/// Each item carries a short name, a fullName and a color.
/// </summary>
public interface IRoiLegendManager
{
    void Clear();

    void AddItem(int tabKey, string id, string name, string fullName, Color color);

    /// <summary>
    /// A module's legend: the tab is the module's key and the colour a string such as "#RRGGBB".
    /// </summary>
    void AddItem(string tabKey, string id, string name, string? fullName, string color);
}
