/*
 * Declares the loader that registers module view models, some of them for deferred loading. It
 * loads local data blocks or server jobs and tracks the block on display. It also offers a
 * string-keyed shared-data store and a placeholder visibility flag.
 */
using Rentenia.Models.Data;
using Rentenia.ViewModels;
using System.Threading.Tasks;

namespace Rentenia.Models;

public interface IDataBlockLoader
{
    void AddViewModel(Rentenia.ViewModels.IRenteniaModuleViewModel module);
    void AddDeferredLoadingModuleViewModel(IRenteniaModuleViewModel module);
    DataBlock? CurrentDisplayingDataBlock { get; }
    Task LoadData(DataBlock dataBlock);
    Task LoadServerData(ServerJobData data);
    void Init();
    T GetSharedData<T>(string key);
    void SaveSharedData(string key, object data);
    bool SharedDataContainsKey(string key);
    bool PlaceholderVisible { get; }
    void UpdatePlaceholderVisible(bool visible);
}
