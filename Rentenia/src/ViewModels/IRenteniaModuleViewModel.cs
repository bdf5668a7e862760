/*
 * Declares what every module view model supports: a synchronous Init and asynchronous loading of a
 * data block.
 */
using Rentenia.Models.Data;

namespace Rentenia.ViewModels;

public interface IRenteniaModuleViewModel
{
    Task LoadData(DataBlock dataBlock);
    void Init();
}
