/*
 * Exposes the user-migration screen settings from the publisher branding in the registration data:
 * whether to show the window and the cancel button, whether practice is disabled, the button URL
 * and the localized texts. The configuration is captured once in the constructor. Texts are chosen
 * by language, falling back to English.
 */
using System;
using SolvoVia.Common;
using static SolvoVia.Configuration.PublisherBrandingConfiguration;
using static SolvoVia.Dictionaries;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using MobileBackend.UserData;
using Mobile.Tools;
using System.Linq;

namespace Mobile.ViewModel
{
	public class UserMigrationViewModel
	{
		private MobileConfiguration.UserMigrationConfiguration userMigrationConfig;

		public bool showMigrationWindow
		{
			get
			{
				// A missing configuration means the window is not shown.
				return userMigrationConfig != null && userMigrationConfig.enableMigrationScreen;
			}
		}

		public string GetTitle(Language language)
		{
			return GetLocalizedStrings(language)?.title;
		}

		public string GetDescription(Language language)
		{
			return GetLocalizedStrings(language)?.description;
		}

		public bool showCancelButton
		{
			get
			{
				// Unlike showMigrationWindow and disablePractice, this does not check for a missing
				// configuration.
				return userMigrationConfig.showCancelButton;
			}
		}

		public string GetCancelButtonText(Language language)
		{
			return GetLocalizedStrings(language)?.cancelButtonText;
		}

		public string GetMigrationButtonText(Language language)
		{
			return GetLocalizedStrings(language)?.migrationButtonText;
		}

		public string GetMigrationButtonUrl()
		{
			// Puts the user's id in place of "{userId}". If reading the id throws, the placeholder
			// is replaced with an empty string instead.
			try
			{
				UserId userId = UserProfile.Retrieve().registrationData.userId;
				return userMigrationConfig.migrationButtonUrl.Replace("{userId}", userId.value);
			}
			catch (Exception)
			{
				return userMigrationConfig.migrationButtonUrl.Replace("{userId}", "");
			}
		}

		public bool disablePractice
		{
			get
			{
				return userMigrationConfig != null && userMigrationConfig.disablePractice;
			}
		}

		public UserMigrationViewModel ()
		{
			// Captured once, so later profile changes are not seen by this instance.
			userMigrationConfig = UserProfile.Retrieve().registrationData.publisherBranding.config.mobile.userMigration;
		}

		private MobileConfiguration.UserMigrationConfiguration.LocalizedStrings GetLocalizedStrings(Language language)
		{
			// Looks for an exact language match first and then for the English entry. If neither
			// exists it returns null, which the text getters pass on as null through ?..
			foreach (var l in userMigrationConfig.localizedStrings)
			{
				if (l.language == language)
					return l;
			}

			return userMigrationConfig.localizedStrings.FirstOrDefault(l => l.language == Language.ENGLISH);
		}
	}
}
