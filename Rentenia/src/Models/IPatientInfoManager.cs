/*
 * Declares patient details that Init fills from additional info, with an anonymous-mode switch.
 * Age is held as text, and the study date is not nullable.
 */
using Rentenia.Models.Data;

namespace Rentenia.Models;

public interface IPatientInfoManager
{
    bool AnonymousMode { get; set; }
    string? PatientName { get; }
    string? PatientId { get; }
    string? PatientSex { get; }
    string? PatientAge { get; }
    DateTime StudyDate { get; }

    void Init(AdditionalInfoJson additionalInfo);
}
