/*
 * Gives a plain string value its own type through StringHungarianBase.
 */
using SolvoVia.Common;
using Newtonsoft.Json;

namespace SolvoVia.FeedbackApi.IntelligentHints
{
	public class OpaqueServerData : StringHungarianBase<OpaqueServerData>
	{
		public OpaqueServerData(string value) : base(value)
		{
		}
	}
}
