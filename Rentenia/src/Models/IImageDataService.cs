/*
 * Declares image storage keyed by module id, where a module's mask images load from a folder, are
 * read, changed through callbacks and unloaded.
 */
using Rentenia.Models.Data;

namespace Rentenia.Models
{
    public interface IImageDataService
    {
        Task LoadModuleImages(string moduleId, string folderPath);
        IReadOnlyList<MaskImageData> GetAllImages(string moduleId);
        void UpdateImage(string moduleId, string fileName, Action<MaskImageData> updateAction);
        void UpdateAllImages(string moduleId, Action<MaskImageData> updateAction);
        void UnloadModule(string moduleId);
    }
}
