/*
 * Loads simulation results from XML into objects: a SimulationResult keeps the result element's
 * attributes and its runs, and each SimulationRun keeps four arrays of numbers for operating
 * parameters, feed composition, performance parameters and output composition. The name for each
 * array slot is kept once in the owning SimulationResult, and every run stores a value at the
 * position of its name in that shared list. The index lookups add a name the first time they see
 * it, so reading a run also changes its result's name lists. SimulationResult.ReadFromXml clears
 * its state, copies its attributes and builds one run per spyroRun child, which then reads itself.
 * IsValid then checks a run's result flag and optional screening bounds against the stored values.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// One run's numbers, stored by position; what a slot means is given only by the matching name
    /// list of the owning SimulationResult.
    /// </summary>
    public class SimulationRun
    {
        /// <summary>
        /// Text of the run's result attribute; IsValid treats the run as usable only when it equals
        /// "OK".
        /// </summary>
        private string _result;
        private string _resultTxt;
        /// <summary>
        /// All four arrays are null until InitialiseArrays runs, so the getters and setters need
        /// ReadFromXml or InitialiseArrays to have been called first.
        /// </summary>
        private double[] _operatingParams;
        private double[] _feedComposition;
        private double[] _performanceParams;
        private double[] _outputComposition;
        /// <summary>
        /// Back-reference used for every name lookup; because lookups append unseen names, this run
        /// writes into the result's shared lists.
        /// </summary>
        private SimulationResult _simulationResult;

        #region Constructor

        public SimulationRun(SimulationResult simulationResult)
        {
            this._simulationResult = simulationResult;
        }
        #endregion

        #region Properties

        public SimulationResult SimulationResult
        {
            get { return this._simulationResult; }
        }


        public string Result
        {
            get { return this._result; }
        }

        public string ResultTxt
        {
            get { return this._resultTxt; }
        }


        /// <summary>
        /// Replaces all four arrays with new zero-filled ones, dropping any stored values; the
        /// sizes are only starting lengths, since the setters grow an array when a name's index
        /// lies past its end.
        /// </summary>
        public void InitialiseArrays(int opParamsSize, int feedCompSize,
            int perfParamsSize, int outputCompSize)
        {

            this._operatingParams = new double[opParamsSize];
            this._feedComposition = new double[feedCompSize];
            this._performanceParams = new double[perfParamsSize];
            this._outputComposition = new double[outputCompSize];
        }

        public double[] OperatingParams
        {
            get { return this._operatingParams; }
        }

        public double[] FeedComposition
        {
            get { return this._feedComposition; }
        }


        public double[] PerformanceParams
        {
            get { return this._performanceParams; }
        }

        public double[] OutputComposition
        {
            get { return this._outputComposition; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// The index is the name's position in the shared list, so it can lie past this run's array
        /// when a later run added the name, and the read then throws.
        /// </summary>
        public double GetOperatingParam(int index)
        {
            return this._operatingParams[index];
        }

        /// <summary>
        /// The name should be one this run has set; an unknown name is first appended to the shared
        /// list, so its index lies past this run's array.
        /// </summary>
        public double GetOperatingParam(String param)
        {
            return this._operatingParams[this._simulationResult.GetOperatingParamIndex(param)];
        }

        /// <summary>
        /// Parsing uses the invariant culture, so "0.5" with a dot is read the same on any machine;
        /// text that is not a number throws before the name is looked up or anything is stored.
        /// </summary>
        public void SetOperatingParam(String param, String value)
        {
            SetOperatingParam(param,
                 Double.Parse(value, CultureInfo.InvariantCulture));
        }

        public void SetOperatingParam(String param, double value)
        {
            // The index is the name's position in the list shared by all runs of this result, in
            // order of first appearance. For example, if the first run lists attributes "a" then
            // "b", those names get 0 and 1 for every later run too. A run whose array is too
            // short for the index, because an earlier run listed other names, is grown to it.
            int index = this._simulationResult.GetOperatingParamIndex(param);
            if (index >= this._operatingParams.Length)
                Array.Resize(ref this._operatingParams, index + 1);
            this._operatingParams[index] = value;
        }

        public double GetFeedComposition(int index)
        {
            return this._feedComposition[index];
        }

        public double GetFeedComposition(String component)
        {
            return this._feedComposition[this._simulationResult.GetFeedCompositionIndex(component)];
        }

        public void SetFeedComposition(String component, String value)
        {
            SetFeedComposition(component,
                                 Double.Parse(value,CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same lookup-then-grow steps as SetOperatingParam, over the feed component names.
        /// </summary>
        public void SetFeedComposition(String component, double value)
        {
            int index = this._simulationResult.GetFeedCompositionIndex(component);
            if (index >= this._feedComposition.Length)
                Array.Resize(ref this._feedComposition, index + 1);
            this._feedComposition[index] = value;
        }

        public double GetPerformanceParam(int index)
        {
            return this._performanceParams[index];
        }

        public double GetPerformanceParam(String param)
        {
            return this._performanceParams[this._simulationResult.GetPerformanceParamIndex(param)];
        }

        public void SetPerformanceParam(String param, String value)
        {
            SetPerformanceParam(param,
                                 Double.Parse(value, CultureInfo.InvariantCulture));
        }

        public void SetPerformanceParam(String param, double value)
        {
            int index = this._simulationResult.GetPerformanceParamIndex(param);
            if (index >= this._performanceParams.Length)
                Array.Resize(ref this._performanceParams, index + 1);
            this._performanceParams[index] = value;
        }

        public double GetOutputComposition(int index)
        {
            return this._outputComposition[index];
        }

        public double GetOutputComposition(String component)
        {
            return this._outputComposition[this._simulationResult.GetOutputCompositionIndex(component)];
        }

        public void SetOutputComposition(String component, String value)
        {
            SetOutputComposition(component,
                                 Double.Parse(value, CultureInfo.InvariantCulture));
        }

        public void SetOutputComposition(String component, double value)
        {
            int index = this._simulationResult.GetOutputCompositionIndex(component);
            if (index >= this._outputComposition.Length)
                Array.Resize(ref this._outputComposition, index + 1);
            this._outputComposition[index] = value;
        }

        /// <summary>
        /// Anything other than a spyroRun element is ignored and leaves the run as it was.
        /// </summary>
        public void ReadFromXml(XPathNavigator node)
        {
            if ((node == null) || (node.Name != "spyroRun")) {
                return;
            }

            this._result = node.GetAttribute("result", "");
            this._resultTxt = node.GetAttribute("resultDescription", "");

            // Paths are relative to the spyroRun element; both input sections are used below
            // without a null check, so they must be present.
            XPathNavigator operatingParametersNode = node.SelectSingleNode("inputs/operatingParameters");
            XPathNavigator feedCompositionNode = node.SelectSingleNode("inputs/fullAnalysis");
            XPathNavigator performanceParametersNode = node.SelectSingleNode("outputs/performanceParameters");
            XPathNavigator outputCompositionNode = node.SelectSingleNode("outputs/fullAnalysis");

            int performanceParamSize;
            int outputCompositionSize;
            // Outputs are read only when both output sections exist; if either is absent, both
            // output arrays start empty and neither is filled.
            if ((performanceParametersNode == null) || (outputCompositionNode == null)) {
                performanceParamSize = outputCompositionSize = 0;
            }
            else {
                performanceParamSize = performanceParametersNode
                    .Select("@*").Count;
                outputCompositionSize = outputCompositionNode
                    .Select("@*").Count;
            }

            // Arrays are sized from the attribute count of this run's own element before any value
            // is stored in them; the setters grow them when the shared name lists place a name
            // further on.
            InitialiseArrays(operatingParametersNode.Select("@*").Count,
                                feedCompositionNode.Select("@*").Count,
                                performanceParamSize,
                                outputCompositionSize);


            // Each attribute becomes one entry: its name is the parameter name and its text is
            // parsed as a number.
            XPathNodeIterator simulationRunPropsIter
                = operatingParametersNode.Select("@*");
            while (simulationRunPropsIter.MoveNext()) {
                SetOperatingParam(simulationRunPropsIter.Current.Name,
                    simulationRunPropsIter.Current.Value);
            }

           
            simulationRunPropsIter = feedCompositionNode.Select("@*");
            while (simulationRunPropsIter.MoveNext()) {
                SetFeedComposition(simulationRunPropsIter.Current.Name,
                    simulationRunPropsIter.Current.Value);
            }

            if ((performanceParametersNode != null)
                    && (outputCompositionNode != null)) {
                simulationRunPropsIter = performanceParametersNode.Select("@*");
                while (simulationRunPropsIter.MoveNext()) {
                    SetPerformanceParam(simulationRunPropsIter.Current.Name,
                        simulationRunPropsIter.Current.Value);
                }

                simulationRunPropsIter = outputCompositionNode.Select("@*");
                while (simulationRunPropsIter.MoveNext()) {
                    SetOutputComposition(simulationRunPropsIter.Current.Name,
                        simulationRunPropsIter.Current.Value);
                }
            }
        }

        /// <summary>
        /// True only when Result is "OK" and no checked bound is broken; a null screening set skips
        /// the bound checks, and the loop stops at the first broken bound.
        /// </summary>
        public bool IsValid(ScreeningParameters screeningParameters)
        {
 	        bool isValid = (Result == "OK");

            if (isValid && (screeningParameters != null))
            {
                foreach (ScreeningParameter sp in screeningParameters.Values)
                {
                    double paramValue;
                    // A name found among performance parameters is taken from there, even if an
                    // output component has the same name. Names in neither list, or that this
                    // run holds no value for, are not screened at all.
                    int performanceIndex = this._simulationResult.PerformanceParams.IndexOf(sp.ParameterName);
                    int outputIndex = this._simulationResult.OutputComponents.IndexOf(sp.ParameterName);
                    if (performanceIndex >= 0 && performanceIndex < this._performanceParams.Length)
                        paramValue = this._performanceParams[performanceIndex];
                    else if (performanceIndex < 0 && outputIndex >= 0 && outputIndex < this._outputComposition.Length)
                        paramValue = this._outputComposition[outputIndex];
                    else
                        continue;

                    // Bounds are inclusive: with MinValue 10 a value of 10 passes and 9.9 fails;
                    // with MaxValue 5 a value of 5.1 fails. An unchecked bound is never tested.
                    if (((sp.MinChecked) && (sp.MinValue > paramValue))
                        || ((sp.MaxChecked) && (sp.MaxValue < paramValue)))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            return isValid;
        }

        #endregion
    }

    /// <summary>
    /// A plain list of runs with no added behaviour.
    /// </summary>
    public class SimulationRunList: List<SimulationRun>
    {
        public SimulationRunList() { }
    }

    /// <summary>
    /// Holds the attributes of one simulationResult element, its runs, and the four name lists that
    /// give the positions used by every run's arrays.
    /// </summary>
    public class SimulationResult
    {
        #region Member Data
        
        private SimulationRunList _runs;
        private List<String> _operatingParams;
        private List<String> _feedComposition;
        private List<String> _performanceParams;
        private List<String> _outputComposition;
        /// <summary>
        /// Parallel with _attributeValues: the value of the name at position i is at position i of
        /// that list.
        /// </summary>
        private List<String> _attributes;
        private List<String> _attributeValues;
        #endregion Member Data

        #region Constructor
        public SimulationResult()
        {
            this._runs = new SimulationRunList();
            this._operatingParams = new List<string>();
            this._feedComposition = new List<string>();
            this._performanceParams = new List<string>();
            this._outputComposition = new List<string>();
            this._attributes = new List<string>();
            this._attributeValues = new List<string>();
        }
        #endregion Constructor

        #region Properties
        public SimulationRunList Runs
        {
            get
            {
                return this._runs;
            }
        }
        
        public List<String> Attributes
        {
            get
            {
                return this._attributes;
            }
        }

        public List<String> AttributeValues
        {
            get
            {
                return this._attributeValues;
            }
        }

        public List<String> OperatingParams
        {
            get
            {
                return this._operatingParams;
            }
        }

        public List<String> FeedComponents
        {
            get
            {
                return this._feedComposition;
            }
        }

        public List<String> PerformanceParams
        {
            get
            {
                return this._performanceParams;
            }
        }

        public List<String> OutputComponents
        {
            get
            {
                return this._outputComposition;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null for an unknown name; otherwise the value at the same position in the
        /// parallel list.
        /// </summary>
        public String GetAttributeValue(String attribute)
        {
            if (!this._attributes.Contains(attribute))
                return null;

            return this._attributeValues[this._attributes.IndexOf(attribute)];
        }

        /// <summary>
        /// Appends a name not yet listed, so indexes are given in order of first appearance and
        /// stay fixed until Clear; both Contains and IndexOf scan the whole list.
        /// </summary>
        public int GetOperatingParamIndex(String param)
        {
            if (!this._operatingParams.Contains(param))
                this._operatingParams.Add(param);

            return this._operatingParams.IndexOf(param);
        }

        public int GetFeedCompositionIndex(String component)
        {
            if (!this._feedComposition.Contains(component))
                this._feedComposition.Add(component);

            return this._feedComposition.IndexOf(component);
        }

        public int GetPerformanceParamIndex(String param)
        {
            if (!this._performanceParams.Contains(param))
                this._performanceParams.Add(param);

            return this._performanceParams.IndexOf(param);
        }

        public int GetOutputCompositionIndex(String component)
        {
            if (!this._outputComposition.Contains(component))
                this._outputComposition.Add(component);

            return this._outputComposition.IndexOf(component);
        }

        /// <summary>
        /// Anything other than a simulationResult element is ignored and the previously read data
        /// stays.
        /// </summary>
        public void ReadFromXml(XPathNavigator node)
        {
            if ((node == null) || (node.Name != "simulationResult")) {
                return;
            }

            // Clearing first means names and runs from an earlier read do not shift the indexes
            // given to the new runs.
            Clear();

            XPathNodeIterator simResultPropsIter, simRunsIter;

            simResultPropsIter = node.Select("@*");
            while (simResultPropsIter.MoveNext()) {
                this._attributes.Add(simResultPropsIter.Current.Name);
                this._attributeValues.Add(simResultPropsIter.Current.Value);
            }

            // Only direct spyroRun children are read, in document order, and that order decides
            // the index each name gets.
            simRunsIter = node.Select("spyroRun");
            while (simRunsIter.MoveNext()) {
                SimulationRun run = new SimulationRun(this);
                run.ReadFromXml(simRunsIter.Current);
                this._runs.Add(run);
            }
        }

        /// <summary>
        /// Empties the existing lists in place, so lists obtained earlier through the properties
        /// also become empty.
        /// </summary>
        private void Clear()
        {
            this._runs.Clear();
            this._operatingParams.Clear();
            this._feedComposition.Clear();
            this._performanceParams.Clear();
            this._outputComposition.Clear();
            this._attributes.Clear();
            this._attributeValues.Clear();
        }
        #endregion

    }

    /// <summary>
    /// A plain list of results with no added behaviour.
    /// </summary>
    public class SimulationResultList: List<SimulationResult>
    {
        public SimulationResultList() { }
    }
}
