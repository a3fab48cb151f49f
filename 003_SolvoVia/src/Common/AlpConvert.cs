/*
 * Converts non-negative longs to and from strings over a digit table, and turns exceptions into
 * translated user messages. The alphabet overloads use printFirstChar, which gives
 * spreadsheet-column numbering over the 52 letters: 0 is "A", 51 is "z" and 52 is "AA". GetMessage
 * walks an exception's inner chain to pick a message and decide whether to report a crash.
 */
using System;
using SolvoVia.Web;

namespace SolvoVia.Common {
   public static class AlpConvert {
      public static char[] alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();

      public static string ConvertUsingAlphabet(long value) {
         return ConvertUsingBase(value, alphabet, true);
      }

      public static long ConvertUsingAlphabet(string value) {
         return ConvertUsingBase(value, alphabet, true);
      }

      public static string ConvertUsingBase(long value, char[] baseChars, bool printFirstChar = false) {
         var nStr = string.Empty;
         var targetBase = baseChars.Length;
         do {
            nStr = baseChars[value % targetBase] + nStr;
            // With printFirstChar the quotient loses one each step, so all shorter strings come
            // first: 52 gives digit "A", then 52/52-1=0 gives another "A", then -1 ends the loop,
            // giving "AA".
            value = value / targetBase - (printFirstChar ? 1 : 0);
         } while (printFirstChar ? (value >= 0) : (value > 0));

         return nStr;
      }

      public static long ConvertUsingBase(string str, char[] baseChars, bool printFirstChar = false) {
         long value = 0;
         long baseN = baseChars.Length;
         for (int i = 0; i < str.Length; i++) {
            // Every digit but the last adds one before weighting, which undoes the encoder's minus
            // one: "AA" is 52^1*(0+1)+52^0*0=52.
            value += (long)Math.Pow(baseN, str.Length - i - 1) * (baseChars.IndexOf(str[i]) + (printFirstChar ? (i == str.Length - 1 ? 0 : 1) : 0));
         }
         return value;
      }
   }

   public class JallatiaServerExceptionHandler {
      public static string GetMessage(Exception e, out bool reportCrash) {
         reportCrash = true;

         for (Exception x = e; x != null; x = x.InnerException) {
            var jallatiaEx = x as RpcClientException;
            if (jallatiaEx != null) {
               // Any RpcClientException in the chain turns off crash reporting, even one whose
               // uiMessage has no specific text and so ends in the generic message.
               reportCrash = false;
               if (jallatiaEx.uiMessage == RpcClientException.UiMessage.NETWORK)
                  return Localization.Translate("We couldn't connect to the server. Please check your Internet connection.");
               else if (jallatiaEx.uiMessage == RpcClientException.UiMessage.OBSOLETE_SERVER)
                  return Localization.Translate("This version of the app is no longer supported. Please update to the newest version.");
            }
         }
         return Localization.Translate("Sorry, something went wrong. We're looking into the issue.");
      }
   }
}
