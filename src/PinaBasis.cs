/*
 * Two bases, Mass and Volume; Mass is zero, the default.
 */
namespace BelneLia.Ethylene.Common
{
	public enum PinaBasis
	{
		Mass,
		Volume
	}
}
