using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Utility;

namespace Rentenia.ViewModels;

/// <summary>
/// State of the main window.
/// </summary>
public class MainWindowViewModel : ObservableObject, IRecipient<LoadingStatusMessage>
{
    private bool _isLoading;
    private string _loadingText = string.Empty;

    public MainWindowViewModel()
    {
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public string LoadingText
    {
        get => _loadingText;
        private set => SetProperty(ref _loadingText, value);
    }

    public void Receive(LoadingStatusMessage message)
    {
        IsLoading = message.Value.IsLoading;
        LoadingText = RenteniaUtility.GetResourceByResourceKey(message.Value.Message);
    }
}
