/*
 * Empty class, carrying no payload, used as a message type.
 */
namespace Rentenia.Utility;

public class AxialOverLayMessage
{
}
