/*
 * Message carrying one RoiExpanderControlViewModel as its value, for recipients registered on this
 * type.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.ViewModels;

namespace Rentenia.Utility
{
    public class LocateRoiMessage : ValueChangedMessage<RoiExpanderControlViewModel>
    {
        public LocateRoiMessage(RoiExpanderControlViewModel value) : base(value)
        {
        }
    }
}
