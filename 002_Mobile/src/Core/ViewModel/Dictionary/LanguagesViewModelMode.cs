/*
 * Enumerates the languages view model's two modes, Regular and Registration; the trailing comma
 * after Registration is allowed in C# enums.
 */
using System.Collections.Generic;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using MobileBackend.UserData;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using SolvoVia.Dictionary;
using Mobile.Core.Tools.Extentions;
using Mobile.Banners;

namespace Mobile.Core.ViewModel.Dictionary
{
    public enum LanguagesViewModelMode
    {
        Regular,
        Registration,
    }
}
