using Rentenia.Models.Data;

namespace Rentenia.ViewModels.Modules
{
    internal class ModuleManager : IModuleManager
    {
        private readonly IConfigService _configService;

        private readonly IModuleFactory _moduleFactory;

        private ModuleViewModelBase? _currentModule;

        private ModuleConfigBase? _currentParameters;

        public ModuleManager(IConfigService configService, IModuleFactory moduleFactory)
        {
            _configService = configService;
            _moduleFactory = moduleFactory;
        }

        /// <summary>
        /// At most one module is alive at a time. The current module is returned again while its
        /// config is the current one (a newly loaded result brings new configs); otherwise it is
        /// disposed before the new one is built, even if building or loading then fails.
        /// </summary>
        public async Task<ModuleViewModelBase> GetOrLoadModuleAsync(string moduleRef, CancellationToken cancellationToken = default)
        {
            var parameters = _configService.GetModuleConfig(moduleRef);
            if (_currentModule != null && ReferenceEquals(parameters, _currentParameters))
            {
                return _currentModule;
            }

            UnloadCurrentModule();
            var module = _moduleFactory.CreateModule(parameters);
            // The module reference string is used as the module's ImageId.
            module.ImageId = moduleRef;

            try
            {
                await module.LoadDataAsync(parameters, cancellationToken);
            }
            catch
            {
                // A module that fails to load is never recorded, so it is disposed here.
                module.Dispose();
                throw;
            }

            // The module is recorded only after a successful load.
            _currentModule = module;
            _currentParameters = parameters;
            return module;
        }

        public void UnloadCurrentModule()
        {
            _currentModule?.Dispose();
            _currentModule = null;
        }
    }
}
