/*
 * Messenger message that carries the root path of a detected removable drive.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

public class RemovableDriveDetectedMessage : ValueChangedMessage<string>
{
    public RemovableDriveDetectedMessage(string drivePath) : base(drivePath)
    {
    }
}
