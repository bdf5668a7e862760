/*
 * Message carrying one boolean value; the type tells recipients what it concerns.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    public class UnfoldToggleMessage : ValueChangedMessage<bool>
    {
        public UnfoldToggleMessage(bool value) : base(value)
        {
        }
    }
}
