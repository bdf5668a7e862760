/*
 * Declares building a module view model from its module configuration.
 */
using Rentenia.Models.Data;

namespace Rentenia.ViewModels.Modules;

public interface IModuleFactory
{
    ModuleViewModelBase CreateModule(ModuleConfigBase parameters);
}
