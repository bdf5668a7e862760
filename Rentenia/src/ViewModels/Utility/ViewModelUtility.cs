/*
 * Copies an image file into memory and decodes it into a frozen BitmapImage. OnLoad caching
 * decodes during EndInit, so both streams can be disposed on return without keeping the file
 * locked. Freeze lets other threads use the result.
 */
using System.Windows.Media.Imaging;

namespace Rentenia.ViewModels.Utility;

internal static class ViewModelUtility
{
    public static async Task<BitmapImage> LoadBitmapAsync(string file)
    {
        await using var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
        await using var memoryStream = new MemoryStream();
        await fileStream.CopyToAsync(memoryStream);
        // Rewound after the copy so the decoder reads from the first byte.
        memoryStream.Position = 0;
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = memoryStream;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }
}
