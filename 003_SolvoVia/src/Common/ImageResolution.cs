/*
 * Builds relative resource paths for word audio, sense images, coursebook covers and logos, and
 * lists which ImageResolution values belong to each platform. ResourceName wraps a path string,
 * converts implicitly to and from string, and derives archive names by appending ".xz". For a
 * given resolution, the platform is chosen from the start of the enum member's name (IOS, WEB,
 * otherwise Android). That choice then sets the folder and the suffix, prefix or fixed file name.
 * ResourceVersion exposes a constant as text.
 */
namespace SolvoVia.Common
{
	using System.Linq;
	using System.Collections.Generic;

	/// <summary>
	///  You need to keep resources' content and naming consistent over all revisions 
	///   in order for the app to look and work similarly on all versions in the community
	/// </summary>
	public class ResourceVersion
	{
		public const int RESOURCE_VERSION = 202;

		public static string jallatiaResourceVersion
		{
			get{ return RESOURCE_VERSION.ToString(); }
		}
	}

	// See https://developer.android.com/training/multiscreen/screensizes.html
	// Also https://developer.apple.com/library/ios/qa/qa1624/_index.html
	public static class ImageResolutionExt
	{
		/// <summary>
		/// Each call returns a new array, so callers may modify it; every entry is one that
		/// GetIosSuffix handles.
		/// </summary>
		public static ImageResolution[] GetIosResolutions()
		{
			return new[]{
				ImageResolution.IOS_DEFAULT,
				ImageResolution.IOS_IPAD,
				ImageResolution.IOS_2X,
				ImageResolution.IOS_2X_IPAD,
				ImageResolution.IOS_3X
			};
		}

		/// <summary>
		/// Ten values: a phone and a tablet entry for each of the five densities that
		/// GetAndroidPrefix maps.
		/// </summary>
		public static ImageResolution[] GetAndroidResolutions()
		{
			return new[]{
				ImageResolution.ANDROID_HDPI,
				ImageResolution.ANDROID_MDPI,
				ImageResolution.ANDROID_XHDPI,
				ImageResolution.ANDROID_XXHDPI,
				ImageResolution.ANDROID_XXXHDPI,
				ImageResolution.ANDROID_HDPI_TABLET,
				ImageResolution.ANDROID_MDPI_TABLET,
				ImageResolution.ANDROID_XHDPI_TABLET,
				ImageResolution.ANDROID_XXHDPI_TABLET,
				ImageResolution.ANDROID_XXXHDPI_TABLET
			};
		}

		public static ImageResolution[] GetWebResolutions()
		{
			// Only WEB_DEFAULT is listed, although GetWebName also handles WEB_DICTIONARY.
			return new[]{
				ImageResolution.WEB_DEFAULT,
			};
		}

	}

	[System.Diagnostics.DebuggerDisplay("path={" + nameof(value) + "}")]
	public class ResourceName : ReflectionEquatable<ResourceName>
	{
		internal const string IMAGES_FOLDER = "SenseImages_960.zip";
		internal const string JALLATIA_IMAGES_FOLDER = "JallatiaSenseImages.zip";
		internal const string AUDIO_FOLDER = "Oald8_Word_Audio.zip";
		internal const string JALLATIA_AUDIO_FOLDER = "JallatiaSenseAudio.zip";
		internal const string COURSEBOOK_IMAGES_FOLDER = "CoursebooksImages.zip";

		public readonly string value;

		internal const string IOS_FOLDER = "iOS";
		internal const string ANDROID_FOLDER = "Android";
		internal const string WEB_FOLDER = "Web";

		/// <summary>
		/// Checks only the final extension, so "a.zip.xz" is an archive and "a.xz.zip" is not.
		/// </summary>
		public bool isArchive
		{
			get{ return value.EndsWith(".xz"); }
		}

		public bool isPublisherConfig
		{
			get{ return value.StartsWith("Resources/BrandingConfigurations/"); }
		}

		public ResourceName(string path)
		{
			this.value = path;
		}

		/// <summary>
		/// Web images ignore the requested image name and use a fixed file per resolution:
		/// WEB_DEFAULT gives "logo_dashboard". Any other value trips AlpDebug.Verify and returns an
		/// empty string.
		/// </summary>
		static string GetWebName(ImageResolution resolution)
		{
			switch(resolution)
			{
				case ImageResolution.WEB_DEFAULT:
					return "logo_dashboard";
				case ImageResolution.WEB_DICTIONARY:
					return "logo_dictionary";
				default:
					AlpDebug.Verify(false, "Must be only Web resolutions");
					return "";
			}
		}

		/// <summary>
		/// The suffix goes between the name and ".png": image "logo" with IOS_2X_IPAD becomes
		/// "logo@2x~ipad.png".
		/// </summary>
		static string GetIosSuffix(ImageResolution resolution)
		{
			switch(resolution)
			{
				case ImageResolution.IOS_DEFAULT:
					return "";
				case ImageResolution.IOS_IPAD:
					return "~ipad";
				case ImageResolution.IOS_2X:
					return "@2x";
				case ImageResolution.IOS_2X_IPAD:
					return "@2x~ipad";
				case ImageResolution.IOS_3X:
					return "@3x";
				default:
					AlpDebug.Verify(false, "Must be only iOS resolutions");
					return "";
			}
		}

		/// <summary>
		/// Phone and tablet values share a density folder; tablets differ only by the "_tablet"
		/// added to the file name in GetImagePath.
		/// </summary>
		static string GetAndroidPrefix(ImageResolution resolution)
		{
			switch(resolution)
			{
				case ImageResolution.ANDROID_HDPI:
				case ImageResolution.ANDROID_HDPI_TABLET:
					return "hdpi";
				case ImageResolution.ANDROID_MDPI:
				case ImageResolution.ANDROID_MDPI_TABLET:
					return "mdpi";
				case ImageResolution.ANDROID_XHDPI:
				case ImageResolution.ANDROID_XHDPI_TABLET:
					return "xhdpi";
				case ImageResolution.ANDROID_XXHDPI:
				case ImageResolution.ANDROID_XXHDPI_TABLET:
					return "xxhdpi";
				case ImageResolution.ANDROID_XXXHDPI: 
				case ImageResolution.ANDROID_XXXHDPI_TABLET:
					return "xxxhdpi";
				default:
					AlpDebug.Verify(false, "Must be only Android resolutions");
					return "";
			}
		}

		/// <summary>
		/// These tests read enum member names, so renaming a member changes which platform branch
		/// an image takes.
		/// </summary>
		static bool IsIosImage(ImageResolution r)
		{
			return r.ToString().StartsWith("IOS");
		}

		static bool IsWebImage(ImageResolution r)
		{
			return r.ToString().StartsWith("WEB");
		}

		static bool IsAndroidTablet(ImageResolution r)
		{
			return r.ToString().Contains("_TABLET");
		}

		static string GetImagePath(string image, ImageResolution? resolution_)
		{
			// Without a resolution there is no platform folder, just the image name plus ".png".
			if(resolution_ == null)
			{
				return image + ".png";
			}

			var resolution = resolution_.Value;
			if(IsIosImage(resolution))
			{
				return System.IO.Path.Combine(IOS_FOLDER, image + GetIosSuffix(resolution) + ".png");
			} 
			else if (IsWebImage(resolution))
			{
				return System.IO.Path.Combine(WEB_FOLDER, GetWebName(resolution) + ".png");
			}

			// Android is the fallback for anything not starting with IOS or WEB:
			// ANDROID_XHDPI_TABLET with "logo" gives "Android/xhdpi/logo_tablet.png" where the
			// separator is "/".
			return System.IO.Path.Combine(
				ANDROID_FOLDER,
				GetAndroidPrefix(resolution),
				image + (IsAndroidTablet(resolution) ? "_tablet" : "") + ".png"
			);
		}

		/// <summary>
		/// Names with the "ve_" or "jallatia_" prefix live in a separate archive; ".mp3" is added
		/// only if missing, so "hello" and "hello.mp3" give the same path.
		/// </summary>
		public static ResourceName WordAudio(string name)
		{
			var archiveFolder = name.StartsWith ("ve_") || name.StartsWith("jallatia_") ? JALLATIA_AUDIO_FOLDER : AUDIO_FOLDER;
			var filename = System.IO.Path.Combine(archiveFolder, name);
			// The check is case-sensitive, so "hello.MP3" becomes "hello.MP3.mp3".
			if(!filename.EndsWith(".mp3")) filename += ".mp3";
			return new ResourceName(filename);
		}

		public static ResourceName SenseImage(string name)
		{
			// Uses the same prefix rule as WordAudio, but adds no extension, so the name must
			// carry its own.
			var archiveFolder = name.StartsWith ("ve_") || name.StartsWith("jallatia_") ? JALLATIA_IMAGES_FOLDER : IMAGES_FOLDER;
			return new ResourceName(System.IO.Path.Combine(archiveFolder, name));
		}

		public static ResourceName CoursebookCover(string name)
		{
			// The cover and its background share a folder: "abc" gives "abc-wizard.png" for the
			// cover and "abc.png" for the background.
			return new ResourceName(System.IO.Path.Combine(COURSEBOOK_IMAGES_FOLDER, name + "-wizard.png"));
		}

		public static ResourceName CoursebookCoverBackground(string name)
		{
			return new ResourceName(System.IO.Path.Combine(COURSEBOOK_IMAGES_FOLDER, name + ".png"));
		}
		public static ResourceName CompanyImage(string companyName, string image, ImageResolution? resolution = null)
		{
			// Example: company "X", image "logo", no resolution gives
			// "Companies/X/images/logo.png".
			return new ResourceName(System.IO.Path.Combine("Companies", companyName, "images", GetImagePath(image, resolution)));
		}

		public static ResourceName TranslationServiceLogo(
			Dictionary.TranslationsServiceName name, 
			ImageResolution? resolution = null
		){
			return new ResourceName(
				System.IO.Path.Combine("TranslationServices", name.value, "images", GetImagePath("logo", resolution))
			);
		}

		public static ResourceName DictionaryPartnerLogo(Dictionary.DictionaryPartner name, ImageResolution? resolution = null){
			return new ResourceName(
				System.IO.Path.Combine("DictionaryPartners", name.value, "images", GetImagePath("logo", resolution))
			);
		}

		/// <summary>
		/// A null string is wrapped without error, whereas converting a null ResourceName to string
		/// below throws NullReferenceException.
		/// </summary>
		public static implicit operator ResourceName(string str)
		{
			return new ResourceName(str);
		}
		public static implicit operator string(ResourceName name)
		{
			return name.value;
		}


		public ResourceName GetArchiveName()
		{
			// Appending is done only once: "a.zip" gives "a.zip.xz", and a name already ending in
			// ".xz" returns this same instance.
			return isArchive ? this : new ResourceName(value + ".xz");
		}

		public override string ToString ()
		{
			return value;
		}
	}
}
