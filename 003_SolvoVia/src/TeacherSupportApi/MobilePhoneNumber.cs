/*
 * String-typed mobile phone number.
 */
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia.TeacherSupportApi
{
    public class MobilePhoneNumber : StringHungarianBase<MobilePhoneNumber>
    {
        public MobilePhoneNumber(string value_) : base(value_)
        {
        }
    }
}
