/*
 * Typed string id for a subject group.
 */
using SolvoVia.Common;

// ReSharper disable once CheckNamespace

namespace SolvoVia.Content
{
	public class SubjectGroupId : StringHungarianBase<SubjectGroupId>
	{
		public SubjectGroupId(string id) : base(id)
		{
		}
	}
}
