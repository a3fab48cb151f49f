/*
 * Pairs a title with an Action; the constructor is private, so code outside the class builds
 * instances only through Create.
 */
using System;

namespace Mobile.Tools
{
    public class UIAction
    {
        #region Public Fields
        public readonly string Title;
        public readonly Action Action;
        #endregion

        #region Constructor
        UIAction(string title, Action action)
        {
            Title = title;
            Action = action;
        }
        #endregion

        public static UIAction Create(string title, Action action)
        {
            return new UIAction(title, action);
        }
    }
}
