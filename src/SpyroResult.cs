/*
 * Outcome levels Ok, Warning and Error; Ok is zero, the default.
 */
namespace BelneLia.Ethylene.Common
{
	public enum SpyroResult
	{
		Ok,
		Warning,
		Error
	}
}
