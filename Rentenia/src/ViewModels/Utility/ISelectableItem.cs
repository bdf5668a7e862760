/*
 * Declares a settable checked state, so different items can be selected through shared code.
 */
namespace Rentenia.ViewModels.Utility;

public interface ISelectableItem
{
    bool IsChecked { get; set; }
}
