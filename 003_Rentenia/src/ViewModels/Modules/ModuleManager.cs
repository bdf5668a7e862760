using Rentenia.Models.Data;

namespace Rentenia.ViewModels.Modules
{
    internal class ModuleManager : IModuleManager
    {
        private readonly IConfigService _configService;

        private readonly IModuleFactory _moduleFactory;

        private ModuleViewModelBase? _currentModule;

        public ModuleManager(IConfigService configService, IModuleFactory moduleFactory)
        {
            _configService = configService;
            _moduleFactory = moduleFactory;
        }

        /// <summary>
        /// At most one module is alive at a time. The previous module is disposed before the new
        /// one is built, even if building or loading then fails.
        /// </summary>
        public async Task<ModuleViewModelBase> GetOrLoadModuleAsync(string moduleRef, CancellationToken cancellationToken = default)
        {
            UnloadCurrentModule();
            var parameters = _configService.GetModuleConfig(moduleRef);
            var module = _moduleFactory.CreateModule(parameters);
            // The module reference string is used as the module's ImageId.
            module.ImageId = moduleRef;

            await module.LoadDataAsync(parameters, cancellationToken);
            // The module is recorded only after a successful load. A module that fails to load is
            // never disposed by UnloadCurrentModule.
            _currentModule = module;
            return module;
        }

        public void UnloadCurrentModule()
        {
            _currentModule?.Dispose();
            _currentModule = null;
        }
    }
}
