/*
 * Base view model with a bindable title, an image-index sync key and a result path; Dispose is an
 * empty virtual hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

public partial class ControlViewModelBase : ObservableObject, IDisposable
{
    public string ImageIndexSyncKey { get; internal set; } = string.Empty;

    [ObservableProperty]
    private string? _title;

    internal string ResultPath = string.Empty;

    internal string? InitTitleByResource(string imageKey)
    {
        if (string.IsNullOrEmpty(imageKey)) return "";
        ImageIndexSyncKey = imageKey;
        // Uses the text after the first underscore as the resource key, so "a_b" looks up "b";
        // with no underscore the whole key is used.
        Title = RenteniaUtility.GetResourceByResourceKey(imageKey[(imageKey.IndexOf('_') + 1)..]);
        return Title;
    }

    public virtual void Dispose()
    {
    }
}
