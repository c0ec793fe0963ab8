/*
 * Weighting either by feedstock type or by individual feedstock.
 */
namespace BelneLia.Ethylene.Common
{
	public enum WeightType
	{
		FeedstockType,
		Feedstock
	}
}
