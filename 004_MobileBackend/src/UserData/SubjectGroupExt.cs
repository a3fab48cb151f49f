/*
 * Extension helpers that resolve a subject group's subjects from all subjects and list a
 * branding's subject groups from its document database. Only groups with at least one subject are
 * kept, ordered by order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Content;
using static SolvoVia.TextDb;

namespace MobileBackend.UserData
{
    public static class SubjectGroupExt
    {        

        public static ExerciseContent.Subject[] GetSubjects(this SubjectGroup subjectGroup) {
            return ExerciseContent.Subject.ReadAll().
                Where(s => subjectGroup.subjectIds.Contains(s.subjectId)).ToArray();
        }

        public static IEnumerable<SubjectGroup> ReadAll(this PublisherBranding branding) {
            var dbName = DatabaseName.Create(branding.value);
            return DocumentApi.ReadAll<SubjectGroup>(dbName)
                .Select(n => n.Item2).Where(g => g.GetSubjects().Length > 0)
                .OrderBy(g => g.order);
        }
    }
}
