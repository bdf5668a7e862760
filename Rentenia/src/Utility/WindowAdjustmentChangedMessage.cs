/*
 * Messenger message that carries a single bool for a window adjustment change.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

public class WindowAdjustmentChangedMessage : ValueChangedMessage<bool>
{
    public WindowAdjustmentChangedMessage(bool value) : base(value)
    {
    }
}
