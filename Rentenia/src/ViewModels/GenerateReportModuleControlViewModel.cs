/*
 * Builds the editable report fields from scan information and hands them back as report content
 * for PDF generation. LoadData fills the table-name lookup, merges the configured scan info with
 * values produced by the report document (the latter win on equal keys), and then
 * ProcessReportContentItems turns each requested key into an item through CreateReportInfo. Each
 * item goes both into a bound UI collection and into a key dictionary. GetReportData returns that
 * dictionary, so edits made through the UI to the item objects are what the next report renders.
 * In anonymous mode, patient values are replaced before they are shown or logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Models.Report;
using Rentenia.Models.Report.Documents;
using Rentenia.Utility;
using Microsoft.Extensions.Logging;

namespace Rentenia.ViewModels;

public partial class GenerateReportModuleControlViewModel(
    ILogger logger,
    IConfigService configService,
    IReportDocument reportDocument,
    IPatientInfoManager patientInfoManager)
    : ObservableObject
{
    private readonly ILogger _logger = logger;
    private readonly IConfigService _configService = configService;
    private readonly IReportDocument _reportDocument = reportDocument;
    private readonly IPatientInfoManager _patientInfoManager = patientInfoManager;
    public ObservableCollection<ReportContentItem> ReportContentItemsCollection { get; set; } = new();

    public ObservableCollection<ReportContentItem> ReportContentSummaryItemsCollection { get; set; } = new();

    /// <summary>
    /// Holds the main and summary items together, keyed by item key. Because entries are added with
    /// Add, a key listed in both the main and summary key sets throws.
    /// </summary>
    private readonly Dictionary<string, ReportContentItem> _reportContentItemDictionary = new();

    private readonly Dictionary<string, string> _sexDictionary = new()
    {
        { "M", RenteniaUtility.GetResourceByResourceKey("ReportItemM") },
        { "F", RenteniaUtility.GetResourceByResourceKey("ReportItemF") },
        { "O", RenteniaUtility.GetResourceByResourceKey("ReportItemO") }
    };

    private string _resultPath = string.Empty;
    /// <summary>
    /// Maps a table key, with the "AnImage_" prefix removed, to its localized display name. These
    /// entries become the options of every "TableName" item.
    /// </summary>
    private readonly Dictionary<string, string> _tableDictionary = [];

    public Task LoadData(DataBlock dataBlock)
    {
        // The dialog loads inside Task.Run, and the bound collection may only change on the UI thread.
        Application.Current.Dispatcher.Invoke(ReportContentItemsCollection.Clear);
        _reportContentItemDictionary.Clear();
        _resultPath = dataBlock.ResultPath;
        _logger.LogInformation("loading report data");
        foreach (var t in _configService.GetPerfusionTables())
        {
            // A table named "AnImage_X" gets the key "X", and that key is also used as the
            // resource key for its display name.
            var key = RenteniaUtility.TrimPrefix(t, "AnImage_");
            _tableDictionary.Add(key, RenteniaUtility.GetResourceByResourceKey(key));
        }

        // A copy is made, so that the overrides below do not change the dictionary the config
        // service returned.
        var scanInfoDictionary = new Dictionary<string, string>(_configService.GetScanInfoDictionary());
        foreach (var i in _reportDocument.GenerateReportItems(_configService.GetCbfAtlasInfo(), _resultPath))
            scanInfoDictionary[i.Key] = i.Value;

        // This step runs only after _tableDictionary is filled, because CreateReportInfo reads
        // that dictionary for table-name items.
        ProcessReportContentItems(scanInfoDictionary);
        return Task.CompletedTask;
    }

    public ReportContent GetReportData()
    {
        return new ReportContent
        {
            ResultPath = _resultPath,
            ModuleConfigBase = _configService.GetCbfAtlasInfo(),
            ReportContentItems = _reportContentItemDictionary
        };
    }

    [RelayCommand]
    public void CheckedSexToggle(Sex param)
    {
        // SexValue holds the option's display name, not its code, which matches what
        // CreateReportInfo sets for a preselected option.
        if (param.Parent is not null)
            param.Parent.SexValue = param.Name;
    }

    [RelayCommand]
    public void CheckedTableNameToggle(ReportContentItemTableNames param) =>
        _reportDocument.RefreshReportItemSummary(ReportContentSummaryItemsCollection, param);

    private void ProcessReportContentItems(Dictionary<string, string> dict)
    {
        // Today's date is added in the same yyyyMMdd format that CreateReportInfo parses, so a
        // "ReportDate" key becomes a date item. Add throws if the merged data already has a
        // ReportDate key.
        dict.Add("ReportDate", DateTime.Now.ToString("yyyyMMdd"));

        foreach (var itemMeta in _reportDocument.GetReportItemKeys())
        {
            // A key with no value in the merged data gets an empty string, so the item is still
            // created and shown blank.
            var info = CreateReportInfo(itemMeta, dict.GetValueOrDefault(itemMeta.ItemKey, string.Empty));
            Application.Current.Dispatcher.Invoke(() => { ReportContentItemsCollection.Add(info); });
            _reportContentItemDictionary.Add(itemMeta.ItemKey, info);
        }

        foreach (var itemMeta in _reportDocument.GetReportItemSummaryKeys())
        {
            var info = CreateReportInfo(itemMeta, dict.GetValueOrDefault(itemMeta.ItemKey, string.Empty));
            Application.Current.Dispatcher.Invoke(() => { ReportContentSummaryItemsCollection.Add(info); });
            _reportContentItemDictionary.Add(itemMeta.ItemKey, info);
        }
    }

    private ReportContentItem CreateReportInfo(Models.Report.Documents.ReportItemMeta itemMeta, string value)
    {
        // Only PLD carries a unit. For that item, commas in the value are later turned into
        // hyphens, for example "1500,2000" becomes "1500-2000".
        string unitStr = itemMeta.ItemKey == "PLD" ? "ms" : "";

        if (_patientInfoManager.AnonymousMode)
            value = GetAnonymizedValue(itemMeta.ItemKey, value);
        // Logged after anonymizing, so anonymous mode keeps patient data out of the log too.
        _logger.LogInformation($"Loading report item, key = {itemMeta.ItemKey}, value = {value}");

        // Only the first run of digits is kept, so "045Y" becomes "45". A value with no digits, or
        // with too many digits to fit an int, is left as it is.
        if (itemMeta.ItemKey.Contains("Age"))
        {
            var match = System.Text.RegularExpressions.Regex.Match(value, @"\d+");
            if (match.Success && int.TryParse(match.Value, out int age))
                value = $"{age}";
        }

        // Keys are matched by substring, in a fixed order: Date, then Sex, then TableName. A key
        // containing more than one of these takes the first branch that matches. A value that does
        // not parse as yyyyMMdd leaves DateTimeValue null, while the anonymized "19000101" becomes
        // 1 January 1900.
        if (itemMeta.ItemKey.Contains("Date"))
        {
            return new ReportContentItemDate()
            {
                Key = itemMeta.ItemKey,
                Name = Application.Current.TryFindResource("ReportItem" + itemMeta.ItemKey) as string ??
                       itemMeta.ItemKey,
                DateTimeValue = DateTime.TryParseExact(value, "yyyyMMdd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var dt)
                    ? dt
                    : null
            };
        }

        if (itemMeta.ItemKey.Contains("Sex"))
        {
            var reportContentItemSex = new ReportContentItemSex
            {
                Key = itemMeta.ItemKey,
                Name = Application.Current.TryFindResource("ReportItem" + itemMeta.ItemKey) as string ??
                       itemMeta.ItemKey
            };
            // An option is preselected only when the value equals its code exactly. An empty value
            // therefore checks nothing and leaves SexValue unset, and anonymous mode checks "O".
            foreach (var sexPair in _sexDictionary)
            {
                var sexOption = new Sex
                {
                    GroupName = "GroupSex",
                    Name = Application.Current.TryFindResource("ReportItem" + sexPair.Key) as string ?? sexPair.Key,
                    Value = sexPair.Key,
                    IsChecked = value == sexPair.Key,
                    Parent = reportContentItemSex
                };
                reportContentItemSex.SexOptions.Add(sexOption);
                if (sexOption.IsChecked) // set value if match
                    reportContentItemSex.SexValue = sexOption.Name;
            }

            return reportContentItemSex;
        }

        if (itemMeta.ItemKey.Contains("TableName"))
        {
            var reportContentItemOption = new ReportContentItemOption
            {
                Key = itemMeta.ItemKey,
                Name = Application.Current.TryFindResource("ReportItem" + itemMeta.ItemKey) as string ??
                       itemMeta.ItemKey
            };
            // Every known table becomes an option, and none is preselected here.
            foreach (var tablePair in _tableDictionary)
            {
                var optionItem = new ReportContentItemTableNames
                {
                    Name = tablePair.Value,
                    Value = tablePair.Key
                };
                reportContentItemOption.TableNameOptions.Add(optionItem);
            }

            return reportContentItemOption;
        }

        return new ReportContentItem
        {
            Key = itemMeta.ItemKey, Name =
                Application.Current.TryFindResource("ReportItem" + itemMeta.ItemKey) as string ?? itemMeta.ItemKey,
            Value = unitStr == "" ? value ?? "" : value.Replace(",", "-"),
            Unit = unitStr,
            MaxTextLength = itemMeta.MaxTextLength
        };
    }

    /// <summary>
    /// Empty values stay empty, so anonymous mode does not invent data for blank fields. Keys that
    /// are not listed keep their original value.
    /// </summary>
    private string GetAnonymizedValue(string itemKey, string originalValue)
    {
        if (originalValue == "") return string.Empty;

        return itemKey switch
        {
            "PatientID" => "",
            "PatientSex" => "O",
            "PatientName" => "Anonymous",
            "StudyDate" => "19000101",
            "PatientBirthDate" => "19000101",
            _ => originalValue
        };
    }
}
