/*
 * Two line-up priorities: maximise flow or honour split values.
 */
namespace BelneLia.Ethylene.Common
{
	public enum LineUpPriority
	{
		MaximiseFlow,
		HonourSplitValues
	}
}
