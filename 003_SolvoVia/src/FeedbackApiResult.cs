/*
 * Holds the outcome of a feedback request: the action the user may take next, the hints on offer,
 * one intelligent hint and any highlighted words. Required marks availableUserActions and
 * availableHints for validation, and highlightedWords starts as an empty list rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SolvoVia.FeedbackApi.IntelligentHints;
using static SolvoVia.CoreFeedbackApi;
using static SolvoVia.CoreFeedbackApi.Exercise;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia
{
    public class FeedbackApiResult
    {
        public enum AvailableUserActions
        {
            RETRY = 1,
            ASK_AND_PROCEEED = 2,
            PROCEED = 3
        }

        public const int MAXIMUM_STARS = 14;

        [UsedImplicitly]
        internal FeedbackApiResult()
        {
        }

        [Required]
        public AvailableUserActions availableUserActions { get; set; }

        [Required]
        public List<BaseHint> availableHints { get; set; }

        [NotNull]
        public IntelligentHint intelligentHint { get; set; }

        public List<HighlightedWord> highlightedWords { get; set; } = new List<HighlightedWord>();

        /// <summary>
        /// Formats only intelligentHint's type and feedbackMessage, relying on intelligentHint
        /// being set as its NotNull annotation expects.
        /// </summary>
        public override string ToString()
        {
            return string.Format("type: {0}, test: {1}", intelligentHint.type, intelligentHint.feedbackMessage);
        }
    }
}
