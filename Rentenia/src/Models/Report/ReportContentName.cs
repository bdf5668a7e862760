namespace Rentenia.Models.Report;

/// <summary>
/// Keys of the report items that every ASL report shows; a document names them with nameof.
/// </summary>
public enum ReportContentName
{
    PatientID,
    PatientName,
    PatientSex,
    PatientBirthDate,
    ManufacturerModelName,
    StudyDate,
    ASLType,
    ReportDate,
    PLD
}
