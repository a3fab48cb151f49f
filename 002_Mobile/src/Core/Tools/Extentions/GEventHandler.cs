/*
 * Declares a generic event-handler delegate whose sender is typed and whose arguments derive from
 * EventArgs.
 */
using System;

namespace Mobile.Core.Tools.Extentions
{
	public delegate void GEventHandler<T, TEventArgs>(T sender, TEventArgs e)
		where TEventArgs:System.EventArgs;
}
