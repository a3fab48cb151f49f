/*
 * String-valued personal unit name, built on StringHungarianBase<Company>.
 */
using SolvoVia.Common;

namespace SolvoVia.UserData
{
    public class PersonalUnitName : StringHungarianBase<Company>
    {
        public PersonalUnitName(string name) : base(name)
        {
        }
    }
}
