/*
 * Maps resource names to files under one data folder. Writing creates missing directories first,
 * and each file stream is wrapped by PlatformResourceApiStreamFactory according to its extension.
 * GetCachedFile keeps loaded streams in a Cache subfolder, keyed by a cleaned file id, so a second
 * request is served from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.Resources;
using SolvoVia.Common;

namespace JallatiaPlatform.Common
{
    /// <summary>
    /// The app's resources as files under one data folder; names with .gz, .bz2 or .xz are
    /// decompressed on reading and compressed on writing (PlatformResourceApiStreamFactory).
    /// </summary>
    public class PlatformResourcesApi : IResourcesApi
    {
        private const string CACHE_FOLDER = "Cache";

        private readonly string dataFolder;

        public PlatformResourcesApi(string dataFolder)
        {
            this.dataFolder = dataFolder;
        }

        public Stream GetResource(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false)
        {
            var path = GetResourceFilePath(resourceName, mode, forceOpenOutput);
            // The mode is cast straight to FileMode, so ResourceMode values must match FileMode's.
            // Open reads, every other mode writes, and readers may share the file.
            var file = new FileStream(path, (FileMode) mode, mode == ResourceMode.Open ? FileAccess.Read : FileAccess.Write, FileShare.Read);
            return PlatformResourceApiStreamFactory.GetStreamWithMode(mode, Path.GetExtension(path), file);
        }

        public LocalResourceMetadata GetResourceMetadata(ResourceName resourceName, bool forceOpenOutput = false)
        {
            var file = new FileInfo(GetPath(resourceName));
            // Null when no file exists; otherwise the length of the stored file, compressed or
            // not.
            return file.Exists ? new LocalResourceMetadata(resourceName, file.Length) : null;
        }

        public string GetResourceFilePath(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false)
        {
            var path = GetPath(resourceName);
            // Only the writing modes create the folder; opening a missing file for reading throws
            // instead.
            if (mode != ResourceMode.Open)
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public ImageResolution[] GetDeviceImageResolutions()
        {
            return new[] {ImageResolution.ANDROID_XHDPI};
        }

        public void DeleteResourceFile(ResourceName resourceName)
        {
            File.Delete(GetPath(resourceName));
        }

        /// <summary>
        /// The loaded stream is kept as a file named after fileId; a later call with the same id
        /// returns that file without loading. A null stream gives a null path and caches nothing.
        /// </summary>
        public async Task<string> GetCachedFile(string fileId, Func<Task<Stream>> loader)
        {
            // Invalid file name characters and "|" become "_", so "a/b|c" gives "a_b_c"; different
            // ids can map to the same cache file.
            var fileName = new string(fileId.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '|' ? '_' : c).ToArray());
            var path = Path.Combine(dataFolder, CACHE_FOLDER, fileName);
            // A cache hit skips the loader entirely.
            if (File.Exists(path))
                return path;

            using (var stream = await loader().ConfigureAwait(false))
            {
                if (stream == null)
                    return null;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // The copy goes to a .part file first, so an interrupted copy never leaves a
                // partial file at the final path, which the existence check would accept.
                var partPath = path + ".part";
                using (var file = File.Create(partPath))
                    await stream.CopyToAsync(file).ConfigureAwait(false);
                File.Copy(partPath, path, true);
                File.Delete(partPath);
            }
            return path;
        }

        public List<string> GetListOfDirectories(string path)
        {
            var folder = Path.Combine(dataFolder, path);
            // Gives folder names only, not full paths; a missing folder gives an empty list.
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).ToList() : new List<string>();
        }

        private string GetPath(ResourceName resourceName)
        {
            return Path.Combine(dataFolder, resourceName.value);
        }
    }
}
