/*
 * Describes a stored resource by name and plain size, and supplies its MD5 hash, computed once and
 * kept in a companion resource whose name adds .md5.
 */
using System.IO;
using SolvoVia.Common;

namespace SolvoVia.Common
{
	public class LocalResourceMetadata
	{
		public readonly ResourceName resourceName;
		public readonly long plainSize;

		/// <summary>
		/// Locking on the type object runs hash computation one at a time across all instances. The
		/// first call hashes the resource and writes the cache; every call returns the cache's
		/// first line.
		/// </summary>
		public virtual string GetHashSum()
		{
			lock (typeof(LocalResourceMetadata))
			{
				var cachedMd5FileName = GetCachedMd5FileName(resourceName);
				if (!Platform.resources.ResourceExists(cachedMd5FileName))
				{
					var hash = AlpCrypto.Md5Hash(Platform.resources.GetResource(resourceName, ResourceMode.Open, false));
					using (StreamWriter sw = Platform.GetTextResourceWriter(cachedMd5FileName, ResourceMode.Create))
						sw.WriteLine(hash);
					Logger.Info("Calculated the hash of {0} to be {1}", resourceName, hash);
				}
				using (var sr = Platform.GetTextResourceReader(cachedMd5FileName))
					return sr.ReadLine();
			}
		}

		public LocalResourceMetadata(ResourceName resourceName, long plainSize)
		{
			this.resourceName = resourceName;
			this.plainSize = plainSize;
		}

		public override string ToString()
		{
			return string.Format("{0} - {1} bytes", resourceName, plainSize);
		}

		public static ResourceName GetCachedMd5FileName(ResourceName resourceName)
		{
			return (ResourceName)(resourceName + ".md5");
		}
	}
}
