/*
 * Holds one active configuration set through SetConfig and answers lookups over its modules, axial
 * images and scan info. Module entries are keyed by strings whose part before the first underscore
 * is a lower-cased ModuleType name. The lookup methods filter on that prefix and hand back the
 * part after the underscore as the module key. SetConfig must run before any lookup method,
 * because they all read the stored configuration directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Rentenia.Models.Data;

public class ConfigService : IConfigService
{
    private AdditionalInfoJson? _currentConfig;

    /// <summary>
    /// 设置当前激活的配置
    /// </summary>
    /// <param name="config"></param>
    public void SetConfig(AdditionalInfoJson config)
    {
        _currentConfig = config;
    }

    public AdditionalInfoJson? GetConfig()
    {
        return _currentConfig;
    }
    
    public ModuleConfigBase GetModuleConfig(string moduleRef)
    {
        if (_currentConfig.Modules.TryGetValue(moduleRef, out var moduleConfigBase))
        {
            // Writes the key's suffix after the first underscore onto the returned entry, so
            // "atlas_CBF" gives ModuleKey "CBF". With no underscore, IndexOf returns -1 and the
            // whole key is kept. The shared config object is changed in place.
            moduleConfigBase.ModuleKey = moduleRef[(moduleRef.IndexOf("_", StringComparison.Ordinal)+1)..];
        }

        // A missing key leaves moduleConfigBase null, which turns into a KeyNotFoundException.
        return moduleConfigBase ?? throw new KeyNotFoundException("not find moduleRef: " + moduleRef);
    }

    public List<AxialImage> GetAxialConfig()
    {
        return _currentConfig.AxialImages;
    }
    
    public AxialImage? GetAxialConfigByKey(String axialConfigKey)
    {
        return _currentConfig.AxialImages.Find(n => n.ImgId == axialConfigKey);
    }

    public IEnumerable<string> GetModuleKeysByModuleType(ModuleType type)
    {
        // ModuleType.Atlas becomes "atlas". Matching keys are returned with everything up to and
        // including the first underscore cut off.
        string prefix = type.ToString().ToLower();
        return _currentConfig.Modules.Keys
            .Where(key => key.StartsWith(prefix))
            .Select(key => key[(key.IndexOf('_', StringComparison.Ordinal)+1)..]);
    }

    public IEnumerable<string> GetPerfusionTables()
    {
        // Only the first atlas-prefixed entry in dictionary order is checked. If it is not an
        // AtlasModuleConfig or has no table list, the result is an empty sequence.
        if (_currentConfig.Modules.FirstOrDefault(n => n.Key.StartsWith(ModuleType.Atlas.ToString().ToLower())).Value is AtlasModuleConfig { PerfusionTables: not null } atlasModuleConfig)
        {
            return atlasModuleConfig.PerfusionTables;
        }
        return [];
    }

    public ModuleConfigBase? GetCbfAtlasInfo()
    {
        // Gives null when no key both starts with the atlas prefix and contains "CBF" in any
        // letter case.
        return _currentConfig.Modules.FirstOrDefault(p => p.Key.StartsWith(ModuleType.Atlas.ToString().ToLower()) && p.Key.Contains("CBF", StringComparison.OrdinalIgnoreCase)).Value;
    }

    public IReadOnlyDictionary<string, string> GetScanInfoDictionary()
    {
        var scanInfo = _currentConfig.ScanInfo;
        // The patient ID is stored under "PatientID" rather than under its property name.
        var dictionary = new Dictionary<string, string>
        {
            [nameof(scanInfo.PatientName)] = scanInfo.PatientName,
            ["PatientID"] = scanInfo.PatientId,
            [nameof(scanInfo.PatientSex)] = scanInfo.PatientSex,
            [nameof(scanInfo.PatientAge)] = scanInfo.PatientAge,
            [nameof(scanInfo.StudyDate)] = scanInfo.StudyDate,
        };
        // Extra fields overwrite base entries that share a key, and a null OtherFields adds
        // nothing.
        foreach (var (key, value) in scanInfo.OtherFields ?? [])
            dictionary[key] = value.ToString();
        return dictionary;
    }
    
}
