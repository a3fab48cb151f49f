/*
 * Holds shared contracts for running actions, writing log lines, reading and writing resources,
 * and editing or deleting a sent Slack message. It also defines the enums for image resolutions
 * and resource open modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace SolvoVia.Common
{
    public interface IExecutionContext
    {
        void Run(Action action);
    }

    public interface ILogWriter : IDisposable
    {
        void WriteLine(string line);
    }

    public interface IResourcesApi
    {
        /// <summary>
        /// Every resource lookup takes forceOpenOutput, which defaults to false.
        /// </summary>
        Stream GetResource(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false);

        [CanBeNull]
        LocalResourceMetadata GetResourceMetadata(ResourceName resourceName, bool forceOpenOutput = false);

        string GetResourceFilePath(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false);

        string GetTempPath();

        ImageResolution[] GetDeviceImageResolutions();

        void DeleteResourceFile(ResourceName resourceName);

        /// <summary>
        /// Takes a loader delegate that produces the content stream as a Task, and returns a string
        /// result.
        /// </summary>
        Task<string> GetCachedFile(string fileId, Func<Task<Stream>> loader);

        List<string> GetListOfDirectories(string path);
    }

    public interface ISlackMessage
    {
        Task Update(string updatedText);

        Task Delete();
    }

    /// <summary>
    /// Numbered 0 to 16: iOS first, then Android phone densities, Android tablet densities, then
    /// web.
    /// </summary>
    public enum ImageResolution
    {
        IOS_DEFAULT = 0,
        IOS_IPAD = 1,
        IOS_2X = 2,
        IOS_2X_IPAD = 3,
        IOS_3X = 4,
        ANDROID_HDPI = 5,
        ANDROID_MDPI = 6,
        ANDROID_XHDPI = 7,
        ANDROID_XXHDPI = 8,
        ANDROID_XXXHDPI = 9,
        ANDROID_HDPI_TABLET = 10,
        ANDROID_MDPI_TABLET = 11,
        ANDROID_XHDPI_TABLET = 12,
        ANDROID_XXHDPI_TABLET = 13,
        ANDROID_XXXHDPI_TABLET = 14,
        WEB_DEFAULT = 15,
        WEB_DICTIONARY = 16
    }

    /// <summary>
    /// The numbers match those of the same-named System.IO.FileMode members: Create 2, Open 3,
    /// Append 6.
    /// </summary>
    public enum ResourceMode
    {
        Create = 2,
        Open = 3,
        Append = 6
    }
}
