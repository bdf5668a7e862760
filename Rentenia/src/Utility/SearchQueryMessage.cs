using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.Models.Data;

namespace Rentenia.Utility;

/// <summary>
/// Carries the conditions typed into the search inputs.
/// </summary>
public class SearchQueryMessage(SearchQueryCondition value) : ValueChangedMessage<SearchQueryCondition>(value);
