/*
 * Answers an email-confirmation request with a complete HTML page. The constructor picks one of
 * two embedded pages based on the confirmed flag.
 */
using System.Net;
using SolvoVia.Common;
using SolvoVia.Web;
using JetBrains.Annotations;

namespace SolvoVia.Authentication.Server.Contracts {
    public class EmailConfirmationHttpResponse : RawHttpResponse {

        /// <summary>
        /// Reads the resource again on every access, with no caching; the using block disposes the
        /// reader.
        /// </summary>
        internal static string confirmationSuccessPageHtml {
            get {
                using (var reader = Platform.GetTextResourceReader(
                           (ResourceName)"WebUI/auth-account-confirmation-success.html")
                      ) {
                    return reader.ReadToEnd();
                }
            }
        }

        internal static string confirmationFailPageHtml {
            get {
                using (var reader = Platform.GetTextResourceReader(
                           (ResourceName)"WebUI/auth-account-confirmation-fail.html")
                      ) {
                    return reader.ReadToEnd();
                }

            }
        }

        public EmailConfirmationHttpResponse(bool confirmed) {                        
            // Failure also returns 200, so the outcome is shown only by which page is sent.
            code = HttpStatusCode.OK; 
            contentType = "text/html";
            body = confirmed ? confirmationSuccessPageHtml : confirmationFailPageHtml;
        }
    }
}
