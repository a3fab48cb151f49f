/*
 * Implements IResourceServer by forwarding each call through RpcClient under its method name and
 * casting the returned object. It covers sense pictures and headword audio, media and resource
 * streams, resource metadata, and word counts per language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.Dictionaries.Oxford;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using SolvoVia.ServerApi;
using SolvoVia.Web;

namespace MobileBackend.ServerApi
{

    public class ResourceServerClient : IResourceServer
    {
        private readonly RpcClient rpcClient;

        public ResourceServerClient(string serverAddress)
        {
            // Method names passed to Invoke are resolved against the IResourceServer contract, so
            // each string must match a member of that interface.
            rpcClient = new RpcClient(serverAddress, typeof(IResourceServer));
        }

        public override async Task<Stream> GetSensePictureStream(MobileSenseId mobileSenseId, Boolean culturalSensitive)
        {
            // The stream comes straight from the RPC result, and a null result passes through the
            // cast as null.
            return (Stream)await rpcClient.Invoke("GetSensePictureStream", mobileSenseId, culturalSensitive).ConfigureAwait(false);
        }

        public override async Task<Stream> GetSenseHeadwordAudioStream(MobileSenseId mobileSenseId, AudioGeoInfo audioProfileLanguage)
        {
            return (Stream)await rpcClient.Invoke("GetSenseHeadwordAudioStream", mobileSenseId, audioProfileLanguage).ConfigureAwait(false);
        }

        public override async Task<Stream> GetMediaStream(ResourceName name)
        {
            return (Stream)await rpcClient.Invoke("GetMediaStream", name).ConfigureAwait(false);
        }

        public override async Task<Stream> GetResourceStream(ResourceName name)
        {
            return (Stream)await rpcClient.Invoke("GetResourceStream", name).ConfigureAwait(false);
        }

        public override async Task<RemoteResourceMetadata[]> GetResourceMetadata(PublisherBranding branding, HashSet<ResourceName> queriedResourceNames)
        {
            // The set of resource names is sent as given, together with the branding used to
            // select metadata.
            return (RemoteResourceMetadata[])await rpcClient.Invoke("GetResourceMetadata", branding, queriedResourceNames).ConfigureAwait(false);
        }

        public override async Task<System.Collections.Generic.Dictionary<Language, int>> GetLanguagesWordsCount(HashSet<DictionaryName> dictionaryOrigins)
        {
            // The type is written out in full because, inside MobileBackend.ServerApi, a bare
            // Dictionary would resolve to the MobileBackend.Dictionary namespace.
            return (System.Collections.Generic.Dictionary<Language, int>)await rpcClient.Invoke("GetLanguagesWordsCount", dictionaryOrigins).ConfigureAwait(false);
        }
    }
}
