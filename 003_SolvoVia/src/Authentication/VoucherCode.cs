/*
 * Builds fixed-length voucher codes from a sequence number, encoded with AlpConvert over the 26
 * capital letters and padded with random characters.
 */
using SolvoVia.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.Authentication {
    public class VoucherCode : StringHungarianBase<VoucherCode>{
        internal static readonly char[] alphabet = {
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N',
            'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
        };

        internal const int VOUCHER_LENGHT = 9;

        public VoucherCode(string code) : base(code) {}

        public static VoucherCode Create(long sequenceNumber)
        {
            // Maps the sequence number to sequenceNumber * 7 + 3, so 0 becomes 3 and 1 becomes 10,
            // before encoding.
            var coded = SolvoVia.Common.AlpConvert.ConvertUsingBase(sequenceNumber * 7 + 3, alphabet, false); 
            // If the encoding is shorter than nine characters, random encodings are appended until
            // it reaches that length.
            while (coded.Length <  VOUCHER_LENGHT)
            {
                coded += SolvoVia.Common.AlpConvert.ConvertUsingBase(Platform.random.Next(), alphabet, false);
            }
            // Keeps exactly the first nine characters and drops any longer tail.
            coded = coded.Substring(0, VOUCHER_LENGHT);
            return new VoucherCode(coded); 
        }

    }
}
