using System.Collections.Generic;
using SolvoVia.Common;
using SolvoVia.Dictionaries;
using MobileBackend.LocalBackend;
using MobileBackend.UserData;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using SolvoVia.Dictionary;
using MobileBackend.LocalBackend.Languages;
using Mobile.Core.Tools.Extentions;
using Mobile.Banners;

namespace Mobile.Core.ViewModel.Dictionary
{
    /// <summary>
    /// Regular selection versus selection during registration.
    /// </summary>
    public enum LanguagesViewModelMode
    {
        Regular,
        Registration,
    }
}
