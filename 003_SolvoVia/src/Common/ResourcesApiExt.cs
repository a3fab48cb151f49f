/*
 * Adds an existence check to IResourcesApi: a resource exists when its metadata lookup returns
 * non-null, with forceOpenOutput passed through.
 */
namespace SolvoVia.Common
{
	using System.ComponentModel.DataAnnotations;
	using static SolvoVia.Dictionaries.Oxford;
	using Dictionary;

	public static class ResourcesApiExt
	{
		public static bool ResourceExists(this IResourcesApi api, ResourceName resourceName, bool forceOpenOutput = false)
		{
			return api.GetResourceMetadata(resourceName, forceOpenOutput) != null;
		}
	}
}
