/*
 * TranslationString wraps a translation's text and converts implicitly to and from string and
 * Phrase. ServiceTranslation pairs that text with the service that produced it and compares by
 * value over both fields.
 */
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Nlp;
using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{
	public class TranslationString : StringHungarianBase<TranslationString>
	{
		public TranslationString(string str) : base(str)
		{
		}

		/// <summary>
		/// Returns the wrapped value; converting a null instance throws.
		/// </summary>
		public static implicit operator string(TranslationString str)
		{
			return str.value;
		}

		public static implicit operator TranslationString(Phrase str)
		{
			return new TranslationString(str.value);
		}

		public static implicit operator TranslationString(string str)
		{
			return new TranslationString(str);
		}
	}

	public class ServiceTranslation
	{
		/// <summary>
		/// Leaves both fields at their defaults; the attribute marks it as used by reflection, such
		/// as a deserializer.
		/// </summary>
		[UsedImplicitly]
		public ServiceTranslation()
		{
		}

		public ServiceTranslation(TranslationString translationString, TranslationsServiceName serviceName)
		{
			this.translationString = translationString;
			this.serviceName = serviceName;
		}

		/// <summary>
		/// Uses TranslationsServiceName.None when no service is known.
		/// </summary>
		public ServiceTranslation(TranslationString translationString) : this(translationString,
		                                                                    TranslationsServiceName.None)
		{
		}

		public readonly TranslationString translationString;
		public readonly TranslationsServiceName serviceName;

		/// <summary>
		/// Two translations are equal only when both the text and the service match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var translation = obj as ServiceTranslation;
			return translation != null &&
			       EqualityComparer<TranslationString>.Default.Equals(translationString, translation.translationString) &&
			       EqualityComparer<TranslationsServiceName>.Default.Equals(serviceName, translation.serviceName);
		}

		public override int GetHashCode()
		{
			// Mixes the hashes of the same two fields that Equals compares, so equal objects hash
			// alike.
			var hashCode = 326111956;
			hashCode = hashCode*-1521134295 + EqualityComparer<TranslationString>.Default.GetHashCode(translationString);
			hashCode = hashCode*-1521134295 + EqualityComparer<TranslationsServiceName>.Default.GetHashCode(serviceName);
			return hashCode;
		}
	}
}
