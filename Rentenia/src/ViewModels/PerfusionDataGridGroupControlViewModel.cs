/*
 * Keeps a set of perfusion data grids and a list of selectable parameters in step with the loaded
 * result and with parameter-change messages. LoadData fills Parameters from the shared
 * additional-info atlas dictionary, loads every child grid with the block, and then remembers that
 * block. Receive, reached through the weak messenger, writes the chosen name into the static
 * LoadAtlasName shared by the child grids, reloads each grid on the UI dispatcher, and checks the
 * matching parameter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Rentenia.Models;
using Rentenia.Models.Data;
using Rentenia.Utility;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows;

namespace Rentenia.ViewModels;



public class PerfusionDataGridGroupControlViewModel : ObservableRecipient, IRenteniaModuleViewModel, IRecipient<PerfusionDataGridChangeParameterMessage>
{
    /// <summary>
    /// Null until the first LoadData completes; Receive returns early while it is null, so switches
    /// before then are dropped.
    /// </summary>
    private DataBlock? _currentDataBlock = null;
    private readonly IDataBlockLoader _dataBlockLoader;
    private readonly ILogger _logger;

    public PerfusionDataGridGroupControlViewModel(IDataBlockLoader dataBlockLoader, ILogger logger)
    {
        _dataBlockLoader = dataBlockLoader;
        _logger = logger;
        // The messenger holds this instance weakly, so registration alone does not keep it alive.
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    public ObservableCollection<PerfusionDataGridControlViewModel> PerfusionDataGridViewModelCollection { get; } = [];
    public ObservableCollection<PerfusionParameter> Parameters { get; } = [];
    /// <summary>
    /// The child grids load concurrently; if one throws, the await rethrows and the previous block
    /// stays stored for Receive.
    /// </summary>
    public async Task LoadData(DataBlock dataBlock)
    {
       
        this.Parameters.Clear();        
        var additionalInfo = _dataBlockLoader.GetSharedData<AdditionalInfoJson>("additionalInfo");
        // Until a parameter is chosen, or when this result lacks it, the first one is shown.
        if (!additionalInfo.AtlasInfoListDict.ContainsKey(PerfusionDataGridControlViewModel.LoadAtlasName))
            PerfusionDataGridControlViewModel.LoadAtlasName = additionalInfo.AtlasInfoListDict.Keys.FirstOrDefault() ?? string.Empty;
        foreach (var kvp in additionalInfo.AtlasInfoListDict)
        {
            this.Parameters.Add(new PerfusionParameter { Name = kvp.Key, IsChecked = kvp.Key == PerfusionDataGridControlViewModel.LoadAtlasName});
        }

        await Task.WhenAll(PerfusionDataGridViewModelCollection.Select(perfusionDataGridControlViewModel => perfusionDataGridControlViewModel.LoadData(dataBlock)).ToArray());
        _currentDataBlock = dataBlock;
    }

    public void Init()
    {
        
    }

    public void Receive(PerfusionDataGridChangeParameterMessage message)
    {
        _logger.LogInformation($"PerfusionDataGrid switching to {message.Value}");
        if (_currentDataBlock == null)
        {
            return;
        }
        // LoadAtlasName is static, so this one assignment changes the parameter for every child
        // grid before they reload.
        PerfusionDataGridControlViewModel.LoadAtlasName = message.Value.Item1;

        foreach (var perfusionDataGridControlViewModel in PerfusionDataGridViewModelCollection)
        {
            // Invoke returns once the returned task starts, so reloads are not awaited and may
            // overlap; a failed reload is logged.
            Application.Current.Dispatcher.Invoke(async () =>
           {
               try
               {
                   await perfusionDataGridControlViewModel.LoadData(_currentDataBlock);
               }
               catch (Exception e)
               {
                   _logger.LogError(e, $"PerfusionDataGrid failed to load {message.Value}");
               }
           });
        } 
        // Only the first parameter with a matching name is checked; the loop stops there.
        foreach (var parameter in  this.Parameters) 
        {
            if (parameter.Name == message.Value.Item1)
            {
                parameter.IsChecked = true;
                break;
            }
        }
    }

    
}
