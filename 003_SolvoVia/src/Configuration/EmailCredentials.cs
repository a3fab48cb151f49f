/*
 * Holds the mutable settings for sending one mail message through an SMTP server. A copy
 * constructor duplicates them, and the SetRecipient overloads build the recipient string, either
 * as a bare address or in display-name form.
 */
namespace SolvoVia.Configuration {
   public class EmailCredentials {
      public string smtpServer;
      public int port;
      public string addressFrom;
      public string password;
      public string addressTo;
      public bool enableSsl;
      public string subject;
      public string body;
      public int expirationPeriodDays;

      public EmailCredentials() { }

      public EmailCredentials(EmailCredentials other) {
         this.smtpServer = other.smtpServer;
         this.port = other.port;
         this.addressFrom = other.addressFrom;
         this.password = other.password;
         this.addressTo = other.addressTo;
         this.enableSsl = other.enableSsl;
         this.subject = other.subject;
         this.body = other.body;
         this.expirationPeriodDays = other.expirationPeriodDays;
      }

      /// <summary>
      /// Only this overload returns the instance, so it can be chained.
      /// </summary>
      public EmailCredentials SetRecipient(string emailAddress) {
         this.addressTo = emailAddress;
         return this;
      }

      public void SetRecipient(string emailAddress, string displayName) {
         // Builds the display-name form; the three-argument overload with x, First and Last gives
         // "First Last <x>".
         this.addressTo = displayName + " <" + emailAddress + ">";
      }

      public void SetRecipient(string emailAddress, string firstName, string lastName) {
         SetRecipient(emailAddress, firstName + " " + lastName);
      }

      public override string ToString() {
         // Shows server, port, sender and recipient, and leaves password, subject and body out.
         return string.Format("({0}:{1}) {2} -> {3}", smtpServer, port, addressFrom, addressTo);
      }
   }
}
