using System;
using System.IO;
using JallatiaPlatform.Common;
using SolvoVia.Common;
using SolvoVia.Configuration;

namespace SolvoVia.Tests
{
    /// <summary>
    /// Starts the app's platform (PlatformImplementation) once per test run on a temporary data
    /// folder, whose files the tests write as the download would.
    /// </summary>
    public static class TestPlatform
    {
        const string BRANDING = "Test";

        static readonly Lazy<string> root = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "SolvoVia.Tests-" + Guid.NewGuid().ToString("N"));
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(folder, true);
            Write(folder, new ResourceName(PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH + BRANDING + ".json"), "{\"branding\": {\"mobile\": {}}}");
            Write(folder, new ResourceName("resources_status"), Platform.versionString);
            PlatformImplementation.Initialize(() => PublisherBranding.Get(BRANDING), e => throw e,
                new PlatformSettings("http://127.0.0.1:9/", folder)).Wait();
            return folder;
        });

        /// <summary>Sets the platform up once per test run and returns its data folder.</summary>
        public static string Root => root.Value;

        public static void WriteResource(ResourceName name, string text) => Write(Root, name, text);

        static void Write(string folder, ResourceName name, string text)
        {
            var path = Path.Combine(folder, name.value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
