using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

/// <summary>
/// The value is object; receivers only act when it is a NavigationBarData.
/// </summary>
public class RoiTabChangedRegionMessage(object value) : ValueChangedMessage<object>(value);
