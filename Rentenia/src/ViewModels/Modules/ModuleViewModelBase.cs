/*
 * Base view model for a module. It exposes an ImageId, plus observable Title and IsLoading
 * properties generated from the attributed fields. LoadDataAsync and Dispose do nothing here and
 * are meant to be overridden.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Models.Data;
using Rentenia.Utility;

namespace Rentenia.ViewModels.Modules;

public partial class ModuleViewModelBase : ObservableObject, IDisposable
{
    internal string ImageId { get; set; } = string.Empty;

    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private bool _isLoading;

    public virtual Task LoadDataAsync(ModuleConfigBase info, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public virtual void Dispose()
    {
    }
}
