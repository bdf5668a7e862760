/*
 * Message carrying a single boolean value, its only payload for recipients.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    public class ShowBoundaryToggleMessage : ValueChangedMessage<bool>
    {
        public ShowBoundaryToggleMessage(bool value) : base(value)
        {
        }
    }
}
