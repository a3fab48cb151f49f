/*
 * Describes which teacher support features a user has and until when the trial runs. A feature
 * pairs a chat topic with a support type, and the unlock checks scan the feature list for a
 * matching pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.TeacherSupportApi
{
    public class TeacherSupportSubscription
    {
        /// <summary>
        /// The comparison is inclusive: the trial still counts as active at exactly the expiration
        /// instant.
        /// </summary>
        public bool isTrialActive => trialExpirationDate >= SystemDate.now;

        readonly List<TeacherSupportFeature> unlockedFeatures;
        public readonly DateTime trialExpirationDate;

        [UsedImplicitly]
        private TeacherSupportSubscription()
        {
        }

        public TeacherSupportSubscription(List<TeacherSupportFeature> unlockedFeatures, DateTime trialExpirationDate)
        {
            this.unlockedFeatures = unlockedFeatures;
            this.trialExpirationDate = trialExpirationDate;
        }

        public static TeacherSupportSubscription CreateEmpty()
        {
            // DateTime.MinValue as the expiration makes isTrialActive false for any current date,
            // and the empty list unlocks no topic.
            return new TeacherSupportSubscription(new List<TeacherSupportFeature>(), DateTime.MinValue);
        }

        /// <summary>
        /// True when at least one feature's topic equals chatTopic, regardless of its support type;
        /// IsFeatureUnlocked below also requires the support type to match.
        /// </summary>
        public bool IsChatTopicUnlocked(ChatTopic chatTopic) => unlockedFeatures.Any(f => f.chatTopic == chatTopic);
        public bool IsFeatureUnlocked(ChatTopic chatTopic, TeacherSupportType supportType) => unlockedFeatures.Any(f => f.chatTopic == chatTopic && f.supportType == supportType);
    }

    public class TeacherSupportFeature
    {
        public readonly ChatTopic chatTopic;
        public readonly TeacherSupportType supportType;

        public TeacherSupportFeature(ChatTopic chatTopic, TeacherSupportType supportType)
        {
            this.chatTopic = chatTopic;
            this.supportType = supportType;
        }

        public override string ToString()
        {
            return $"{chatTopic} - {supportType}";
        }
    }
}
