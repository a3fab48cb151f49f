/*
 * Estimates an object's size from the length of its JSON form, keeping statistics per runtime
 * type. Null counts as 16. A type's estimate is 32 plus the average, over sampled objects, of JSON
 * length plus 32 per instance field.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Common.Reflection;

namespace SolvoVia.Common
{
	internal static class ObjectSizeEstimator
	{
		/// <summary>
		/// This flag is per thread, so it is visible only to serialization running on the same thread.
		/// </summary>
		[ThreadStatic]
		public static bool serializingForCheckingSize = false;

		private static readonly WriteOnceReadManyDictionary<Type, SizeInfo> typeSizes = new WriteOnceReadManyDictionary<Type, SizeInfo>();

		public static int GetSize(object obj)
		{
			if (obj == null)
				return 16;
			return typeSizes.GetOrAdd(obj.GetType(), () => new SizeInfo(obj)).GetSizeImpl(obj);
		}

		private class SizeInfo
		{
			private readonly AtomicLong queryCount = new AtomicLong(0);
			private readonly AtomicLong calculations = new AtomicLong(0);
			private readonly AtomicLong totalSize = new AtomicLong(0);

			public SizeInfo(object obj)
			{
				GetSizeImpl(obj);
			}

			public int GetSizeImpl(object obj)
			{
				var count = queryCount.Increment();
				// Queries 1 to 1000 are all sampled, then only every thousandth: 2000, 3000 and so
				// on.
				if (count <= 1000 || count%1000 == 0)
				{
					string json;
					try
					{
						if (obj is SolvoVia.Dictionary.MobileSense)
							serializingForCheckingSize = true;

						json = SolvoVia.Common.Json.Serialize(obj);
					}
					finally
					{
						if (obj is SolvoVia.Dictionary.MobileSense)
							serializingForCheckingSize = false;
					}
					calculations.Increment();
					totalSize.Add(json.Length + obj.GetFastType().GetAllInstanceFields().Length*32);
				}

				// Two samples of 100 and 140 characters with two fields give (164 + 204) / 2 + 32
				// = 216. The constructor's sample keeps calculations above zero.
				return (int) (32 + (totalSize.value/calculations.value));
			}
		}
	}
}
