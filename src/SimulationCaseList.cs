using System.ComponentModel;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Encapsulates a list of simulation cases.
    /// </summary>
    public class SimulationCaseList : BindingList<SimulationCase>
    {
        /// <summary>
        /// Signals whether any item in list has been changed.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // The list is dirty as soon as any single case is dirty. An empty list is never
                // dirty.
                foreach (SimulationCase simCase in this)
                    if (simCase.IsDirty)
                        return true;
                return false;
            }
            set
            {
                // Setting the flag pushes the same value to every case, for example to clear it
                // after a save.
                foreach (SimulationCase simCase in this)
                    simCase.IsDirty = value;
            }
        }
    }
}
