/*
 * Packs a parameter name and a tab-jump flag, false by default, into one tuple value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Rentenia.Utility;

public class PerfusionDataGridChangeParameterMessage(string parameter, bool jumpToDataGridTab = false) : ValueChangedMessage<(string, bool)>((parameter, jumpToDataGridTab))
{
}
