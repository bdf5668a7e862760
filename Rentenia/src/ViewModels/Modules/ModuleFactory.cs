/*
 * Maps each module config subtype to its module view model. ActivatorUtilities builds a new
 * instance on every call, filling constructor arguments from the service provider.
 */
using Rentenia.Models.Data;
using Microsoft.Extensions.DependencyInjection;

namespace Rentenia.ViewModels.Modules
{
    public class ModuleFactory : IModuleFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ModuleFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public ModuleViewModelBase CreateModule(ModuleConfigBase parameters)
        {
            // Cases test the runtime type from top to bottom and the first match wins; any other
            // config type throws NotSupportedException naming that type.
            switch (parameters)
            {
                case AtlasModuleConfig:
                    return ActivatorUtilities.CreateInstance<AtlasModuleViewModel>(_serviceProvider);

                case TileModuleConfig:
                    return ActivatorUtilities.CreateInstance<MosaicImageModuleViewModel>(_serviceProvider);

                case RoiModuleConfig:
                    return ActivatorUtilities.CreateInstance<RoiModuleViewModel>(_serviceProvider);

                case AtlasVolumeModuleConfig:
                    return ActivatorUtilities.CreateInstance<AtlasVolumeModuleViewModel>(_serviceProvider);

                default:
                    throw new NotSupportedException("未知模块配置类型: " + parameters.GetType().Name);
            }
        }
    }
}
