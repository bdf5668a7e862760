using System.Text.Json.Serialization;

namespace Rentenia.Models.Data;

/// <summary>
///     导航栏状态数据类
/// </summary>
public readonly record struct MenuConfig
{
    /// <summary>
    ///     导航栏标识
    /// </summary>
    [JsonPropertyName("id")]
    public string Label { get; init; }

    /// <summary>
    ///     导航栏项目的子集
    /// </summary>
    public MenuItem[] Children { get; init; }
}

/// <summary>
///     导航栏项目
/// </summary>
public readonly record struct MenuItem
{
    /// <summary>
    ///     导航栏项目的标识
    /// </summary>
    [JsonPropertyName("id")]
    public string Label { get; init; }

    /// <summary>
    ///     导航栏项目对应的模块标识
    /// </summary>
    [JsonPropertyName("module_ref")]
    public string ModuleRef { get; init; }
}
