/*
 * Collects disposables and disposes them in insertion order, then clears the list so a second
 * Dispose does nothing and the instance can be refilled.
 */
namespace SolvoVia.Common
{
	using System.Collections.Generic;
	using System;

	public class ResourcesDisposer : IDisposable
	{
		private readonly List<IDisposable> resources = new List<IDisposable>();
		
		public void Add(IDisposable disposable)
		{
			resources.Add (disposable);
		}

		public void Dispose ()
		{
			foreach(var r in resources) r.Dispose ();
			resources.Clear ();
		}
	}
}
