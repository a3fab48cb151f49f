/*
 * Stores each word a user asked for in SQLite, keyed by the word itself, with a status that moves
 * from CREATED to REQUEST_IS_SENT. Request gets or creates the row and stores it. GetWordsToSend
 * reads the rows still CREATED, and MarkAsSent flips the status and stores the row again.
 */
using System;
using System.Threading.Tasks;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.UserData;
using SQLite;
using SolvoVia.Common;
using System.Collections.Generic;
using System.Linq;

namespace MobileBackend.Dictionary
{
    public class DictionaryRequestedWord : BaseDatabaseObject
    {
        public enum Status
        {
            CREATED,
            REQUEST_IS_SENT
        }

        public readonly string word;

        private Status status;

        [Column("status")]
        public Status statusIndexed { get { return status; } set { } }

        [UsedImplicitly]
        public DictionaryRequestedWord()
        {
        }

        private DictionaryRequestedWord(string word)
        {
            this.word = word;
        }

        [PrimaryKey]
        [Column("id")]
        public override string databasePrimaryKey { get { return word; } set { } }

        public static async Task Request(string word)
        {
            // The word is the lookup key, the same value databasePrimaryKey exposes, so the
            // factory builds a new row only when no row for that word is found.
            var wordInDatabase = await SqliteDatabase.GetOrCreate(word, () => new DictionaryRequestedWord(word)).ConfigureAwait(false);
            SqliteDatabase.Store(wordInDatabase);
        }

        public void MarkAsSent()
        {
            status = Status.REQUEST_IS_SENT;
            SqliteDatabase.Store(this);
        }

        public static async Task<List<DictionaryRequestedWord>> GetWordsToSend()
        {
            // The filter goes through statusIndexed, the column-mapped view of the private status,
            // so only rows not yet marked as sent come back.
            return (await SqliteDatabase.GetAllWhere<DictionaryRequestedWord>(w => w.statusIndexed == Status.CREATED).ConfigureAwait(false)).ToList();
        }
    }
}
