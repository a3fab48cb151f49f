/*
 * Pairs a three-letter ISO alpha-3 country code with a country name. The code type compares by its
 * text and supplies random instances for equality testing.
 */
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.TeacherSupportApi
{
    public class CountryInfo
    {
        [SkipValidateEquals]
        public class IsoAlpha3Code : StringHungarianBase<IsoAlpha3Code>
        {
            [UsedImplicitly]
            private IsoAlpha3Code() : base() { }

            public IsoAlpha3Code(string value_) : base(value_)
            {
                // The length check runs only in this public constructor, not in the private
                // parameterless one.
                AlpDebug.Verify(value_.Length == 3);
            }

            public override bool Equals(object other)
            {
                // Equality compares only the code text, which matches GetHashCode below.
                var otherValue = other as StringHungarianBase<IsoAlpha3Code>;
                if(otherValue != null)
                {
                   return value.Equals(otherValue.value);
                }

                return base.Equals(other);
            }

            /// <summary>
            /// Marked as the random provider for EqualityTest. It builds a code from the first
            /// three characters of a generated random string, so the generated string must have at
            /// least three characters.
            /// </summary>
            [EqualityTest.RandomProviderMethod, UsedImplicitly]
            static object GenerateRandom()
            {
                return new IsoAlpha3Code(EqualityTest.GenerateRandomPrimitive<string>().Substring(0, 3));
            }

            public override int GetHashCode()
            {
                return value.GetHashCode();
            }
        }

        public readonly IsoAlpha3Code isoCode;
        public readonly string countryName;

        [UsedImplicitly]
        private CountryInfo()
        {
        }

        public CountryInfo(IsoAlpha3Code isoCode, string countryName)
        {
            this.isoCode = isoCode;
            this.countryName = countryName;
        }
    }
}
