using CommunityToolkit.Mvvm.ComponentModel;

namespace Rentenia.Models.Data;

/// <summary>
///     导航栏临时数据类
/// </summary>
public partial class NavigationBarData : ObservableObject
{
    /// <summary>
    ///     标签
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    ///     数据 ID
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    ///     被引用的模块
    /// </summary>
    public string ModuleRef { get; set; } = string.Empty;

    /// <summary>
    /// The source generator turns this into an IsSelected property that raises PropertyChanged, so
    /// bindings update when selection changes. Label has no default and can be null.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected = false;

    /// <summary>
    ///     子级状态数据
    /// </summary>
    public NavigationBarData[] Children { get; set; } = [];
}
