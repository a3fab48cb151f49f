/*
 * Implements IDictionaryService by forwarding each call through RpcClient under its method name
 * and casting the returned object. It also runs two background uploads. Stored requested words are
 * sent in one batch and marked as sent only when the server returns true. Search input is buffered
 * in a static list under a lock. The first entry starts a delayed task that reschedules itself
 * while entries keep arriving, then swaps the list out and sends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using SolvoVia.UserData;
using SolvoVia.Web;
using MobileBackend.UserData;

namespace MobileBackend.Dictionary
{
    public class DictionaryServiceClient : IDictionaryService
    {
        private readonly RpcClient rpcClient;

        public DictionaryServiceClient(string serverAddress)
        {
            // Method names passed to Invoke are resolved against the IDictionaryService contract,
            // so each string must match a member of that interface.
            rpcClient = new RpcClient(serverAddress, typeof(IDictionaryService));
        }

        public override async Task SendSearchInput(List<Tuple<DateTime, String>> words)
        {
            await rpcClient.Invoke("SendSearchInput", words).ConfigureAwait(false);
        }

        public override async Task<Boolean> SendRequestedWords(List<String> words, UserProfileData userProfile)
        {
            return (Boolean)await rpcClient.Invoke("SendRequestedWords", words, userProfile).ConfigureAwait(false);
        }

        public override async Task<TextTranslationResult> TranslateText(string inputText, Language textLanguage, Language targetLanguage)
        {
            return (TextTranslationResult)await rpcClient.Invoke("TranslateText", inputText, textLanguage, targetLanguage).ConfigureAwait(false);
        }

        public override async Task<Stream> GetTranslationServiceLogo(TranslationsServiceName serviceName, ImageResolution resolution)
        {
            return (Stream)await rpcClient.Invoke("GetTranslationServiceLogo", serviceName, resolution).ConfigureAwait(false);
        }

        public override async Task<Stream> GetDictionaryPartnerLogo(DictionaryPartner dictionaryPartner, ImageResolution resolution)
        {
            return (Stream)await rpcClient.Invoke("GetDictionaryPartnerLogo", dictionaryPartner, resolution).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when pending words existed and the server accepted them. It returns
        /// false when nothing is pending, when the server refuses, or when an exception is logged.
        /// Refused words stay CREATED, so a later call sends them again.
        /// </summary>
        public static async Task<Boolean> SendRequestedWordsToServer()
        {
            try
            {
                var wordsToSend = await DictionaryRequestedWord.GetWordsToSend().ConfigureAwait(false);
                if (wordsToSend.Count == 0)
                {
                    return false;
                }

                // Being static, this goes through IDictionaryService.instance rather than a
                // particular client object.
                if (await IDictionaryService.instance.SendRequestedWords(wordsToSend.Select(w => w.word).ToList(), UserProfile.Retrieve()).ConfigureAwait(false))
                {
                    foreach (var word in wordsToSend)
                    {
                        word.MarkAsSent();
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception during sending requested words to server {0}", ex);
            }
            return false;
        }

        /// <summary>
        /// Shared buffer guarded by locker. It is replaced rather than cleared when sent, so the
        /// sending task keeps sole use of the old list.
        /// </summary>
        private static List<Tuple<DateTime, String>> searchedWords = new List<Tuple<DateTime, String>>();

        private static readonly Object locker = new Object();
        private static Task userSearchProvider;

        private const int SENT_DELAY_IN_SECONDS = 10;

        public static void SendUserInputToServer(String userInput)
        {
            // Blank input and input of two or fewer characters is dropped; for example, "ab" is
            // ignored and "abc" is queued.
            if (String.IsNullOrWhiteSpace(userInput) || userInput.Length <= 2)
            {
                return;
            }

            lock (locker)
            {
                searchedWords.Add(new Tuple<DateTime, String>(SystemDate.now, userInput));

                // At most one pending provider is kept, and a new one starts only when none exists
                // or the last one has completed.
                if (userSearchProvider == null || userSearchProvider.IsCompleted)
                {
                    userSearchProvider = CreateUserSearchProvider();
                }
            }
        }

        private static Task CreateUserSearchProvider(int secondsToDelay = SENT_DELAY_IN_SECONDS)
        {
            return Task.Delay(secondsToDelay * 1000).ContinueWith(async _ =>
            {
                try
                {

                    List<Tuple<DateTime, String>> wordsToBeSentToServer = null;
                    lock (locker)
                    {
                        if (!searchedWords.Any())
                        {
                            return;
                        }

                        var lastSearchedTime = searchedWords.Last().Item1;
                        // Waits until SENT_DELAY_IN_SECONDS have passed since the newest entry.
                        // For example, if the last entry is 4 s old, 10 − 4 = 6 and the task
                        // reschedules for 6 s. At 10 s or more the result is ≤ 0 and the batch is
                        // sent. Convert.ToInt32 rounds the elapsed seconds, so 3.6 s counts as 4.
                        var remaningSecondsToDelay = SENT_DELAY_IN_SECONDS - Convert.ToInt32((SystemDate.now - lastSearchedTime).TotalSeconds);
                        if (remaningSecondsToDelay > 0)
                        {
                            userSearchProvider = CreateUserSearchProvider(remaningSecondsToDelay);
                            return;
                        }
                        // The buffer is handed over and a fresh list installed while still under
                        // the lock, so entries added during the upload land in the next batch.
                        wordsToBeSentToServer = searchedWords;
                        searchedWords = new List<Tuple<DateTime, String>>();
                    }

                    if (wordsToBeSentToServer != null && wordsToBeSentToServer.Any())
                    {
                        // The network call runs outside the lock so SendUserInputToServer is not
                        // blocked while it is in flight.
                        await IDictionaryService.instance.SendSearchInput(wordsToBeSentToServer).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception during sending words to server {0}", ex);
                }
            });
        }
    }
}
