/*
 * Generic wrappers over Enum.GetValues and Enum.Parse; Parse ignores letter case and throws
 * ArgumentException for unknown names.
 */
namespace SolvoVia.Common {
    using System;

    public class EnumExt {
        public static TEnum[] GetValues<TEnum>() {
            return (TEnum[])Enum.GetValues(typeof(TEnum));
        }



        public static TEnum Parse<TEnum>(string str) {
            return (TEnum)Enum.Parse(typeof(TEnum), str, true);
        }
    }
}
