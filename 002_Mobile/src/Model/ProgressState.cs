/*
 * Enumerates three progress states: in progress, finished and failed.
 */
namespace Mobile.Model
{
	public enum ProgressState
	{
		InProgress, 
		Finished,
		Failed
	}
}
