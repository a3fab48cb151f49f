/*
 * Enumerates week, month and year chart periods; this type is distinct from
 * Mobile.Refactored.ChartDataPeriod.
 */
namespace Mobile.Statistics
{
	public enum ChartDataPeriod
	{
		Week,
		Month,
		Year		
	}
}
