/*
 * Profiling event labeled "title: description", or only the description when the title is empty.
 */
using System;
using SolvoVia.Common;

namespace SolvoVia.ServerApi
{
	public class SendUserReportEvent : ProfilingEvent
	{
		public SendUserReportEvent(String title, String description_) : base((title.IsNullOrEmpty() ? "" : title + ": ") + description_)
		{
		}
	}
}
