/*
 * Message carrying a single boolean value for recipients of this type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    public class TwoColumnModeToggleMessage : ValueChangedMessage<bool>
    {
        public TwoColumnModeToggleMessage(bool value) : base(value)
        {
        }
    }
}
