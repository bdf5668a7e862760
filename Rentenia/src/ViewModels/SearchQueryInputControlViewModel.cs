/*
 * Holds the search fields bound to the view; Search copies them into a new SearchQueryCondition
 * and broadcasts it through the weak-reference messenger, and Clear resets every field.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// The typed search conditions. An empty text, date or age puts no limit on that field; Search
/// sends them to the search result list.
/// </summary>
public class SearchQueryInputControlViewModel : ObservableObject
{
    private string _patientName = string.Empty;
    private string _patientId = string.Empty;
    private string _patientSex = string.Empty;
    private string _ageMin = string.Empty;
    private string _ageMax = string.Empty;
    private DateTime? _studyDateStart;
    private DateTime? _studyDateEnd;
    private DateTime? _importTimeStart;
    private DateTime? _importTimeEnd;

    public string PatientName { get => _patientName; set => SetProperty(ref _patientName, value); }

    public string PatientId { get => _patientId; set => SetProperty(ref _patientId, value); }

    /// <summary>
    /// "" for any, else M, F or O.
    /// </summary>
    public string PatientSex { get => _patientSex; set => SetProperty(ref _patientSex, value); }

    /// <summary>
    /// Ages are kept as text and parsed only by Search; a typed value that is not a whole number
    /// falls back to the open end, so AgeMin "abc" with AgeMax "40" gives [0, 40].
    /// </summary>
    public string AgeMin { get => _ageMin; set => SetProperty(ref _ageMin, value); }

    public string AgeMax { get => _ageMax; set => SetProperty(ref _ageMax, value); }

    public DateTime? StudyDateStart { get => _studyDateStart; set => SetProperty(ref _studyDateStart, value); }

    public DateTime? StudyDateEnd { get => _studyDateEnd; set => SetProperty(ref _studyDateEnd, value); }

    public DateTime? ImportTimeStart { get => _importTimeStart; set => SetProperty(ref _importTimeStart, value); }

    public DateTime? ImportTimeEnd { get => _importTimeEnd; set => SetProperty(ref _importTimeEnd, value); }

    public void Search()
    {
        // Each date range is always two strings, with "" for a missing end, while PatientAge is
        // either empty or exactly two numbers; ID and name are trimmed, but sex goes as set.
        var condition = new SearchQueryCondition
        {
            ImportTime = [Format(ImportTimeStart), Format(ImportTimeEnd)],
            StudyDate = [Format(StudyDateStart), Format(StudyDateEnd)],
            PatientId = PatientId.Trim(),
            PatientName = PatientName.Trim(),
            // With one end typed, the other end of the range is open.
            PatientAge = AgeMin == string.Empty && AgeMax == string.Empty
                ? []
                : [int.TryParse(AgeMin, out var min) ? min : 0, int.TryParse(AgeMax, out var max) ? max : 999],
            PatientSex = PatientSex
        };
        // The condition is a new object on each call, so editing fields afterwards does not change
        // one already sent.
        WeakReferenceMessenger.Default.Send(new SearchQueryMessage(condition));
    }

    public void Clear()
    {
        // Clear only resets the fields and sends no message.
        PatientName = PatientId = PatientSex = AgeMin = AgeMax = string.Empty;
        StudyDateStart = StudyDateEnd = ImportTimeStart = ImportTimeEnd = null;
    }

    /// <summary>
    /// Always uses the invariant four-digit year, month and day joined by hyphens, whatever the UI
    /// culture; the time of day is dropped.
    /// </summary>
    private static string Format(DateTime? date) => date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
}
