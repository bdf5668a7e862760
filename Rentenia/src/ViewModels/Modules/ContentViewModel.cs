/*
 * Builds the navigation menu of a loaded result and shows the content for the chosen entry. When a
 * DataLoadedMessage arrives, Receive reads the config and hides the menu if it has no entries;
 * otherwise it loads the menu on the UI thread. Loading the menu selects a default entry and opens
 * it through SelectedMenuItemChanged. That command opens either a module from IModuleManager or
 * the axial overview, wraps the work in loading status messages, and shows failures as an error
 * dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Rentenia.Utility.DependencyInjection;
using Rentenia.Views;
using Rentenia.Views.Utility;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Rentenia.ViewModels.Modules
{
    public partial class ContentViewModel : ModuleViewModelBase, IRecipient<DataLoadedMessage>
    {
        public IDataBlockLoader DataBlockLoader { get; }

        /// <summary>
        /// Stands apart from MenuList and counts as selected only when the command receives this
        /// very object.
        /// </summary>
        public NavigationBarData AxialMenuItem { get; } = new() { Label = RenteniaUtility.GetResourceByResourceKey("AxialOverview") };

        public ObservableCollection<NavigationBarData> MenuList { get; } = [];

        [ObservableProperty]
        private NavigationBarData _selectedMenuItem;

        [ObservableProperty]
        private ImageSource _placeholder;

        [ObservableProperty]
        private bool _showMenuView;

        [ObservableProperty]
        private ModuleViewModelBase _currentModuleContentView;

        private readonly IModuleManager _moduleManager;

        private readonly IWarningSystem _warningSystem;

        private readonly IConfigService _configService;

        private readonly ILogger _logger;

        public ContentViewModel(IDataBlockLoader dataBlockLoader, IConfigService configService, IModuleManager moduleManager, IWarningSystem warningSystem, ILogger logger)
        {
            DataBlockLoader = dataBlockLoader;
            _moduleManager = moduleManager;
            _warningSystem = warningSystem;
            _configService = configService;
            _logger = logger;
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        public async Task LoadDataAsync(AdditionalInfoJson additionalInfo, CancellationToken cancellationToken = default)
        {
            // An empty menu leaves MenuList and the selection as they were.
            if (additionalInfo.Menu.Length == 0)
            {
                return;
            }

            MenuList.Clear();
            foreach (var menuItem in additionalInfo.Menu)
            {
                var children = menuItem.Children.Select(c => new NavigationBarData
                {
                    Id = c.Label,
                    Label = RenteniaUtility.GetResourceByResourceKey(c.Label),
                    ModuleRef = c.ModuleRef
                }).ToArray();

                var newMenuItem = new NavigationBarData
                {
                    Id = menuItem.Label,
                    Label = RenteniaUtility.GetResourceByResourceKey(menuItem.Label),
                    Children = children
                };

                MenuList.Add(newMenuItem);

                // The loop keeps assigning, so when several menus have "roi" in their Id, the
                // first child of the last one is selected; with none, the earlier selection stays.
                if (newMenuItem.Id.Contains("roi", StringComparison.OrdinalIgnoreCase) && children.Length > 0)
                {
                    SelectedMenuItem = children[0];
                }
            }

            // The command method is called directly so the default entry's content opens without
            // user input.
            if (SelectedMenuItem != null!)
            {
                await SelectedMenuItemChanged(SelectedMenuItem);
            }
        }

        public void LoadImage(string imgUri)
        {
            // Uri(string) accepts only an absolute URI and throws on anything else.
            Placeholder = new System.Windows.Media.Imaging.BitmapImage(new Uri(imgUri));
        }

        [RelayCommand]
        public void AxialOverviewSet(object obj)
        {
            // ShowDialog is modal and returns only when the dialog closes.
            new AxialOverviewSetDialog().ShowDialog();
        }

        [RelayCommand]
        private async Task SelectedMenuItemChanged(object obj)
        {
            try
            {
                if (obj is not NavigationBarData selectedMenuItem)
                {
                    return;
                }

                foreach (var navigationBarData in MenuList)
                {
                    foreach (var menuItem in navigationBarData.Children)
                    {
                        // Clears the selection on every child except the chosen one, across all
                        // menus.
                        menuItem.IsSelected = menuItem == selectedMenuItem;
                    }
                }

                AxialMenuItem.IsSelected = AxialMenuItem == selectedMenuItem;
                // The finally block sends the end message on every exit, including the early
                // return for a non-menu argument and any failure.
                WeakReferenceMessenger.Default.Send(new LoadingStatusMessage(true, "DataLoading"));
                if (!AxialMenuItem.IsSelected)
                {
                    // The module manager returns the module already open when its config object is
                    // unchanged, and otherwise disposes it and builds a new one.
                    var module = await _moduleManager.GetOrLoadModuleAsync(selectedMenuItem.ModuleRef);
                    CurrentModuleContentView = module;

                    return;
                }

                // The axial overview is loaded again on every selection; its load skips images it
                // already shows.
                var axialContent = ServiceProviderFactory.GetOrCreate<AxialOverviewControlViewModel>();
                await axialContent.LoadDataAsync();
                CurrentModuleContentView = axialContent;
            }
            catch (Exception e)
            {
                // A failure becomes an error dialog with the exception message instead of leaving
                // the command.
                _warningSystem.ShowDialogString(WarningWindowKind.Error, false, e.Message);
            }
            finally
            {
                WeakReferenceMessenger.Default.Send(new LoadingStatusMessage(false, string.Empty));
            }
        }

        public async void Receive(DataLoadedMessage message)
        {
            AdditionalInfoJson? value;

            try
            {
                value = _configService.GetConfig();
                if (value.Menu.Length == 0)
                {
                    // With no menu entries the menu view is hidden and no completion dialog is
                    // shown.
                    ShowMenuView = false;

                    return;
                }

                ShowMenuView = true;
                await await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The returned load is awaited too, so the completion dialog below shows after
                    // the menu has loaded, and errors from it reach this catch.
                    return LoadDataAsync(value);
                });

                // Reached only when the menu load finished without error; any failure leads to the
                // warning dialog instead.
                DataBlockLoader.UpdatePlaceholderVisible(false);
                _warningSystem.ShowDialog(WarningWindowKind.Info, false, "DataImportComplete");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error loading data from ");
                _warningSystem.ShowDialog(WarningWindowKind.Warning, true, "InvalidDataError");
            }
        }
    }
}
