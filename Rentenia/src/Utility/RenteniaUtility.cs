using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.Utility
{
    public static class RenteniaUtility
    {
        /// <summary>
        /// Zips everything under fromPath with paths relative to it. The output file is
        /// overwritten; on cancellation the archive is closed with whatever was added so far.
        /// </summary>
        public static void CreateFromDirectory(string fromPath, string outputFileName, CancellationToken token)
        {
            using var outputHandle = new FileStream(outputFileName, FileMode.Create);
            using var zipArchive = new ZipArchive(outputHandle, ZipArchiveMode.Create);
            RecursiveAddToZip(fromPath, fromPath, zipArchive, token);
        }

        private static void RecursiveAddToZip(
            string root,
            string folder,
            ZipArchive zipArchive,
            CancellationToken token)
        {
            var current = new DirectoryInfo(folder);
            foreach (var file in current.GetFiles())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var relativePath = Path.GetRelativePath(root, file.FullName);

                zipArchive.CreateEntryFromFile(file.FullName, relativePath);
            }

            foreach (var dir in current.GetDirectories())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                RecursiveAddToZip(root, dir.FullName, zipArchive, token);
            }
        }

        /// <summary>
        /// Turns "-k v1 v2 --flag" into {k: "v1 v2", flag: ""}. One or two leading dashes are
        /// stripped; a repeated key throws. Arguments before the first dashed one are ignored.
        /// </summary>
        public static Dictionary<string, string> ParseArgs(string[] args)
        {
            var result = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                var key = args[i];
                if (key.StartsWith('-'))
                {
                    // Removes at most two dashes, so "---x" becomes "-x".
                    key = Regex.Replace(key, @"^-{1,2}", "");

                    if (result.ContainsKey(key))
                    {
                        throw new ArgumentException(key);
                    }

                    var value = string.Empty;

                    for (int j = i + 1; j < args.Length; j++)
                    {
                        if (args[i + 1].StartsWith("-"))
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(value))
                        {
                            value += " ";
                        }
                        value += args[j];
                        i++;
                    }

                    result.Add(key, value);
                }

            }
            return result;
        }

        /// <summary>
        /// name without the characters a file name can't hold, e.g. "Li/Wei_report" gives "LiWei_report".
        /// </summary>
        public static string ToFileName(string name) => string.Concat(name.Split(Path.GetInvalidFileNameChars()));

        /// <summary>
        /// The string resource named key from the application resources (the table AppHelper.LoadStrings
        /// loads), or the key itself when there is none.
        /// </summary>
        public static string GetResourceByResourceKey(string key)
        {
            return System.Windows.Application.Current?.TryFindResource(key) as string ?? key;
        }

        /// <summary>
        /// Replaces each {{name}} placeholder with value, or with the string resource named name when
        /// no value is given.
        /// </summary>
        public static string ReplaceServerString(this string text, string? value = null)
        {
            return Regex.Replace(text, "{{(.*?)}}", match => value ?? GetResourceByResourceKey(match.Groups[1].Value));
        }

        /// <summary>
        /// A server string without its prefix, localised, with its placeholders replaced.
        /// </summary>
        public static string ParseServerString(this string text, string prefix)
        {
            return GetResourceByResourceKey(text.TrimPrefix(prefix)).ReplaceServerString();
        }

        public static string TrimPrefix(this string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.Ordinal) ? text[prefix.Length..] : text;
        }

        public static IEnumerable<string> ReadFilesFromDir(string dir)
        {
            string[] files = Directory.GetFiles(dir);
            // Ordinal sort gives a stable order, e.g. "img10" sorts before "img2".
            Array.Sort(files);
            return files;
        }

        /// <summary>
        /// Returns the image from the passed in file location making sure it's disposed of and can be overwritten safely.
        /// makes UI interaction possible.
        /// </summary>
        public static async Task<BitmapImage> LoadBitmapAsync(string file)
        {
            // The file is copied to memory and closed at once, so it can be overwritten while the
            // image is in use.
            await using var imageStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            await using MemoryStream ms = new MemoryStream();
            await imageStream.CopyToAsync(ms);

            ms.Position = 0;

            BitmapImage imageSrc = new BitmapImage();
            imageSrc.BeginInit();
            // OnLoad decodes during EndInit, before the memory stream is disposed.
            imageSrc.CacheOption = BitmapCacheOption.OnLoad;
            // Decoded at 1024 pixels wide; height scales to keep the aspect ratio.
            imageSrc.DecodePixelWidth = 1024;
            imageSrc.StreamSource = ms;
            imageSrc.EndInit();
            // Frozen so it can be passed across threads to the UI.
            imageSrc.Freeze();

            return imageSrc;
        }

        /// <summary>
        /// Change pixel data in Bitmap to show mask or rt-struct with transparency.
        /// In RT-structure areas, transparency is set to 128.
        /// </summary>
        /// <param name="source">Bitmap source</param>
        /// <param name="showBoundary">Show ROI boundary with transparency 200.</param>
        /// <returns></returns>
        public static BitmapSource CreateTransparency(BitmapSource source, bool showBoundary)
        {
            FormatConvertedBitmap formated = new FormatConvertedBitmap();
            formated.BeginInit();
            formated.Source = source;
            formated.DestinationFormat = PixelFormats.Bgra32;
            formated.EndInit();
            formated.Freeze();
            // Bgra32 gives 4 bytes per pixel; a 10-pixel row has stride 40.
            int bytesPerPixel = (formated.Format.BitsPerPixel + 7) / 8;
            int stride = bytesPerPixel * formated.PixelWidth;
            byte[] buffer = new byte[stride * formated.PixelHeight];
            formated.CopyPixels(buffer, stride, 0);
            for (int y = 0; y < formated.PixelHeight; y++)
            {
                for (int x = 0; x < formated.PixelWidth; x++)
                {
                    var idx = stride * y + bytesPerPixel * x; //array[i,j,k] = array[ i*n*m + j*m + k] 
                    byte b = buffer[idx];
                    byte g = buffer[idx + 1];
                    byte r = buffer[idx + 2];
                    // Only black counts as empty; alpha from the source is ignored and
                    // overwritten.
                    if (b + g + r == 0)
                    {
                        buffer[idx + 3] = 0; //change alpha value
                        continue;
                    }

                    if (!showBoundary)
                    {
                        buffer[idx + 3] = 128; //change alpha value
                        continue;
                    }

                    // value is non-zero, which means there is a roi here, we need
                    // to check if it's at the edge of the roi so that we can make
                    // the boundary particularly showing if needed 
                    bool isEdgePixel = false;
                    // Checks all 8 neighbours; the first empty one ends the search.
                    for (int i = -1; i < 2; i++)
                    {
                        for (int j = -1; j < 2; j++)
                        {
                            if (i == 0 && j == 0)
                            {
                                continue;
                            }
                            // Neighbours are read from the buffer being modified, but only colour
                            // bytes are read and only alpha is written, so the result does not
                            // depend on scan order.
                            if (PixelIsEmpty(buffer, stride, bytesPerPixel, x + i, y + j, formated.PixelHeight, formated.PixelWidth))
                            {
                                isEdgePixel = true;
                                break;
                            }
                        }
                        if (isEdgePixel)
                        {
                            break;
                        }
                    }
                    buffer[idx + 3] = isEdgePixel ? (byte)200 : (byte)128;
                }
            }
            var target = BitmapSource.Create(
                formated.PixelWidth,
                formated.PixelHeight,
                formated.DpiX,
                formated.DpiY,
                formated.Format,
                null,
                buffer,
                stride);

            target.Freeze();
            return target;
        }

        /// <summary>
        /// Positions outside the image count as empty, so region pixels on the image border are
        /// drawn as edges.
        /// </summary>
        private static bool PixelIsEmpty(IReadOnlyList<byte> buffer, int stride, int bytesPerPixel, int x, int y, int pixelHeight, int pixelWidth)
        {
            if (x < 0 || x >= pixelWidth) //outside of the roi
            {
                return true;
            }
            if (y < 0 || y >= pixelHeight) //outside of the roi
            {
                return true;
            }
            var idx = stride * y + bytesPerPixel * x; //array[i,j,k] = array[ i*n*m + j*m + k] 
            byte b = buffer[idx];
            byte g = buffer[idx + 1];
            byte r = buffer[idx + 2];
            return b + g + r == 0;
        }
    }
}
