/*
 * Models report fields as observable items that the UI can bind to and the report document reads
 * as strings through Value. Subclasses override Value: dates format as yyyy-MM-dd and sex mirrors
 * SexValue. ReportContent bundles the field dictionary with the module config and the result
 * folder that the document needs. Sex and ReportContentItemTableNames are selectable options whose
 * IsChecked raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models.Data;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace Rentenia.Models.Report;

/// <summary>
/// 报告参数类。
/// </summary>
public class ReportContentItem : ObservableObject
{
    private string _value = string.Empty;

    /// <summary>
    /// 获取或设置字段名称。
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// 获取或设置字段单位。
    /// </summary>
    public string Unit { get; init; } = string.Empty;

    /// <summary>
    /// 最大文本长度。
    /// </summary>
    public int MaxTextLength { get; init; }

    public string Key { get; init; } = string.Empty;

    /// <summary>
    /// 获取或设置字段值。
    /// </summary>
    public virtual string Value
    {
        get => _value;
        // A null assignment becomes an empty string, so the base Value is never null; SetProperty
        // raises PropertyChanged only when the value actually changes.
        set => SetProperty(ref _value, value ?? string.Empty);
    }
}

public class ReportContentItemDate : ReportContentItem
{
    private DateTime? _dateTimeValue;

    public DateTime? DateTimeValue
    {
        get => _dateTimeValue;
        set => SetProperty(ref _dateTimeValue, value);
    }

    /// <summary>
    /// Only the getter is overridden, so assigning Value still writes the base field, which this
    /// getter never reads; set DateTimeValue instead.
    /// </summary>
    public override string Value
    {
        get
        {
            // An unset date renders as an empty string rather than a default date.
            if (DateTimeValue == null)
                return "";

            return DateTimeValue.Value.ToString("yyyy-MM-dd");
        }
    }
}

public class ReportContentItemOption : ReportContentItem
{
    public ObservableCollection<ReportContentItemTableNames> TableNameOptions { get; init; } = [];
}

public class ReportContentItemSex : ReportContentItem
{
    private string _sexValue = string.Empty;

    public ObservableCollection<Sex> SexOptions { get; init; } = [];

    /// <summary>
    /// Assignments to Value go to the base field; the rendered sex comes only from SexValue.
    /// </summary>
    public override string Value => SexValue;

    public string SexValue
    {
        get => _sexValue;
        // Unlike the base Value, a null assigned here is kept as null.
        set => SetProperty(ref _sexValue, value);
    }
}

public class Sex : ObservableObject
{
    private bool _isChecked = false;

    public string GroupName { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// Back-reference to the owning sex item; it stays null unless set at creation.
    /// </summary>
    public ReportContentItemSex Parent { get; init; }

    /// <summary>
    /// 是否被选中
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }
}

public class ReportContentItemTableNames : ObservableObject
{
    /// <summary>
    /// Table options start out checked.
    /// </summary>
    private bool _isChecked = true;

    public string Name { get; init; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// 是否选中
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }
}

/// <summary>
/// 报告总体参数类。
/// </summary>
public class ReportContent
{
    /// <summary>
    /// Null until assigned; the document tests it with a type pattern, so null or a non-atlas
    /// config yields only the first-page fields.
    /// </summary>
    public ModuleConfigBase ModuleConfigBase;

    /// <summary>
    /// 成像结果路径。
    /// </summary>
    public string ResultPath = string.Empty;

    /// <summary>
    /// 自定义字段。
    /// </summary>
    public Dictionary<string, ReportContentItem> ReportContentItems = [];
}
