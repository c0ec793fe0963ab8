/*
 * Five regression set statuses; New is zero and thus the default.
 */
namespace BelneLia.Ethylene.Common
{
	public enum RegressionSetStatus
	{
		New,
		Updated,
		OutOfDate,
		Regressed,
		Error
	}
}
