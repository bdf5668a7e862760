/*
 * Message whose value pairs a string key with an integer, packed into one tuple.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility
{
    public class ImageRotationViewerIndexChangeMessage : ValueChangedMessage<(string,int)>
    {
        public ImageRotationViewerIndexChangeMessage(string key,int value) : base((key,value))
        {
        }
    }
}
