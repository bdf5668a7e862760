/*
 * Empty message with no data; its type alone is the signal.
 */
namespace Rentenia.Utility
{
    public class DataLoadedMessage
    {
    }
}
