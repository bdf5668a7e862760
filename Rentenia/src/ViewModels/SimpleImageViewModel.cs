/*
 * Shows one image from a loaded result: LoadData joins the result folder with the relative
 * LoadPath and loads the bitmap asynchronously, and setting BitmapImage raises change notification
 * for bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Utility;
using System.Windows.Media;

namespace Rentenia.ViewModels;



public class SimpleImageViewModel : ObservableObject, IRenteniaModuleViewModel
{
    public string LoadPath { get; set; } = String.Empty;

    private ImageSource? _bitmapImage;
    public ImageSource? BitmapImage
    {
        get => _bitmapImage;
        private set => SetProperty(ref _bitmapImage, value);
    }

    public async Task LoadData(Models.Data.DataBlock dataBlock)
    {
        BitmapImage = await RenteniaUtility.LoadBitmapAsync(Path.Combine(dataBlock.ResultPath, LoadPath));
    }

    public void Init()
    {
        
    }
}
