using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{
    public class MobilePhonetic
    {
        public readonly string audioFileId; // see AudioFileId for structure of id
        public readonly string transcription;

        // The following two appear in API.last_connection_test request
        //  and as a result we get exceptions to log if they're not filled.
        [UsedImplicitly]
        public MobilePhonetic()
        {
            
        }

        public MobilePhonetic(string audioFileId)
        {
            this.audioFileId = audioFileId;
            // Kept null when only an audio file id is known.
            this.transcription = null;
        }

        public MobilePhonetic(string audioFileId, string transcription)
        {
            this.audioFileId = audioFileId;
            this.transcription = transcription;
        }
    }    
}
