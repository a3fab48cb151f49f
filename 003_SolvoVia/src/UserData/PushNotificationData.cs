/*
 * Describes one push notification (an id, template text, a fixed date or a relative offset, a
 * type, and optional branding, user and company) and loads a list of them from a bundled text
 * resource. All public constructors chain to the eight-argument one, which checks the date or
 * offset that the type needs before storing the fields. ReadFromFile parses that resource as one
 * JSON object per line.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using JetBrains.Annotations;
using Newtonsoft.Json;


namespace SolvoVia.UserData
{
    public class PushNotificationData
    {
        protected const string USER_NAME_PLACEHOLDER = "{$user_name}";
        protected const string DUE_CARDS_PLACEHOLDER = "{$due_cards}";

        protected readonly int id;
        protected readonly string template;
        protected readonly DateTime date;
        protected readonly TimeSpan offset;
        
        [CanBeNull]
        public readonly PublisherBranding branding;

        [CanBeNull]
        public readonly Company company;

        public readonly UserId userId;


        [JsonProperty]
        public Type type;


        [UsedImplicitly]
        protected PushNotificationData()
        {
        }

        /// <summary>
        /// Main constructor that every other constructor chains to. MESSAGE requires a non-default
        /// date and MESSAGE_INTRO a non-default offset; the other types accept defaults for both.
        /// The checks run before any field is assigned.
        /// </summary>
        public PushNotificationData(
            int id,
            string template,
            DateTime date,
            TimeSpan offset,
            Type type,
            PublisherBranding branding,
            UserId userId,
            Company company)
        {
            if (type == Type.MESSAGE)
            {
                AlpDebug.Verify(date != default(DateTime));
            }

            if (type == Type.MESSAGE_INTRO)
            {
                AlpDebug.Verify(offset != default(TimeSpan));
            }

            this.template = template;
            this.date = date;

            this.offset = offset;
            this.branding = branding;
            this.userId = userId;
            this.id = id;
            this.type = type;
            this.company = company;
        }

        /// <summary>
        /// Date-based form: the offset stays at zero, the user id is empty, and branding and
        /// company are null, so using it with MESSAGE_INTRO trips the offset check.
        /// </summary>
        public PushNotificationData(int id, string template, DateTime date, Type type)
            : this(id, template, date, default(TimeSpan), type, null, new UserId(""), null)
        {
        }

        /// <summary>
        /// Offset-based forms leave the date at its default, so they suit MESSAGE_INTRO but not
        /// MESSAGE.
        /// </summary>
        public PushNotificationData(int id, string template, TimeSpan offset, Type type)
            : this(id, template, default(DateTime), offset, type, null, new UserId(""), null)
        {
        }

        public PushNotificationData(int id, string template, TimeSpan offset, Type type, PublisherBranding branding)
            : this(id, template, default(DateTime), offset, type, branding, new UserId(""), null)
        {
        }

        public enum Type
        {
            MESSAGE,
            SALES,
            HAVE_DUE_CARDS,
            MESSAGE_INTRO
        }

        /// <summary>
        /// Creates an identical PushNotificationData object
        /// </summary>
        /// <param name="data"></param>
        public PushNotificationData(PushNotificationData data)
            : this(data.id, data.template, data.date, data.offset, data.type, data.branding, data.userId, data.company)
        {
        }

        private const string fileName = "Notifications.data";

        /// <summary>
        /// Returns the entries from every line that deserialized, and never returns null. A bad
        /// line is reported through AlpDebug.Verify and the loop moves on. A failure while opening
        /// or reading the resource is logged and ends reading, but entries gathered before it are
        /// kept. The logged count covers whatever was collected, including zero.
        /// </summary>
        public static List<PushNotificationData> ReadFromFile()
        {
            var result = new List<PushNotificationData>();

            try
            {
                using (var reader = Platform.GetTextResourceReader((ResourceName)fileName))
                {
                    foreach (var line in reader.ReadLines())
                    {
                        try
                        {
                            result.Add(Json.Deserialize<PushNotificationData>(line));
                        }
                        catch (Exception exception)
                        {
                            AlpDebug.Verify(false, "Cannot read push notifications: " + exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Cannot read user notifications from file: {0}", exception);
            }

            Logger.Info("Loaded {0} push notifications", result.Count);

            return result;
        }
    }
}
