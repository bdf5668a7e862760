/*
 * Messenger message that carries a single bool for a client-side report permission change.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

public class ClientSideReportPermissionChangedMessage : ValueChangedMessage<bool>
{
    public ClientSideReportPermissionChangedMessage(bool value) : base(value)
    {
    }
}
