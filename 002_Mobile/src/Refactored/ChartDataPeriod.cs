/*
 * Enumerates week, month and year chart periods; this type is distinct from
 * Mobile.Statistics.ChartDataPeriod.
 */
namespace Mobile.Refactored
{
	public enum ChartDataPeriod
	{
		Week,
		Month,
		Year		
	}
}
