/*
 * Message carrying a RoiLocationDisplayMode value to any recipient registered for this message
 * type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.ViewModels;

namespace Rentenia.Utility
{
    public class LocationDisplayModeToggleMessage : ValueChangedMessage<RoiLocationDisplayMode>
    {
        public LocationDisplayModeToggleMessage(RoiLocationDisplayMode value) : base(value)
        {
        }
    }
}
