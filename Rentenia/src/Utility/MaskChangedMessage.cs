/*
 * Declares an empty message class with no payload; only its type tells it apart.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Runtime.CompilerServices;

namespace Rentenia.Utility;

public class MaskChangedMessage
{
}
