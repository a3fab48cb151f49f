/*
 * Enums that describe a user's cultural region, default hint and origin.
 */
using System;

namespace SolvoVia.UserData
{
    /// <summary>
    /// A flags enum with None at 0, so RestOfTheWorld | CAMENA is 3.
    /// </summary>
    [Flags]
    public enum CulturalRegions
    {
        None = 0,
        RestOfTheWorld = 1,
        CAMENA = 2
    }

    public enum UserDefaultHint
    {
        Translation = 0,
        Definition = 1,
        None = 2
    }

    public enum UserOrigin
    {
        iOS = 0,
        Android = 1,
        Web = 2,
        Test = 3,
        Unknown = 4
    }
}
