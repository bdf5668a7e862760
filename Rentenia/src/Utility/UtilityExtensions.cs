/*
 * Extension helpers for strings, observable collections, bitmaps and dictionaries of collections,
 * plus shared JSON options. Each method works on its own, and none keeps state beyond the static
 * options object. The AddToCollectionWithKey overloads create the collection for a key on first
 * use and then append to it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media.Imaging;

namespace Rentenia.Utility
{
    public static class UtilityExtensions
    {
        /// <summary>
        /// Lets serialization read and write NaN and the infinities as named string literals
        /// instead of failing on them.
        /// </summary>
        public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions()
        {
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        public static string RemoveAllWhiteSpace(this string str)
        {
            return new string(str.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        public static void AddRange<T>(this ObservableCollection<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static BitmapImage ToBitmapImage(this Bitmap bitmap)
        {
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();


            using MemoryStream memory = new MemoryStream();
            bitmap.Save(memory, ImageFormat.Bmp);
            memory.Seek(0, SeekOrigin.Begin);
            // OnLoad decodes the whole stream during EndInit, so the image survives the stream's
            // disposal when the method returns; Freeze then lets other threads use it.
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.StreamSource = memory;
            bitmapimage.EndInit();
            bitmapimage.Freeze();
            return bitmapimage;
        }

        public static void AddToCollectionWithKey<TKey, TCollection, TValue>(this IDictionary<TKey, TCollection> dictionary, TKey key, TValue value)
            where TCollection : ICollection<TValue>, new()
        {
            // A missing key gets a new empty collection stored before the add, so the first value
            // for a key creates its collection.
            if (!dictionary.TryGetValue(key, out TCollection? collection))
            {
                collection = new TCollection();
                dictionary.Add(key, collection);
            }
            collection.Add(value);
        }

        /// <summary>
        /// ConcurrentBag does not implement ICollection&lt;T&gt;, so it needs its own overload.
        /// </summary>
        public static void AddToCollectionWithKey<TKey, TValue>(this IDictionary<TKey, ConcurrentBag<TValue>> dictionary, TKey key, TValue value)
        {
            if (!dictionary.TryGetValue(key, out var collection))
            {
                collection = new ConcurrentBag<TValue>();
                dictionary.Add(key, collection);
            }
            collection.Add(value);
        }
    }
}
