using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    /// <summary>
    /// Carries the index of the selected region tab, or (Value -1) the key of a module's tab.
    /// TabKey is the tab as the legend stores it.
    /// </summary>
    public class RoiTabChangedMessage : ValueChangedMessage<int>
    {
        public RoiTabChangedMessage(int tabIndex) : base(tabIndex)
        {
            TabKey = tabIndex.ToString();
        }

        public RoiTabChangedMessage(string tabKey) : base(-1)
        {
            TabKey = tabKey;
        }

        public string TabKey { get; }
    }
}
