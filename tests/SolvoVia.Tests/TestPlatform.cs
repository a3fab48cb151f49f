// Test stand-in for the platform layer that the app supplies at start-up (PlatformImplementation,
// not written yet): resources are files under a temporary folder, reflection goes through
// Newtonsoft's value provider, JSON gets the app's type binder, and the log is discarded. Only what the tested paths call
// is implemented.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.TeacherSupportApi.TelegramNew;

namespace SolvoVia.Tests
{
    public sealed class TestPlatform : Platform, IResourcesApi
    {
        static readonly Lazy<string> root = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "SolvoVia.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Directory.Delete(folder, true);
            Logger.Initialize(new DiscardingLogWriter());
            var platform = new TestPlatform();
            instance = platform;
            type = PlatformType.Android;
            Json.SetBinderSettings(() => new JsonSerializerSettings { SerializationBinder = Json.JallatiaSerializationBinder.instance });
            Initialize(platform, Environment.ProcessorCount);
            return folder;
        });

        TestPlatform() { }

        /// <summary>Sets the platform up once per test run and returns the folder that holds its resources.</summary>
        public static string Root => root.Value;

        public static void WriteResource(ResourceName name, string text)
        {
            var path = Path.Combine(Root, name.value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public Stream GetResource(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false)
        {
            if (mode != ResourceMode.Open)
                throw new NotImplementedException();
            return File.OpenRead(Path.Combine(Root, resourceName.value));
        }

        protected override IValueProvider GetReflectionValueProviderImpl(MemberInfo memberInfo) => new ReflectionValueProvider(memberInfo);
        protected override object CreateUninitializedObjectImpl(Type tp) => RuntimeHelpers.GetUninitializedObject(tp);
        protected override string GetStackTraceImpl() => Environment.StackTrace;

        public LocalResourceMetadata GetResourceMetadata(ResourceName resourceName, bool forceOpenOutput = false) => throw new NotImplementedException();
        public string GetResourceFilePath(ResourceName resourceName, ResourceMode mode, bool forceOpenOutput = false) => throw new NotImplementedException();
        public string GetTempPath() => throw new NotImplementedException();
        public ImageResolution[] GetDeviceImageResolutions() => throw new NotImplementedException();
        public void DeleteResourceFile(ResourceName resourceName) => throw new NotImplementedException();
        public Task<string> GetCachedFile(string fileId, Func<Task<Stream>> loader) => throw new NotImplementedException();
        public List<string> GetListOfDirectories(string path) => throw new NotImplementedException();
        protected override void StartThreadImpl(string name, bool background, Action action) => throw new NotImplementedException();
        protected override Task<INetworkClient> SendHttpRequestImpl(HttpMethod method, string url, string body, Dictionary<string, string> extraHeaders = null) => throw new NotImplementedException();
        protected override TaskFactory GetThreadPoolImpl(object id) => throw new NotImplementedException();
        protected override string GetCurrentThreadNameImpl() => throw new NotImplementedException();
        protected override ResourceName GetFileNextToBinaryImpl(ResourceName fileName) => throw new NotImplementedException();
        protected override PublisherBranding[] GetAllBrandingsImpl() => throw new NotImplementedException();
        protected override ITelegramClient GetTelegramClientImpl() => throw new NotImplementedException();
        protected override ILogWriter CreateLogWriterImpl(string logFilename, bool logToConsole, bool makeValidFileName) => throw new NotImplementedException();
        protected override Task RunServerImpl(int portNumber, Func<INetworkClient, Task> clientHandler, Task cancel = null) => throw new NotImplementedException();

        sealed class DiscardingLogWriter : ILogWriter
        {
            public void WriteLine(string line) { }
            public void Dispose() { }
        }
    }
}
