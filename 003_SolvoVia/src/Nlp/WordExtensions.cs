/*
 * Maps each word to its set of dictionary lemmas, deferred and in input order.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolvoVia.Nlp
{
	public static class WordExtensions
	{
		public static IEnumerable<HashSet<PosTaggedWord.Lemmatized>> Lemmatize(this IEnumerable<Word> words) => words.Select(w => w.dictionaryLemmatized);
	}
}
