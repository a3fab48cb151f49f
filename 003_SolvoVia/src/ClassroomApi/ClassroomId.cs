/*
 * Wraps a classroom's identifying string in the generic base, and Generate creates a new one from
 * a fresh GUID's text.
 */
using System;
using SolvoVia.Common;

namespace SolvoVia.ClassroomApi
{
    public class ClassroomId : StringHungarianBase<ClassroomId>
    {
        public ClassroomId(string id) : base(id)
        {
        }

        public static ClassroomId Generate()
        {
            return new ClassroomId(Guid.NewGuid().ToString());
        }
    }
}
