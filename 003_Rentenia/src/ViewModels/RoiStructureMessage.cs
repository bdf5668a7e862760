using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.ViewModels;

/// <summary>
/// The payload is the expander key paired with its new expanded state, sent as one tuple value.
/// </summary>
public class RoiExpanderToggleMessage : ValueChangedMessage<(string, bool)>
{
    public RoiExpanderToggleMessage(string key, bool value) : base((key, value))
    {
    }
}

public class UnfoldToggleMessage : ValueChangedMessage<bool>
{
    public UnfoldToggleMessage(bool value) : base(value)
    {
    }
}

public class TwoColumnModeToggleMessage : ValueChangedMessage<bool>
{
    public TwoColumnModeToggleMessage(bool value) : base(value)
    {
    }
}

/// <summary>
/// Carries the chosen RoiLocationDisplayMode to views that listen for location display changes.
/// </summary>
public class LocationDisplayModeToggleMessage : ValueChangedMessage<RoiLocationDisplayMode>
{
    public LocationDisplayModeToggleMessage(RoiLocationDisplayMode value) : base(value)
    {
    }
}
