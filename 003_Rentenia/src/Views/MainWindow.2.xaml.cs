using Rentenia.Utility.DependencyInjection;
using Rentenia.ViewModels.Modules;
using Rentenia.Views.Modules;

namespace Rentenia.Views;

public partial class MainWindow
{
    /// <summary>
    /// IxmeZo's main control: the module-based ContentView, showing the placeholder image until
    /// data is loaded.
    /// </summary>
    public void InitControl(string placeholderImageUri)
    {
        var contentViewModel = ServiceProviderFactory.GetOrCreate<ContentViewModel>();
        contentViewModel.LoadImage(placeholderImageUri);
        AddMainControl(new ContentView { DataContext = contentViewModel });
    }
}
