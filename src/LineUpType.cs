/*
 * Line-up kinds, arranged either by furnace or by feed.
 */
namespace BelneLia.Ethylene.Common
{
	public enum LineUpType
	{
		ByFurnace,
		ByFeed
	}
}
