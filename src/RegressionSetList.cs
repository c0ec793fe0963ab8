#region using directives
using System.ComponentModel;
#endregion

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Container class for holding a set of Regression information for a particular Furnace Type
    /// </summary>
    public class RegressionSetList : BindingList<RegressionDataSet>
    {
    }
}
