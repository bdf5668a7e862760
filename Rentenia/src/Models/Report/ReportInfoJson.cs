using Rentenia.Models.Data;
using System.ComponentModel.DataAnnotations;

namespace Rentenia.Models.Report;

/// <summary>
/// Holds report field values as plain strings keyed by string.
/// </summary>
public readonly record struct ReportInfoJson
{
    public Dictionary<string, string> ReportContentItems { get; init; }
}
