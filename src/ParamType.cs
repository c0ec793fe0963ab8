/*
 * Parameter kinds; None is zero and so the default value.
 */
namespace BelneLia.Ethylene.Common
{
	public enum ParamType
	{
		None,
		Input,
		Output,
		InputComponent,
		OutputComponent
	}
}
