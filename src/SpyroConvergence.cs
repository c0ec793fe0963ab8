/*
 * Two convergence choices, Severity or Temperature; Severity is the default.
 */
namespace BelneLia.Ethylene.Common
{
	public enum SpyroConvergence
	{
		Severity,
		Temperature
	}
}
