/*
 * Declares the asynchronous resource server contract: streams for sense pictures, headword audio,
 * media and resources, plus resource metadata and per-language word counts. It also holds a
 * per-thread instance of that server. RemoteResourceMetadata adds an archived size and a hashsum
 * supplied at construction, which GetHashSum returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static SolvoVia.Dictionaries;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries.Oxford;

namespace SolvoVia.ServerApi
{
	public class RemoteResourceMetadata : LocalResourceMetadata
	{
		public readonly long archivedSize;
		readonly string hashsum;


		public override string GetHashSum()
		{
			return hashsum;
		}


		public RemoteResourceMetadata(ResourceName resourceName, long archivedSize, long plainSize, string hashsum) : base(
			resourceName, plainSize)
		{
			this.hashsum = hashsum;
			this.archivedSize = archivedSize;
		}
	}

	public abstract class IResourceServer
	{
		static ThreadLocal<IResourceServer> instanceImpl;


		public abstract Task<Stream> GetSensePictureStream(MobileSenseId mobileSenseId, Boolean culturalSensitive);
		public abstract Task<Stream> GetSenseHeadwordAudioStream(MobileSenseId mobileSenseId, AudioGeoInfo audioProfileLanguage);
		public abstract Task<Stream> GetMediaStream(ResourceName name);
		public abstract Task<Stream> GetResourceStream(ResourceName name);
		public abstract Task<RemoteResourceMetadata[]> GetResourceMetadata(
			PublisherBranding branding, HashSet<ResourceName> queriedResourceNames);


		public static IResourceServer instance
		{
			get { return instanceImpl.Value; }
		}


		/// <summary>
		/// Must run before instance is read, or instanceImpl is still null. After that, each thread
		/// gets its own server from the factory on its first access, and calling Initialize again
		/// replaces the factory for later reads.
		/// </summary>
		public static void Initialize(Func<IResourceServer> valueFactory)
		{
			instanceImpl = new ThreadLocal<IResourceServer>(valueFactory);
		}


		public abstract Task<Dictionary<Language, int>> GetLanguagesWordsCount(HashSet<DictionaryName> dictionaryOrigins);
	}
}
