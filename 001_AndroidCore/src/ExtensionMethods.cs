/*
 * Picks the subject drawable for a chat topic view model from its model's value string.
 */
using System;
using MobileBackend;
using Mobile.Chat;
using SolvoVia.TeacherSupportApi;

namespace Android.Core
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// ChatTopicViewHolder.Reload calls this before reading the image, so it runs on each bind.
        /// </summary>
        public static void InitializeImage(this ChatTypeViewModel aViewModel)
        {
            // Matching is exact and case-sensitive: "Math" selects subj_math, but "math" matches
            // nothing. Any value that is not listed leaves ImageAndroid as it was.
            switch (aViewModel.Model.value)
            {
                case "German":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_german;
                    break;
                case "Math":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_math;
                    break;
                case "English":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_engl;
                    break;
                case "Physics":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_physics;
                    break;
                case "French":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_french;
                    break;
                case "Chemistry":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_chemistry;
                    break;
                case "Latin":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_latin;
                    break;
                case "Biology":
                    aViewModel.ImageAndroid = Resource.Drawable.subj_biology;
                    break;
            }
        }
    }
}
