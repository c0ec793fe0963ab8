/*
 * Enumerates five index kinds: single, max, ratio, range and subtraction.
 */
using System;

namespace BelneLia.Ethylene.Common
{
	public enum IndexType
	{
		Single,
		Max,
		Ratio,
		Range,
		Subtraction
	}
}
