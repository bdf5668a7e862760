/*
 * Holds the patient and study details for the current scan and raises change notifications for
 * bindings. The values change only through Init, which copies them from the scan info.
 * AnonymousMode is a separate flag that any caller can toggle.
 */
using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models.Data;

namespace Rentenia.Models;

internal class PatientInfoManager : ObservableObject, IPatientInfoManager
{
    private bool _anonymousMode;

    public bool AnonymousMode
    {
        get => _anonymousMode;
        set => SetProperty(ref _anonymousMode, value);
    }

    private string _patientName = string.Empty;
    private string _patientId = string.Empty;
    private string _patientSex = string.Empty;
    private string _patientAge = string.Empty;
    /// <summary>
    /// Stays MinValue until Init has run.
    /// </summary>
    private DateTime _studyDate = DateTime.MinValue;

    public string PatientName
    {
        get => _patientName;
        private set => SetProperty(ref _patientName, value);
    }

    public string PatientId
    {
        get => _patientId;
        private set => SetProperty(ref _patientId, value);
    }

    public string PatientSex
    {
        get => _patientSex;
        private set => SetProperty(ref _patientSex, value);
    }

    public string PatientAge
    {
        get => _patientAge;
        private set => SetProperty(ref _patientAge, value);
    }

    public DateTime StudyDate
    {
        get => _studyDate;
        private set => SetProperty(ref _studyDate, value);
    }

    public void Init(AdditionalInfoJson additionalInfo)
    {
        PatientName = additionalInfo.ScanInfo.PatientName;
        // Only the ID gets a null fallback; the other strings are copied as given.
        PatientId = additionalInfo.ScanInfo.PatientId ?? string.Empty;
        PatientAge = additionalInfo.ScanInfo.PatientAge;
        PatientSex = additionalInfo.ScanInfo.PatientSex;
        // The text must be exactly eight digits in year, month, day order. Any other text makes
        // ParseExact throw and leaves StudyDate unchanged, though the fields above are already
        // set.
        StudyDate = DateTime.ParseExact(additionalInfo.ScanInfo.StudyDate, "yyyyMMdd", CultureInfo.InvariantCulture);
    }
}
