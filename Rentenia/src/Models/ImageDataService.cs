/*
 * Caches mask image series per module id, loading each top-level .dcm file in a folder into a
 * dictionary keyed by file name without extension. LoadModuleImages must run for a module before
 * the other methods find anything. GetAllImages hands out a snapshot list. UpdateImage and
 * UpdateAllImages run caller actions on the cached objects in place, and UpdateImage also drives
 * timed blinking flags.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.Models;

/// <summary>
/// 影像數據服務實現
/// 根據 moduleId 快取掩碼影像，避免切換模組時重複載入
/// </summary>
public class ImageDataService: IImageDataService {
    // key 為 moduleId，value 存放該模組的影像字典
    private readonly Dictionary<string, ConcurrentDictionary<string, MaskImageData>> _moduleImages = new();
    /// <summary>
    /// Count of one, so only one caller at a time can hold it; it guards only the final store in
    /// LoadModuleImages.
    /// </summary>
    private readonly SemaphoreSlim _lockSemaphore = new(1, 1);
    
    /// <summary>
    /// 載入指定模組的影像數據
    /// 如果快取中已有資料，則直接返回
    /// </summary>
    public async Task LoadModuleImages(string moduleId, string folderPath) {
        // A cache hit returns without reading the folder, so a later call with another folderPath
        // for the same moduleId keeps the first result.
        if (_moduleImages.TryGetValue(moduleId, out var cachedImages)) {
            // 快取中已有資料，直接返回
            _moduleImages[moduleId] = cachedImages;
            return;
        }
        
        var newImages = new ConcurrentDictionary<string, MaskImageData>();
        // Lazily enumerated and not recursive, so files in subfolders are not loaded.
        var dcmFiles = Directory.EnumerateFiles(folderPath, "*.dcm", SearchOption.TopDirectoryOnly);
        // 預先建立現有快取中的檔名集合（若有）
        var existingKeys = new HashSet<string>(newImages.Keys);
        foreach (var file in dcmFiles) {
            // 取得不含副檔名的檔名
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
            // 如果新載入的資料中已有該檔名，則跳過
            if (existingKeys.Contains(fileNameWithoutExtension))
                continue;

            var maskImage = new MaskImageData {
                MaskImageSeries = {
                    IsMask = true,
                }
            };
            // Files load one after another; an exception here disposes the series loaded so far
            // and leaves the module uncached, so the next call tries again.
            try {
                await maskImage.MaskImageSeries.LoadData(file);
            } catch {
                foreach (var loaded in newImages.Values.Append(maskImage))
                    loaded.MaskImageSeries.Dispose();
                throw;
            }
            // For example, "scan01.dcm" is stored under "scan01".
            newImages[fileNameWithoutExtension] = maskImage;
        }
        
        // The lock is taken only after all files are read. Two concurrent first loads of one
        // module both read the folder, and the later store wins.
        await _lockSemaphore.WaitAsync();
        try {
            // 若 moduleId 已存在，則覆蓋原有的快取資料
            _moduleImages[moduleId] = newImages;
        } catch (Exception e) {
            Console.WriteLine(e);
            throw;
        } finally {
            _lockSemaphore.Release();
        }
    }
    
    /// <summary>
    /// 取得指定模組的所有影像數據
    /// </summary>
    public IReadOnlyList<MaskImageData> GetAllImages(string moduleId) {
        if (_moduleImages.TryGetValue(moduleId, out var images)) {
            // Copies the values, so later cache changes do not alter the returned list. Its order
            // follows the dictionary, not the folder.
            return images.Values.ToList().AsReadOnly();
        }
        // An unknown module yields an empty list, never null.
        return Array.Empty<MaskImageData>();
    }
    
    /// <summary>
    /// 更新指定模組中特定檔名的影像
    /// </summary>
    public void UpdateImage(string moduleId, string fileName, Action<MaskImageData> updateAction) {
        if (!_moduleImages.TryGetValue(moduleId, out var dict) ) return;
        
        // If fileName matches no key, every image gets OtherIsBlinking, and updateAction is never
        // called.
        foreach (var key in dict.Keys)
        {
            var maskImage = dict[key];
            if (key == fileName) {
                maskImage.IsChecked = true;
                updateAction(maskImage);
                maskImage.IsBlinking = true;
            } else {
                maskImage.OtherIsBlinking = true;
            }
        }

        // 啟動非同步任務設置 IsBlinking 過場
        Task.Run(async () => {
            // This task is not awaited, so the method returns while the flags are still set; they
            // clear after about three seconds.
            await Task.Delay(3000); // 等待 3 秒
            foreach (var key in dict.Keys)
            {
                var maskImage = dict[key];
                if (key == fileName) {
                    maskImage.IsBlinking = false;
                } else {
                    maskImage.OtherIsBlinking = false;
                }
            }
        });
    }
    
    /// <summary>
    /// 更新指定模組中所有影像
    /// </summary>
    public void UpdateAllImages(string moduleId, Action<MaskImageData> updateAction) {
        if (_moduleImages.TryGetValue(moduleId, out var images)) {
            foreach (var maskImage in images.Values) {
                // The action runs once per image, and nothing happens for an unknown module.
                updateAction(maskImage);
            }
        }
    }
}
