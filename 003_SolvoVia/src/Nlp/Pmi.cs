/*
 * Computes the pointwise mutual information of an n-gram from its own count and the counts of its
 * elements, together with a normalized variant. Both scores are damped when the evidence is small.
 * OccurrencesCount adds one to each count before pmi combines them into frequencies.
 */
using System;
using System.Collections.Generic;

namespace SolvoVia.Nlp
{
    public class Pmi
    {
        public readonly double value;
        public readonly double npmi;
        public readonly double rawPmi;
        public readonly double expectedOccurrences, actualOccurrences;

        public override string ToString()
        {
            return $"value: {value}, {actualOccurrences}/{expectedOccurrences}";
        }

        public static Pmi pmi(OccurrencesCount ngramOccurrences, List<OccurrencesCount> elementOccurrences)
        {
            foreach (var occurrence in elementOccurrences)
            {
                if (occurrence.elementOccurrences == 0L)
                {
                    // A zero element count gives the all-zero default instead of a logarithm of
                    // zero.
                    return new Pmi();
                }
            }

            double sumElementOccurrences = 1;

            foreach (var occurrence in elementOccurrences)
            {
                sumElementOccurrences *= ((double)occurrence.elementOccurrences) / occurrence.totalOccurrences;
            }

            var ngramFreq = ((double)ngramOccurrences.elementOccurrences) / ngramOccurrences.totalOccurrences;
            var pmi = Math.Log(ngramFreq / sumElementOccurrences);
            var npmi = pmi / (-Math.Log(ngramFreq));
            // For example, n-gram counts (9, 999) give 10/1000 = 0.01, and elements (99, 999) and
            // (49, 999) give 0.1 × 0.05 = 0.005. That yields pmi = ln 2 ≈ 0.693, npmi ≈ 0.693 /
            // 4.605 ≈ 0.150, actual 10 and expected 1000 × 0.005 = 5.
            return new Pmi(pmi,npmi, ngramOccurrences.elementOccurrences, ngramOccurrences.totalOccurrences * sumElementOccurrences);
        }


        public class OccurrencesCount
        {
            public long elementOccurrences, totalOccurrences;


            public OccurrencesCount(long elementOccurrences, long totalOccurrences)
            {
                // One is added to both counts, so an input count of zero still gives a nonzero
                // frequency and a finite logarithm.
                this.elementOccurrences = elementOccurrences + 1;
                this.totalOccurrences = totalOccurrences + 1;
            }
			
            public override string ToString()
			{
				return $"occurrences: {this.elementOccurrences} / {this.totalOccurrences}";
			}
        }


        public Pmi()
        {
        }


        public Pmi(double pmi, double npmi, double actualOccurrences, double expectedOccurrences)
        {
            this.npmi = npmi;
            this.expectedOccurrences = expectedOccurrences;
            this.actualOccurrences = actualOccurrences;
            double occurrences = expectedOccurrences + actualOccurrences;
            // Below 100 combined actual and expected occurrences the score is scaled linearly.
            // With 10 + 5 = 15 in the example above, value = 0.150 × 0.15 ≈ 0.023 and rawPmi ≈
            // 0.104.
            this.value = occurrences < 100 ? npmi * occurrences / 100 : npmi; 
			this.rawPmi = occurrences < 100 ? pmi * occurrences / 100 : pmi; 
        }


        public string toString()
        {
            return value + ", " + actualOccurrences + "/" + expectedOccurrences;
        }
    }
}
