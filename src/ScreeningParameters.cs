/*
 * A string-keyed dictionary of screening parameters, adding no members.
 */
#region using directives
using System.Collections.Generic;
#endregion
namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Only the default constructor exists, so keys are compared case-sensitively.
    /// </summary>
    public class ScreeningParameters : Dictionary<string, ScreeningParameter>
    {
    }
}
