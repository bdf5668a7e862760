/*
 * Declares a single asynchronous Refresh that returns a bool.
 */
namespace Rentenia.ViewModels;

public interface IPagingControlRecipient
{
    Task<bool> Refresh();
}
