/*
 * A memoising map that is loaded from a JSON text resource and written back to it. Get returns a
 * cached value, or computes, stores and persists a new one. Writes are coalesced: while one
 * delayed write is pending, further Save calls do nothing. That write serialises the whole map ten
 * seconds later.
 */
namespace SolvoVia.Common.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.Collections.Concurrent;

	using SQLite;
	using Newtonsoft.Json;
	using SolvoVia.Dictionary;
	using System.IO;

	public class PersistedDictionary<TKey, TValue>
	{
		private readonly string filename;
		private readonly Dictionary<TKey, TValue> map;

		private Task saveTask;


		public PersistedDictionary(string filename, Func<Dictionary<TKey, TValue>> initializer = null)
		{
			this.filename = filename;

			try
			{
				using(var reader = Platform.GetTextResourceReader(filename))
				{
					map = Json.Deserialize<Dictionary<TKey, TValue>>(reader.ReadToEnd());
				}
			}
			catch(Exception e) when (e is IOException || e is JsonException)
			{
				// When the resource is missing or unreadable, the initializer seeds the map and a
				// write is scheduled so the file gets created.
				if(initializer != null)
				{
					map = initializer();
				}

				Save();
			}

			// This also runs after the catch: with no initializer, the delayed write reads the
			// field later and so serialises this empty dictionary.
			if(map == null)
			{
				map = new Dictionary<TKey, TValue>();
			}
		}

		public TValue Get(TKey key, Func<TValue> computationFunction)
		{
			// Locks the same object as the background writer, so the map is never serialised while
			// being modified.
			lock(this)
			{
				if(map.ContainsKey(key)) return map[key];

				var value = computationFunction();

				map.Add(key, value);

				Save();

				return value;
			}
		}

		private void Save()
		{
			lock(this)
			{
				if(saveTask != null) return;

				saveTask = Task.Delay(10000).ContinueWith(_ => 
					{
						try
						{
							lock (this)
							{
								// Clearing this first means a Get arriving after this write
								// schedules a fresh write instead of being skipped.
								saveTask = null;
								using(var writer = Platform.GetTextResourceWriter(filename, ResourceMode.Create))
								{
									writer.Write(Json.Serialize(map));
								}
							}
						}
						catch(Exception e)
						{
							Logger.Error("Could not save the file {0}: {1}", filename, e);
						}
					}
				);
			}
		}
	}
}
