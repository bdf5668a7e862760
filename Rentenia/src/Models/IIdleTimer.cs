/*
 * Declares a timer whose one operation, ResetTimer, restarts it.
 */
namespace Rentenia.Models;

public interface IIdleTimer
{
    void ResetTimer();
}
