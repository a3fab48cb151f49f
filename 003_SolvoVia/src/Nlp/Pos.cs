/*
 * Defines interned part-of-speech tags, maps them to translated UI labels and back, and answers
 * family questions such as isVerb. Get keeps one instance per tag string in a concurrent
 * dictionary, so static fields and tags parsed elsewhere share instances. Tags form families by
 * prefix: "v-TP" belongs to "v" because StartsWith accepts an exact match or the parent tag
 * followed by '-'. The static constructor inverts posToUiStringMapping into uiStringToPosMapping,
 * which FromUiString reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia.Nlp
{
    public class Pos : StringHungarianBase<Pos>
    {
	    /// <summary>
	    /// Must stay declared above the tag fields, because static initializers run in text order
	    /// and each Get call below needs this dictionary to exist already.
	    /// </summary>
	    static readonly ConcurrentDictionary<string, Pos> instances = new ConcurrentDictionary<string, Pos>();

	    /// <summary>
	    /// http://www.helsinki.fi/varieng/CoRD/corpora/BNC/list_of_tags.html
	    /// </summary>
	    public static readonly Pos VERB_NON_INFLECTED = Get("v"),
	        VERB_INFINITIVE = Get("v"),
	        VERB_THIRD_PERSON = Get("v-TP"),
	        VERB_PAST_SIMPLE = Get("v-PS"),
	        VERB_PAST_PARTICIPLE = Get("v-PaP"),
	        VERB_AUXILIARY = Get("v-Aux"),
	        VERB_GERUND = Get("v-ing"),
	        VERB_PRESENT_PARTICIPLE = VERB_GERUND,
	        NOUN_NON_INFLECTED = Get("n"),
	        NOUN_SINGULAR = NOUN_NON_INFLECTED,
	        NOUN_PLURAL = Get("n-p"),
	        ADJECTIVE = Get("a"),
	        ADJECTIVE_COMPARATIVE = Get("a-c"),
	        ADJECTIVE_SUPERLATIVE = Get("a-s"),
	        DETERMINER = Get("d"),
	        PREPOSITION = Get("pr"),
	        ARTICLE = Get("ar"),
	        PRONOUN = Get("pn"),
	        ADVERB = Get("e"),
	        ADVERB_COMPARATIVE = Get("e-c"),
	        ADVERB_SUPERLATIVE = Get("e-s"),
	        CONJUNCTION = Get("j"),
	        NUMBER = Get("num"),
	        ORDINAL_NUMBER = Get("num-ord"),
	        EXCLAMATION = Get("xc"),
	        NAME_ANY = Get("b"),
	        NAME_FEMININE = Get("f"),
	        NAME_MASCULINE = Get("m"),
	        NAME_CURRENCY = Get("c"),
	        NAME_LOCATION = Get("l"),
	        NAME_ORGANIZATIONS = Get("o"),
	        ABBREVIATION = Get("abbr"),
	        COMBINING_FORM = Get("combform"),
	        PREFIX = Get("pref"),
	        SHORT_FORM = Get("shortfm"),
	        SUFFIX = Get("suf"),
	        SYMBOL = Get("symb"),
	        INFINITIVE_MARKER = Get("infinmarker"),
	        UNKNOWN = Get("*");
	    #region UI

	    /// <summary>
	    /// Several tags share one label; for example, every name tag maps to "name". Tags without
	    /// an entry, such as "v-Aux", "e-c" and "e-s", make ToUiString fall back to "word".
	    /// </summary>
	    public static readonly Dictionary<Pos, string> posToUiStringMapping = new Dictionary<Pos, string>
		{
			{
				UNKNOWN, Localization.Translate("")
			},
			{
				INFINITIVE_MARKER, "infinitive marker".Translate()
			},
			{
				VERB_NON_INFLECTED, "verb".Translate()
			},
			{
				NOUN_NON_INFLECTED, "noun".Translate()
			},
			{
				ADJECTIVE, "adjective".Translate()
			},	
			{
				ADVERB, "adverb".Translate()
			},
			{
				PREPOSITION, "preposition".Translate()
			},
			{
				DETERMINER, "determiner".Translate()
			},
			{
				PRONOUN, "pronoun".Translate()
			},
			{
				CONJUNCTION, "conjunction".Translate()
			},
			{
				ARTICLE, "article".Translate()
			},
			{
				VERB_PAST_SIMPLE, "verb".Translate()
			},
			{
				VERB_THIRD_PERSON, "verb".Translate()
			},
			{
				NOUN_PLURAL, "noun".Translate()
			},
			{
				NUMBER, "number".Translate()
			},
			{
				VERB_GERUND, "verb".Translate()
			},
			{
				ADJECTIVE_SUPERLATIVE, "adjective".Translate()
			},
			{
				ADJECTIVE_COMPARATIVE, "adjective".Translate()
			},
			{
				SHORT_FORM, "short form".Translate()
			},
			{
				ABBREVIATION, "abbreviation".Translate()
			},
			{
				NAME_FEMININE, "name".Translate()
			},
			{
				EXCLAMATION, "exclamation".Translate()
			},
			{
				ORDINAL_NUMBER, "number".Translate()
			},
			{
				NAME_ANY, "name".Translate()
			},
			{
				NAME_MASCULINE, "name".Translate()
			},
			{
				VERB_PAST_PARTICIPLE, "verb".Translate()
			},
			{
				PREFIX, "prefix".Translate()
			},
			{
				COMBINING_FORM, "combining form".Translate()
			},
			{
				SUFFIX, "suffix".Translate()
			},
			{
				SYMBOL, "symbol".Translate()
			},
			{
				NAME_CURRENCY, "name".Translate()
			},
			{
				NAME_LOCATION, "name".Translate()
			},
			{
				NAME_ORGANIZATIONS, "name".Translate()
			},
		};
		

		public static readonly Dictionary<string, List<Pos>> uiStringToPosMapping = new Dictionary<string, List<Pos>>();
 

		Pos(string pos) : base(pos)
        {
        }
		

        public static Pos Get(string pos)
        {
            if (pos == null)
                return UNKNOWN;
            // GetOrAdd keeps one stored Pos per string even when callers race, so the == checks in
            // this class compare the same instances.
            return instances.GetOrAdd(pos, ignored => new Pos(pos));
        }


		bool StartsWith(Pos other)
		{
			// For example, "v-PS" starts with "v" because it begins with "v-", and "num-ord"
			// counts as a number. "verb" would not match "v".
			return value == other.value || value.StartsWith(other.value + "-");
		}


        public bool isNumber
        {
			get { return StartsWith(NUMBER); }
        }
		

        public bool isVerb
        {
			get { return StartsWith(VERB_NON_INFLECTED); }
        }
		

        public bool isAdverb
        {
			get { return StartsWith(ADVERB); }
        }
		

        public bool isNoun
        {
			get { return StartsWith(NOUN_SINGULAR); }
        }


		public bool isPronoun
		{
			get { return StartsWith(PRONOUN); }
		}
		

        public bool isPlural
        {
            // Only the exact "n-p" tag counts; plain "n" does not.
            get { return this == NOUN_PLURAL; }
        }
		

        public bool isAdjective
        {
            get { return StartsWith(ADJECTIVE);  }
        }


        public bool isConjunction
	    {
		    get { return this == CONJUNCTION; }
	    }


		public bool isUnknown
		{
			get { return value == UNKNOWN.value; }
		}


		public bool isName
        {
            get
            {
                return StartsWith(NAME_ANY) || StartsWith(NAME_FEMININE) || StartsWith(NAME_MASCULINE) || 
					StartsWith(NAME_CURRENCY) || StartsWith(NAME_LOCATION) || StartsWith(NAME_ORGANIZATIONS);
            }
        }
		
		
		public Pos comparative
		{
			get
			{
				// A comparative of a comparative gives the same tag, since "a-c" is still an
				// adjective. Any tag that is neither adjective nor adverb trips Verify and returns
				// UNKNOWN.
				if (isAdjective) return ADJECTIVE_COMPARATIVE;
				if (isAdverb) return ADVERB_COMPARATIVE;
				AlpDebug.Verify(false, "no comparative available");
				return UNKNOWN;
			}
		}


		public bool isBasic => this == lemmatized;
		
		
		public Pos lemmatized => Get(value.Substring("", "-", false));


        #endregion
        #region UI

        public string ToUiString()
        {
            var result = posToUiStringMapping.GetOrDefault(this);
            // A tag with no label trips Verify and is shown as "word".
            if (!AlpDebug.Verify(result != null)) return "word";
            return result;
        }
        static Pos()
        {
            // Runs after all static initializers, so the forward mapping is already filled.
            // Ordering keys by tag length puts a shortest tag first in each label's list; for
            // example, "v" leads "verb" and "n" leads "noun".
            foreach (var pos in posToUiStringMapping.Keys.OrderBy(k => k.value.Length))
            {
                var uiString = posToUiStringMapping[pos];
                if (!uiStringToPosMapping.ContainsKey(uiString))
                    uiStringToPosMapping[uiString] = new List<Pos>();
                uiStringToPosMapping[uiString].Add(pos);
            }
        }
		

		public static List<Pos> FromUiString(string uiString)
        {
            // "*" returns UNKNOWN directly without the label lookup. Any other label missing from
            // the map trips Verify and yields an empty list.
            if (uiString == "*")
                return new List<Pos> {UNKNOWN};
            var pos = uiStringToPosMapping.GetOrDefault(uiString);
            if (!AlpDebug.Verify(pos != null)) return new List<Pos>();
            return pos;
        }
        #endregion
	}


	public static class PosExtensions
	{
		public static IEnumerable<Pos> Lemmatize(this IEnumerable<Pos> posEnum)
		{
			// Deferred like any Select, so nothing is computed until the result is enumerated.
			return posEnum.Select(p => p.lemmatized);
		}
	}
}
