/*
 * Persists a single Telegram chat session object as one row in SQLite. The row key is always a
 * fixed constant, so GetOrCreate returns the same record every time. Initialize must run before
 * the static instance is read, and Store writes changes back.
 */
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.UserData;
using SQLite;

namespace MobileBackend.TeacherSupportApi
{
    [Table("TelegramChatSession")]
    public class TelegramChatSession : BaseDatabaseObject
    {
        const string SESSION_ID = "SESSION_ID";
        public static TelegramChatSession instance;
        public object session;

        [PrimaryKey]
        [Column("id")]
        public override string databasePrimaryKey
        {
            get { return SESSION_ID; }
            // The setter exists only so SQLite can assign the column, and it verifies that any
            // loaded key equals the constant.
            set { AlpDebug.Verify(value == SESSION_ID); }
        }

        public static async Task Initialize()
        {
            instance = await SqliteDatabase.GetOrCreate(SESSION_ID, () => new TelegramChatSession()).ConfigureAwait(false);
        }

        [UsedImplicitly, System.Obsolete]
        public TelegramChatSession()
        {
        }

        public void Store()
        {
            SqliteDatabase.Store(this);
        }
    }
}
