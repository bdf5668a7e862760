/*
 * Messenger message that carries an IsLoading flag together with a status text as a named tuple.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

public class LoadingStatusMessage : ValueChangedMessage<(bool IsLoading, string Message)>
{
    public LoadingStatusMessage(bool isLoading, string message) : base((isLoading, message))
    {
    }
}
