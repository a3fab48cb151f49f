/*
 * Names a translation service by a string. It has three predefined services and None, whose value
 * is empty. New names are created through Get.
 */
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{
	public class TranslationsServiceName : StringHungarianBase<TranslationsServiceName>
	{
		/// <summary>
		/// Resource folder name, held apart from any service instance.
		/// </summary>
		public const string RESOURCES_PATH = "TranslationServices";


		[UsedImplicitly]
		private TranslationsServiceName()
		{
		}

		TranslationsServiceName(string name) : base(name)
		{
		}

		/// <summary>
		/// Returns a new instance on every call, even for a name that already has a static field.
		/// </summary>
		public static TranslationsServiceName Get(string name) => new TranslationsServiceName(name);

		public static readonly TranslationsServiceName GoogleTranslate = Get("GoogleTranslate");
		public static readonly TranslationsServiceName DeepL = Get("DeepL");
		public static readonly TranslationsServiceName ExtraTranslation = Get("ExtraTranslation");

		public static readonly TranslationsServiceName None = Get("");
	}
}
