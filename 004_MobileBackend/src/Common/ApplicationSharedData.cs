/*
 * Keeps one app-wide SQLite record holding the emails offered on the login screen, a voucher code
 * and a freemium discount mode. Each static accessor loads that record through Retrieve, which
 * calls SqliteDatabase.GetOrCreate with a fixed key and a factory for a fresh instance. The
 * setters change one field and then store the whole record back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SolvoVia.Common;
using SolvoVia.UserData;

using SQLite;
using System.Diagnostics.Contracts;
using MobileBackend.UserData;

namespace MobileBackend.Common
{
	[Table("ApplicationSharedData")]
	public class ApplicationSharedData : BaseDatabaseObject
	{
		private readonly List<string> userEmailsForLoginScreen = new List<string>();
		private string freemiumDiscountMode = "";
		private string voucherCode = "";

		private const string RECORD_ID = "APP_DATA_ID";

		[PrimaryKey]
		[Column("id")]
		public override string databasePrimaryKey
		{
			get { return RECORD_ID; }
			// The getter always returns the constant, so any other value assigned here fails the
			// verify check and is never used as the key.
			set { AlpDebug.Verify(value == RECORD_ID); }
		}

		private static Task<ApplicationSharedData> Retrieve()
		{
			return SqliteDatabase.GetOrCreate(RECORD_ID, () => new ApplicationSharedData());
		}

		internal static async Task AddUserEmail(string email)
		{
			// Null, empty or whitespace-only emails are ignored and nothing is stored.
			if (string.IsNullOrWhiteSpace(email)) return;
			var data = await Retrieve().ConfigureAwait(false);
			// Removing before adding moves a known email to the end instead of duplicating it:
			// with [a, b], adding a gives [b, a].
			data.userEmailsForLoginScreen.Remove(email);
			data.userEmailsForLoginScreen.Add(email);
			SqliteDatabase.Store(data);
		}

		public static async Task<string> GetLastUserEmailForLoginScreen()
		{
			var data = await Retrieve().ConfigureAwait(false);
			// The most recently added email is last; an empty list gives null.
			return data.userEmailsForLoginScreen.LastOrDefault();
		}

		public static async Task<List<string>> GetUserEmailsForLoginScreen()
		{
			var data = await Retrieve().ConfigureAwait(false);
			return data.userEmailsForLoginScreen;
		}

		public static async Task RemoveUserEmail(string email)
		{
			var data = await Retrieve().ConfigureAwait(false);
			data.userEmailsForLoginScreen.Remove(email);
			SqliteDatabase.Store(data);
		}

		public static async Task<string> GetVoucherCode()
		{
			var data = await Retrieve().ConfigureAwait(false);
			return data.voucherCode;
		}

		public static async Task<string> GetDiscountMode()
		{
			var data = await Retrieve().ConfigureAwait(false);
			return data.freemiumDiscountMode;
		}

		public static async Task SetVoucherCode(string code)
		{
			var data = await Retrieve().ConfigureAwait(false);
			data.voucherCode = code;
			SqliteDatabase.Store(data);
		}

		public static async Task SetDiscountMode(string discountMode)
		{
			var data = await Retrieve().ConfigureAwait(false);
			data.freemiumDiscountMode = discountMode;
			// The mode is also copied to Platform before the record is stored.
			Platform.freemiumDiscountMode = discountMode;
			SqliteDatabase.Store(data);
		}
	}
}
