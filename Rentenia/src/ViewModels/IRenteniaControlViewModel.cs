/*
 * Declares one method that builds the report module expander view models as a list.
 */
namespace Rentenia.ViewModels;

public interface IRenteniaControlViewModel
{
    List<ReportModuleExpanderViewModel> GenerateReportModuleGroups();
}
