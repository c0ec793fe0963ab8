/*
 * Feed kinds; Invalid is zero, so an unset field reads Invalid.
 */
namespace BelneLia.Ethylene.Common
{
	public enum PinaType
	{
		Invalid,
		Naphtha,
		GasOil,
		WideBoiling
	}
}
