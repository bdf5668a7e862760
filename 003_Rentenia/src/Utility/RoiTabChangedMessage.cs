using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    /// <summary>
    /// Carries the index of the selected region tab.
    /// </summary>
    public class RoiTabChangedMessage : ValueChangedMessage<int>
    {
        public RoiTabChangedMessage(int tabIndex) : base(tabIndex)
        {
        }
    }
}
