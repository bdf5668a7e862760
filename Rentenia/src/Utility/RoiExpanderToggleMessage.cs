/*
 * Message whose value pairs a string key with a boolean in one tuple.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    public class RoiExpanderToggleMessage : ValueChangedMessage<(string, bool)>
    {
        public RoiExpanderToggleMessage(string key, bool value) : base((key,value))
        {
        }
    }
}
