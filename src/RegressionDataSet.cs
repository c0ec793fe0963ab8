using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Runtime;
using System.Text;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
	#region RegressionDataSet Class
	/// <summary>
	/// <para>
	/// This class holds collections of SimulationResults and associated information needed to 
	/// generate regression curve fits.
	/// </para>
	/// <para>
	/// A RegressionDataSet is built up by selecting a set of SimulationResults for a particulart FurnaceType. 
	/// These will then serve as the base for the curve fits. These simulation runs do not have to be homogeneous,
	/// and can reference different SimulationCases.
	/// </para>
	/// <para>
	/// It also specifies a set of independent (Control) parameters and dependent (Performance) parameters.
	/// The former parameters are typically variables such as coil outlet temperature, CIL, and process gas 
	/// inlet pressure. The latter are target performance parameters such as severity, yield, coking, etc.
	/// </para>
	/// <para>
	/// The RegressionDataSet keeps track of these entities and manages their interrelationships.
	/// </para>
	/// </summary>
	public class RegressionDataSet
	{
		/// <summary>
		/// Creates a new RegressionDataSet.
		/// </summary>
		public RegressionDataSet()
		{
		}
		/// <summary>
		/// Default regression sets used to support COTemp and severity control functions.
		/// Future extensions will include new control and performance functions.
		/// </summary>
		public static BindingList<FunctionParam> Functions
		{
			get
			{
				// The list is created lazily and shared by all instances. Function indexes stored
				// by regression sets depend on the order of its entries, so entries must only be
				// appended.
				if (_functions == null)
				{
					_functions = new BindingList<FunctionParam>();

					_functions.Add(new FunctionParam("COTemp", "Coil outlet temperature", "[Output_COTemp]",
						Units.Temperature));

					_functions.Add(new FunctionParam("PE", "Severity", "[Output_PE]", Units.Unity));
				}
				return _functions;
			}
		}

		/// <summary>
		/// Returns function parameter (variable) based on function equation.
		/// </summary>
		/// <param name="function">The equation, for example '[COTemp]'.</param>
		/// <returns>The matching function parameter, or a newly added one.</returns>
		public static FunctionParam AddFunction(string function)
		{
			foreach (FunctionParam param in Functions)
			{
				// Matching is by exact, case-sensitive equation text.
				if (param.Equation == function)
				{
					return param;
				}
			}

			FunctionParam newParam = new FunctionParam("", "", function, Units.Unity);

			// An added function starts with Unity units, which the user may change, and an empty
			// name, which ImportWeightsFromXml may fill in.
			newParam.UnitsCanBeChanged = true;

			Functions.Add(newParam);

			return newParam;
		}



		#region Properties
		/// <summary>
		/// This Boolean property indicates whether this object should be removed from its data set.
		/// </summary>
		public bool MarkedForDelete
		{
			get { return _markedForDelete; }
			set { _markedForDelete = value; }
		}

		/// <summary>
		/// This property indicates whether this object has unsaved changes.
		/// </summary>
		public bool IsDirty
		{
			// The set counts as dirty when it has its own changes, any feed type weighting is
			// dirty, or the selected control function is dirty. Setting the flag pushes it to all
			// three.
			get { return _isDirty || AreWeightsDirty() || ControlFunction.IsDirty; }
			set 
			{ 
				_isDirty = value;

				foreach (FeedTypeInputWeight wt in FeedstockTypeWeights)
				{
					wt.IsDirty = value;
				}

				ControlFunction.IsDirty = value;
			}
		}

		/// <summary>
		/// Indicates whether any of the weights are dirty.
		/// </summary>
		/// <returns></returns>
		private bool AreWeightsDirty()
		{
			foreach (FeedTypeInputWeight wt in FeedstockTypeWeights)
			{
				if (wt.IsDirty)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Current status of the RegressionDataSet. Indicates whether it has enough data, and whether the 
		/// data is out of date.
		/// </summary>
		public RegressionSetStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// The primary key (sequence number) given to this RegressionDataSet when stored in the EDR database, 
		/// null if not yet saved.
		/// </summary>
		public int? DBSeq
		{
			get
			{
				return _dbSeq;
			}
			set
			{
				_dbSeq = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Name for this RegressionDataSet.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; _isDirty = true; }
		}

		/// <summary>
		/// Checks that the name is not empty and not used by another regression set of the furnace type.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="furnaceType"></param>
		/// <returns></returns>
		public  bool IsValidName(string name, FurnaceType furnaceType)
		{
			if (string.IsNullOrEmpty(name)) { return false; }

			if (furnaceType != null)
			{
				foreach (RegressionDataSet set in furnaceType.RegressionSets)
				{
					// The name comparison ignores case, uses the invariant culture, and skips sets
					// marked for deletion.
					if (!set.Equals(this) && !set.MarkedForDelete && string.Compare(set.Name, name, true, CultureInfo.InvariantCulture) == 0)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Description for this RegressionDataSet.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set { _description = value; _isDirty = true; }
		}

		/// <summary>
		/// The metric that is the focus of the curve fits defined by this RegressionDataSet.
		/// </summary>
		public FunctionParam ControlFunction
		{
			// Throws when _controlFunctionIndex is -1, which happens after assigning a
			// FunctionParam that is not in Functions. The index starts at 0, which is COTemp.
			get { return Functions[_controlFunctionIndex]; }
			set 
			{ 
				// Clearing the limits to NaN makes ControlMin, ControlMax and DefaultControlValue
				// re-derive from the new function on the next read.
				_controlFunctionIndex = Functions.IndexOf(value);

				_controlMin = double.NaN;
				_controlMax = double.NaN;
				_defaultControlValue = double.NaN;

				_isDirty = true;
			}
		}

		/// <summary>
		/// Control min, but derived from SpyroParams if possible, and then only if ControlMin value has not been explicity set.
		/// </summary>
		public double ControlMin
		{
			get
			{
				// NaN marks the limit as not set. The first read derives the limit and caches it,
				// so later changes to the SpyroParam warnings are not picked up.
				if (double.IsNaN(_controlMin))
				{
					SpyroIOParam spyroParam = this.ControlFunction.SpyroParam;

					if (spyroParam != null)
					{
						_controlMin = spyroParam.LowWarning;
					}
					else if (this.ControlFunction.UnitSet != null)
					{
						// This goes through the setter rather than the field. It therefore clamps
						// max and default against the derived value and marks the set dirty.
						this.ControlMin = this.ControlFunction.UnitSet.Display.Internal(0.0);
					}
					else
					{
						_controlMin = 0.0;
					}
				}

				return _controlMin;
			}
			set
			{
				_controlMin = value;

				// The setter keeps min <= default <= max by pulling the other values to this one.
				// Comparisons with NaN are false, so unset values stay unset.
				if (_controlMax < _controlMin)
				{
					_controlMax = _controlMin;
				}
				if (_defaultControlValue < _controlMin)
				{
					_defaultControlValue = _controlMin;
				}

				_isDirty = true;
			}
		}

		/// <summary>
		/// Control max, but derived from SpyroParams if possible, and then only if ControlMax value has not been explicity set.
		/// </summary>
		public double ControlMax
		{
			get
			{
				if (double.IsNaN(_controlMax))
				{
					SpyroIOParam spyroParam = this.ControlFunction.SpyroParam;

					if (spyroParam != null)
					{
						_controlMax = spyroParam.HighWarning;
					}
					else if (this.ControlFunction.UnitSet != null)
					{
						this.ControlMax = this.ControlFunction.UnitSet.Display.Internal(0.0);
					}
					else
					{
						_controlMax = 0.0;
					}
				}

				return _controlMax;
			}
			set
			{
				_controlMax = value;

				if (_controlMin > _controlMax)
				{
					_controlMin = _controlMax;
				}
				if (_defaultControlValue > _controlMax)
				{
					_defaultControlValue = _controlMax;
				}

				_isDirty = true;
			}
		}

		/// <summary>
		/// Default control value. This value is always derived from min and max control values, 
		/// unless explicity set.
		/// </summary>
		public double DefaultControlValue
		{
			get
			{
				if (double.IsNaN(_defaultControlValue))
				{
					// For example, min 800 and max 860 give a default of 830. Reading the default
					// forces min and max to be derived as well.
					_defaultControlValue = (this.ControlMin + this.ControlMax) / 2.0;
				}

				return _defaultControlValue;
			}
			set
			{
				_defaultControlValue = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Default steam HC ratio configured for this particular regression.
		/// </summary>
		public double DefaultSteamHCRatio
		{
			get
			{
				// The value is clamped into the furnace type's steam/HC range each time it is
				// read, and clamping marks the set dirty. Throws if no furnace type is set.
				if (_defaultSteamHCRatio < _furnaceType.MinSteamHC)
				{
					_defaultSteamHCRatio = _furnaceType.MinSteamHC;
					_isDirty = true;
				}

				if (_defaultSteamHCRatio > _furnaceType.MaxSteamHC)
				{
					_defaultSteamHCRatio = _furnaceType.MaxSteamHC;
					_isDirty = true;
				}

				return _defaultSteamHCRatio;
			}
			set
			{
				_defaultSteamHCRatio = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// The simulation case that serves as the starting point for the regression curve fits.
		/// </summary>
		/// <remarks>
		/// From here, we can find all simulation results for the particular furnace type, then
		/// add them to the regression, assigning weightings as needed.
		/// </remarks>
		public SimulationCase SimulationCase
		{
			get
			{
				return _simulationCase;
			}
			set
			{
				// The setter refreshes against the new case, and that refresh can also switch
				// FurnaceType to the case's furnace type.
				if (_simulationCase != value)
				{
					this.Refresh(value);
					_status = RegressionSetStatus.OutOfDate;
					_isDirty = true;
				}
			}
		}

		/// <summary>
		/// The type of furnace to which this DataSet applies.
		/// </summary>
		public FurnaceType FurnaceType
		{
			get { return _furnaceType; }
			set
			{
				if (_furnaceType != value)
				{
					// Moves this set between furnace types' RegressionSets lists, so it belongs to
					// at most one. Weightings are cleared because they describe the old furnace
					// type's results.
					if (_furnaceType != null)
					{
						_furnaceType.RegressionSets.Remove(this);
					}
					FeedstockTypeWeights.Clear();
					_furnaceType = value;
					// Nulling the case first ensures the SimulationCase assignment below always
					// sees a change and runs Refresh. That refresh then finds FurnaceType already
					// equal to value, so it does not recurse back here.
					_simulationCase = null;

					if (_furnaceType != null)
					{
						SimulationCase = _furnaceType.DefaultSimulationCase;

						if (!_furnaceType.RegressionSets.Contains(this))
						{
							_furnaceType.RegressionSets.Add(this);
						}
					}

					_isDirty = true;
				}
			}
		}

		/// <summary>
		/// This enumerated field sets out whether to optimize for fitting feeds or spyro case.
		/// </summary>
		public RegressionOptimisation RegressionOptimization
		{
			get
			{
				return _regressionOptimization;
			}
			set
			{
				if (value != _regressionOptimization)
				{
					_regressionOptimization = value;
					_isDirty = true;
				}
			}
		}

		/// <summary>
		/// A field specifying the sequence that regression is to be run for inputs.
		/// </summary>
		public bool StandardSequence
		{
			get
			{
				return _standardSequence;
			}
			set
			{
				_standardSequence = value;
			}
		}


		/// <summary>
		/// Xml description of any user defined intermediate functions for calculating coil outlet tempertures from
		/// tubewall temperatures.
		/// </summary>
		public XPathNavigator CorrelationsXml
		{
			get { return _correlationsXml; }
			set { _correlationsXml = value; }
		}

		/// <summary>
		/// Weightings per feedstock type, each holding the weightings of its feedstocks.
		/// </summary>
		public BindingList<FeedTypeInputWeight> FeedstockTypeWeights
		{
			get
			{
				if (_feedstockTypeWeights == null)
				{
					_feedstockTypeWeights = new BindingList<FeedTypeInputWeight>();
				}
				return _feedstockTypeWeights;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Returns the feedstock type weight matching the name.
		/// </summary>
		/// <param name="feedstockTypeName">Name of the feedstock type. Must match the name of an object in the FeedstockTypeWeights collection.</param>
		/// <returns></returns>
		public FeedTypeInputWeight GetFeedstockTypeWeight(string feedstockTypeName)
		{
			foreach (FeedTypeInputWeight wt in FeedstockTypeWeights)
			{
				if (wt.Name == feedstockTypeName)
				{
					return wt;
				}
			}

			return null;
		}

		/// <summary>
		/// Goes back to the data source and updates any data that may have changed.
		/// </summary>
		public void Refresh()
		{
			Refresh(_simulationCase);
		}

		/// <summary>
		/// Updates the set of simulation results based on selections.
		/// </summary>
		/// <param name="simulationCase"></param>
		internal void Refresh(SimulationCase simulationCase)
		{
			if (simulationCase != null)
			{
				// Assigning FurnaceType can itself call Refresh through the SimulationCase setter.
				// The field is then set again below, so this refresh wins.
				this.FurnaceType = simulationCase.FurnaceType;
			}
			else if (this.FurnaceType != null)
			{
				simulationCase = this.FurnaceType.DefaultSimulationCase;
			}
			
			_simulationCase = simulationCase;
			RefreshFeedTypeWeights();
		}

		/// <summary>
		/// Sets a particular weight for a specific feedstock / feedstock type combination.
		/// </summary>
		/// <param name="feedTypeName">Name of the feedstock type, e.g. "NaphthaType", "Crude", "LPG", etc. 
		/// This is used to group weightings by feedstock category.</param>
		/// <param name="feedstockName">Feedstock name.</param>
		/// <param name="feedTypeWeight">The weighting to apply to the feedstock type.</param>
		/// <param name="feedstockWeight">The weighting to apply to the feedstock.</param>
		public void SetWeights(string feedTypeName, string feedstockName, double feedTypeWeight, double feedstockWeight)
		{
			FeedTypeInputWeight feedWt;
			FeedstockInputWeight inputWt;

			EnsureWeightExists(feedTypeName, feedstockName, out feedWt, out inputWt);

			feedWt.Weight = feedTypeWeight;
			inputWt.Weight = feedstockWeight;
		}

		/// <summary>
		/// Ensures there's a weighting object for the specified feed and feedstock, and returns them.
		/// </summary>
		/// <param name="feedTypeName">Feed type.</param>
		/// <param name="feedstockName">Particular feedstock.</param>
		/// <returns></returns>
		public void EnsureWeightExists(string feedTypeName, string feedstockName, out FeedTypeInputWeight feedTypeWeight, out FeedstockInputWeight feedstockInputWeight)
		{
			if (string.IsNullOrEmpty(feedTypeName)) { feedTypeName = "Unknown"; }
			feedTypeWeight = GetFeedstockTypeWeight(feedTypeName);
			if (feedTypeWeight == null)
			{
				feedTypeWeight = new FeedTypeInputWeight(feedTypeName, this);
				FeedstockTypeWeights.Add(feedTypeWeight);
			}

			// If the names are new, the weighting objects are created and added. The call never
			// returns null outputs.
			feedstockInputWeight = feedTypeWeight.GetFeedstockWeight(feedstockName);
			if (feedstockInputWeight == null)
			{
				feedstockInputWeight = new FeedstockInputWeight(feedstockName, feedTypeWeight);
				feedTypeWeight.FeedstockWeights.Add(feedstockInputWeight);
			}
		}

		/// <summary>
		/// Refreshes the FeedTypeWeights collection based on the current Simulation Case.
		/// </summary>
		private void RefreshFeedTypeWeights()
		{
			if (_simulationCase != null && _simulationCase.SimulationResults != null)
			{
				// First pass: makes sure every result with at least one run has a feed type
				// weighting and a feedstock weighting. Existing weightings are left untouched, so
				// user-set weights survive a refresh.
				foreach (SimulationResult result in _simulationCase.SimulationResults)
				{
					if (result.Runs.Count > 0)
					{	// It only matters if the result has one or more runs
						string feedstockTypeName = result.GetAttributeValue("feedstockType");
						if (string.IsNullOrEmpty(feedstockTypeName))
						{
							feedstockTypeName = "Unknown";
						}
						string feedstockName = result.GetAttributeValue("feedstockName");
						FeedTypeInputWeight feedTypeWeight = GetFeedstockTypeWeight(feedstockTypeName);
						if (feedTypeWeight == null)
						{	// Don't have one for this feed type yet, so create one
							feedTypeWeight = new FeedTypeInputWeight(feedstockTypeName, this);
							FeedstockTypeWeights.Add(feedTypeWeight);
						}
						FeedstockInputWeight feedstockWeight = feedTypeWeight.GetFeedstockWeight(feedstockName);

						if (feedstockWeight == null)
						{	// Don't have one for this feedstock yet, so create one
							feedTypeWeight.FeedstockWeights.Add(new FeedstockInputWeight(feedstockName, feedTypeWeight));
						}
					}
				}

				// Iterate backward, so we can remove items while doing this.
				for (int i = FeedstockTypeWeights.Count - 1; i >= 0; i--)
				{
					FeedTypeInputWeight feedTypeWeight = FeedstockTypeWeights[i];
					bool haveFeedstockInPurge = false;

					// Go through the weights for this feed type
					for (int j = feedTypeWeight.FeedstockWeights.Count - 1; j >= 0; j--)
					{
						bool foundItem = false;
						FeedstockInputWeight feedstockWeight = feedTypeWeight.FeedstockWeights[j];
						// Check to see if there's a corresponding result.

						foreach (SimulationResult result in _simulationCase.SimulationResults)
						{
							if (result.Runs.Count > 0)
							{
								string feedstockName = result.GetAttributeValue("feedstockName");
								string feedstockTypeName = result.GetAttributeValue("feedstockType");
								if (string.IsNullOrEmpty(feedstockTypeName))
								{
									feedstockTypeName = "Unknown";
								}

								// foundItem is reassigned on every run-bearing result, so only the
								// result that triggers the break leaves it true. A later
								// non-matching result would otherwise reset it to false.
								foundItem = (feedstockTypeName == feedTypeWeight.Name && feedstockName == feedstockWeight.Name);
								// Once any feedstock under this type matches a result, the type is
								// kept, even if other feedstocks under it are removed.
								haveFeedstockInPurge = haveFeedstockInPurge || foundItem;
								if (foundItem)
								{
									break;
								}
							}
						}
						if (!foundItem)
						{
							// If there's no corresponding result, delete this row.
							feedTypeWeight.FeedstockWeights.RemoveAt(j);
							feedTypeWeight.IsDirty = true;							
						}
					}

					if (!haveFeedstockInPurge)
					{
						FeedstockTypeWeights.RemoveAt(i);
						_isDirty = true;
					}
				}

			}
		}

		/// <summary>
		/// Copies the description, simulation case and weighting setup from another regression set.
		/// </summary>
		/// <param name="sourceSet"></param>
		public void CopyFrom(RegressionDataSet sourceSet)
		{
			if (sourceSet == null) { return; }

			if (string.IsNullOrEmpty(_name))
			{
				_name = "Copy of " + sourceSet.Name;
			}

			// Any existing name is kept, and a "Copy of" name is used only when the name is empty.
			string originalName = _name;
			_description = "Copy of " + sourceSet.Description;

			// This assigns the field directly, bypassing the SimulationCase setter, so the furnace
			// type is not changed and the weightings are not refreshed from the source case.
			_simulationCase = sourceSet.SimulationCase;


			// The weighting setup is copied by round-tripping it through XML. The copy shares no
			// weighting objects with the source.
			using (MemoryStream xml = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(xml))
				{
					sourceSet.ExportWeightsToXml(writer);
				}

				xml.Position = 0;
				using (XmlReader reader = XmlReader.Create(xml))
				{
					this.ImportWeightsFromXml(reader);
				}
			}

			//	Importing overwrites name and description, so restore them.
			_name = originalName;
			_description = "Copy of " + sourceSet.Description;
			_isDirty = true;
		}

		/// <summary>
		/// Generates the xml for the regression run, and returns it in a memory stream.
		/// </summary>
		/// <returns></returns>
		public MemoryStream GetRegressionSetXml()
		{
			if (_simulationCase == null || _simulationCase.SimulationResults == null)
			{
				return null;
			}

			MemoryStream resultStream = new MemoryStream();

			// Before any XML is built, this reserves headroom of 50 MB. If that much memory is not
			// likely to be available, MemoryFailPoint throws InsufficientMemoryException.
			using (MemoryFailPoint mfp = new MemoryFailPoint(50))
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = true;
				using (XmlWriter writer = XmlWriter.Create(resultStream, settings))
				{
					WriteRegressionInputsToXml(writer);
				}
			}
			// The writer has been disposed and flushed, so the stream is positioned at its end. A
			// caller must reset Position before reading. Returns null when there is no simulation
			// case or no results.
			return resultStream;
		}

		/// <summary>
		/// Writes the regression to xml, using the specified writer.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteRegressionInputsToXml(XmlWriter writer)
		{
			if (writer == null || _simulationCase == null || _simulationCase.SimulationResults == null)
			{
				return;
			}

			writer.WriteStartDocument();
			writer.WriteStartElement("simulationResults");
			try
			{
				// _furnaceType must be set here. Only the simulation case is checked above.
				writer.WriteAttributeString("furnaceType", _furnaceType.Name);
				writer.WriteAttributeString("simulationCase", _simulationCase.Name);
				writer.WriteAttributeString("regressionSet", _name);
				string optimization;
				switch (_regressionOptimization)
				{
					case RegressionOptimisation.Accuracy:
						optimization = "accuracy";
						break;
					case RegressionOptimisation.Performance:
						optimization = "performance";
						break;
					case RegressionOptimisation.Sequenced:
						optimization = "sequenced";
						break;
					default:
						optimization = "balanced";
						break;
				}
				writer.WriteAttributeString("optimization", optimization);
				writer.WriteStartElement("derivedInputs");
				foreach (SimulationParam param in _simulationCase.SimulationParameters)
				{
					if (param.CanDerive && !string.IsNullOrEmpty(param.UserFunction))
					{
						writer.WriteStartElement("derivedInput");
						writer.WriteAttributeString("name", param.Key);
						writer.WriteAttributeString("equation", param.UserFunction);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();

				//	functions
				writer.WriteStartElement("functions");
				try
				{
					//	Control function
					writer.WriteStartElement("function");
					writer.WriteAttributeString("name", "Control");
					writer.WriteAttributeString("equation", this.ControlFunction.Equation);
					// ControlFunction.UnitSet must be non-null here, and for every performance
					// function below. ControlMin and ControlMax tolerate a null UnitSet, but these
					// lines do not.
					writer.WriteAttributeString("unitId", this.ControlFunction.UnitSet.Id);
					writer.WriteEndElement();

					//	Performance functions
					foreach (FunctionParam function in ECSupport.FunctionParams)
					{
						writer.WriteStartElement("function");
						writer.WriteAttributeString("name", function.Name);
						writer.WriteAttributeString("equation", function.Equation);
						writer.WriteAttributeString("unitId", function.UnitSet.Id);
						writer.WriteEndElement();
					}
				}
				finally
				{
					// The finally blocks close each element even when writing throws, so the
					// writer's nesting stays balanced up to the point of failure.
					writer.WriteEndElement(); // functions
				}

				// Output results
				foreach (SimulationResult result in _simulationCase.SimulationResults)
				{
					if (result.Runs.Count > 0)
					{
						FeedstockInputWeight weight = null;
						string feedstockTypeName = result.GetAttributeValue("feedstockType");
						string feedstockName = result.GetAttributeValue("feedstockName");

						if (string.IsNullOrEmpty(feedstockTypeName))
						{
							feedstockTypeName = "Unknown";
						}
						FeedTypeInputWeight feedTypeWeight = GetFeedstockTypeWeight(feedstockTypeName);

						if (feedTypeWeight != null)
						{
							weight = feedTypeWeight.GetFeedstockWeight(feedstockName);
						}

						double totalWeight;
						if (weight != null)
						{
							totalWeight = weight.TotalWeight;
						}
						else
						{
							totalWeight = 0.0;
						}

						// Results whose combined weight is zero, or that have no weighting, are
						// left out of the regression input entirely.
						if (totalWeight != 0)
						{
							writer.WriteStartElement("simulationResult");
							try
							{
								foreach (string attrib in result.Attributes)
								{
									writer.WriteAttributeString(attrib, result.GetAttributeValue(attrib));
								}
								writer.WriteAttributeString("weight", totalWeight.ToString(CultureInfo.InvariantCulture));
								foreach (SimulationRun run in result.Runs)
								{
									string resultText = run.Result;
									string resultDescription = run.ResultTxt;
									// A run is written only if it did not fail and it passes every
									// screening limit. Failing runs are dropped rather than
									// written with an error flag, so the error text set below is
									// never emitted.
									bool passes = run.Result != "Error";

									if (passes)
									{
										SpyroRun simRun = new SpyroRun("Spyro run", run);
										foreach (ScreeningParameter p in this.ScreeningParameters.Values)
										{
											// Each screening parameter name must exist in the
											// run's ParamValues.
											double paramValue = simRun.ParamValues[p.ParameterName];
											// Only checked bounds exclude a run. A run with value
											// 5 is excluded by a checked MinValue of 6 or a
											// checked MaxValue of 4, but a value equal to a bound
											// passes.
											if ((p.MinChecked && p.MinValue > paramValue) || (p.MaxChecked && p.MaxValue < paramValue))
											{
												resultText = "Error";
												resultDescription = "User excluded result [-6010]";
												passes = false;
												break;
											}
										}
									}
									if (passes)
									{
										writer.WriteStartElement("spyroRun");
										try
										{
											// Spyro Run flags
											writer.WriteAttributeString("result", resultText);
											writer.WriteAttributeString("resultDescription", resultDescription);

											// Inputs
											writer.WriteStartElement("inputs");
											try
											{
												// Operating params
												writer.WriteStartElement("operatingParameters");
												try
												{
													for (int i = 0; i < run.OperatingParams.Length; i++)
													{
														// Attribute names come from the parent result's
														// OperatingParams by index, so both arrays must be
														// the same length and in the same order. The same
														// holds for the composition and performance arrays
														// below.
														writer.WriteAttributeString(run.SimulationResult.OperatingParams[i], run.OperatingParams[i].ToString(CultureInfo.InvariantCulture));
													}
												}
												finally
												{
													writer.WriteEndElement(); // operatingParams
												}

												//	can assume full analysis is present and in the right order for spyro validation
												writer.WriteStartElement("fullAnalysis");
												try
												{
													for (int i = 0; i < run.FeedComposition.Length; i++)
													{
														writer.WriteAttributeString(run.SimulationResult.FeedComponents[i], run.FeedComposition[i].ToString(CultureInfo.InvariantCulture));
													}
												}
												finally
												{
													writer.WriteEndElement(); // feedcomposition
												}

											}
											finally
											{
												writer.WriteEndElement(); // inputs
											}

											// Outputs
											if (run.OutputComposition.Length > 0 && run.PerformanceParams.Length > 0)
											{
												writer.WriteStartElement("outputs");
												try
												{
													//	can assume full analysis is present and in the right order for spyro validation
													writer.WriteStartElement("fullAnalysis");
													try
													{
														for (int i = 0; i < run.OutputComposition.Length; i++)
														{
															writer.WriteAttributeString(run.SimulationResult.OutputComponents[i], run.OutputComposition[i].ToString(CultureInfo.InvariantCulture));
														}
													}
													finally
													{
														writer.WriteEndElement(); // outputComposition
													}

													// Performance params (all other parameters set in spyro input file segment are expected to be specified here)
													writer.WriteStartElement("performanceParameters");
													try
													{
														for (int i = 0; i < run.PerformanceParams.Length; i++)
														{
															writer.WriteAttributeString(run.SimulationResult.PerformanceParams[i], run.PerformanceParams[i].ToString(CultureInfo.InvariantCulture));
														}
													}
													finally
													{
														writer.WriteEndElement(); // performanceParameters
													}
												}
												finally
												{
													writer.WriteEndElement(); // outputs
												}
											}
										}
										finally
										{
											writer.WriteEndElement(); // spyroRun
										}
									}
								}
							}
							finally
							{
								writer.WriteEndElement(); // simulationResult
							}
						}
					}
				}
			}
			finally
			{
				// Closes simulationResults, then the document.
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}


		/// <summary>
		/// Serializes weighting / configuration information to xml, so it can be saved and reloaded later on.
		/// </summary>
		/// <param name="writer"></param>
		public void ExportWeightsToXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}

			writer.WriteStartElement("regressionSetWeights");
			try
			{
				writer.WriteAttributeString("regressionSet", _name);
				writer.WriteAttributeString("description", _description);
				writer.WriteAttributeString("defaultSteamHCRatio", _defaultSteamHCRatio.ToString(CultureInfo.InvariantCulture));
				string optimization;
				switch (_regressionOptimization)
				{
					case RegressionOptimisation.Accuracy:
						optimization = "accuracy";
						break;
					case RegressionOptimisation.Performance:
						optimization = "performance";
						break;
					case RegressionOptimisation.Sequenced:
						optimization = "sequenced";
						break;
					default:
						optimization = "balanced";
						break;
				}
				writer.WriteAttributeString("optimization", optimization);
				if (!_standardSequence) { writer.WriteAttributeString("sequence", "__custom__"); }

				//	Controls
				writer.WriteStartElement("function");
				try
				{
					writer.WriteAttributeString("name", ControlFunction.Name);
					writer.WriteAttributeString("equation", ControlFunction.Equation);
					writer.WriteAttributeString("unitId", ControlFunction.UnitSet.Id);
					writer.WriteAttributeString("minValue", ControlMin.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("maxValue", ControlMax.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("default", DefaultControlValue.ToString(CultureInfo.InvariantCulture));
				}
				finally
				{
					writer.WriteEndElement(); // Control Function
				}

				// The screeningParams element is written only when it has entries, and it comes
				// directly after the function element, where ImportWeightsFromXml looks for it.
				if (ScreeningParameters.Count > 0)
				{
					WriteScreeningParametersToXml(writer);
				}

				foreach (FeedTypeInputWeight feedWeight in FeedstockTypeWeights)
				{
					writer.WriteStartElement("feedstockType");
					try
					{
						writer.WriteAttributeString("name", feedWeight.Name);
						writer.WriteAttributeString("weight", feedWeight.Weight.ToString(CultureInfo.InvariantCulture));
						foreach (FeedstockInputWeight inputWeight in feedWeight.FeedstockWeights)
						{
							writer.WriteStartElement("feedstock");
							try
							{
								writer.WriteAttributeString("name", inputWeight.Name);
								writer.WriteAttributeString("weight", inputWeight.Weight.ToString(CultureInfo.InvariantCulture));
							}
							finally
							{
								writer.WriteEndElement();
							}
						}
					}
					finally
					{
						writer.WriteEndElement(); // Feedstock
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		public void WriteScreeningParametersToXml(XmlWriter writer)
		{
			if (writer == null)
			{
				return;
			}

			writer.WriteStartElement("screeningParams");
			try
			{
				foreach (ScreeningParameter param in this.ScreeningParameters.Values)
				{
					writer.WriteStartElement("screeningParam");
					try
					{
						writer.WriteAttributeString("name", param.ParameterName);
						writer.WriteAttributeString("minValue", param.MinValue.ToString("R", CultureInfo.InvariantCulture));
						writer.WriteAttributeString("minChecked", param.MinChecked.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("maxValue", param.MaxValue.ToString("R", CultureInfo.InvariantCulture));
						writer.WriteAttributeString("maxChecked", param.MaxChecked.ToString(CultureInfo.InvariantCulture));
					}
					finally
					{
						writer.WriteEndElement();
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Loads weighting and screening parameter setups from an xml file.
		/// </summary>
		/// <param name="reader"></param>
		public void ImportWeightsFromXml(XmlReader reader)
		{
			if (reader == null) { return; }

			if (reader.ReadState == ReadState.Initial) 
			{
				reader.Read();
			}

			if (reader.NodeType != XmlNodeType.Element || reader.Name != "regressionSetWeights")
			{
				// ReadToFollowing moves past the current node. Returns without changing anything
				// if no regressionSetWeights element follows.
				if (!reader.ReadToFollowing("regressionSetWeights"))
				{
					return;
				}
			}

			// Attributes on "regressionSetWeights" element
			_name = reader.GetAttribute("regressionSet");
			_description = reader.GetAttribute("description");
			// The setter stores the value unclamped. It is clamped to the furnace type's steam/HC
			// limits only when read through the getter, and the getter needs a furnace type.
			DefaultSteamHCRatio = double.Parse(reader.GetAttribute("defaultSteamHCRatio") ?? "0.4", CultureInfo.InvariantCulture);
			string optimization = (reader.GetAttribute("optimization") ?? "balanced").ToLowerInvariant();
			switch (optimization)
			{
				case "accuracy":
					RegressionOptimization = RegressionOptimisation.Accuracy;
					break;
				case "performance":
					RegressionOptimization = RegressionOptimisation.Performance;
					break;
				case "sequenced":
					RegressionOptimization = RegressionOptimisation.Sequenced;
					break;
				default:
					RegressionOptimization = RegressionOptimisation.Balanced;
					break;
			}

			// Only the literal value "__custom__" (case-insensitive) turns off the standard
			// sequence. A missing or any other value turns it on. ExportWeightsToXml writes it
			// when the sequence is not standard.
			string sequence = (reader.GetAttribute("sequence") ?? "").ToLowerInvariant();
			if (sequence == "__custom__")
			{
				_standardSequence = false;
			}
			else
			{
				_standardSequence = true;
			}

			// Element containing regression controller function parameter attributes
			if (reader.ReadToFollowing("function"))
			{
				// A control function not already listed is added to the shared static Functions
				// list. It is then visible to every regression set in the process.
				FunctionParam param = AddFunction(reader.GetAttribute("equation"));
				if (string.IsNullOrEmpty(param.Name))
				{	// Parameter name can be overridden from the RegressionDataSet level, but only if already never populated 
					param.Name = reader.GetAttribute("name");
				}

				// Get UnitSystem for setting the Min, Max, and default values
				param.UnitSet = Units.GetUnitSetById(reader.GetAttribute("unitId"));
				// Setting ControlFunction resets min, max and default to NaN. For that reason the
				// limits must be assigned after this line, not before.
				this.ControlFunction = param;

				// The order of min, max and default matters. Each setter pulls the others into
				// range, so a max below the stored min drags min down with it.
				this.ControlMin = double.Parse(reader.GetAttribute("minValue") ?? "0", CultureInfo.InvariantCulture);
				this.ControlMax = double.Parse(reader.GetAttribute("maxValue") ?? "0", CultureInfo.InvariantCulture);
				this.DefaultControlValue = double.Parse(reader.GetAttribute("default") ?? "0", CultureInfo.InvariantCulture);
			}

			// Read past end of control function descriptor, and populate screening parameters from element containing those parameters.
			reader.Read();
			// Skips whatever follows the control function element (whitespace, comments) until the
			// reader sits on the next element or an end tag. The reader is assumed to be
			// positioned inside regressionSetWeights here, so this lands on screeningParams, the
			// first feedstockType, or the closing tag.
			while (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
			{
				reader.MoveToContent();
			}

			// Screening parameters are cleared even when the file has no screeningParams element.
			this.ScreeningParameters.Clear();
			if (reader.Name == "screeningParams")
			{
				// A subtree reader keeps the screening reader from moving past screeningParams.
				// Closing it leaves the main reader on that element's end tag.
				XmlReader subReader = reader.ReadSubtree();
				try
				{
					ReadScreeningParametersFromXml(subReader);
				}
				finally
				{
					subReader.Close();
				}
			}

			// Read to the first "feedstockType" element
			if (reader.Name != "feedstockType")
			{
				reader.ReadToFollowing("feedstockType");
			}

			//	Each feedstock type holds its weight and the weights of its feedstocks.
			while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstockType")
			{
				string feedTypeName = reader.GetAttribute("name");

				if (string.IsNullOrEmpty(feedTypeName))
				{
					feedTypeName = "Unknown";
				}

				// A missing weight attribute defaults to 1 for both feed types and feedstocks.
				double feedWeight = double.Parse(reader.GetAttribute("weight") ?? "1", CultureInfo.InvariantCulture);

				FeedTypeInputWeight feedTypeWeight = GetFeedstockTypeWeight(feedTypeName);
				if (feedTypeWeight == null)
				{
					feedTypeWeight = new FeedTypeInputWeight(feedTypeName, this);
					FeedstockTypeWeights.Add(feedTypeWeight);
				}
				feedTypeWeight.Weight = feedWeight;

				// Moves from the feedstockType start tag to its first child. On an empty
				// feedstockType element this lands on the following sibling or end tag instead.
				reader.Read();
				reader.MoveToContent();

				while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstock")
				{
					string feedName = reader.GetAttribute("name");

					double feedInputWeight = double.Parse(reader.GetAttribute("weight") ?? "1", CultureInfo.InvariantCulture);

					FeedstockInputWeight feedInput = feedTypeWeight.GetFeedstockWeight(feedName);

					if (feedInput == null)
					{
						feedInput = new FeedstockInputWeight(feedName, feedTypeWeight);
						feedTypeWeight.FeedstockWeights.Add(feedInput);
					}
					feedInput.Weight = feedInputWeight;

					reader.Read();
					reader.MoveToContent();
				}

				// When the feedstock loop stopped on the end tag of the feedstockType, this moves
				// on to the next feedstockType sibling. If there is none, the reader leaves the
				// element and the outer loop ends.
				if (reader.NodeType != XmlNodeType.Element || reader.Name != "feedstockType")
				{
					reader.ReadToNextSibling("feedstockType");
				}
			}

		}
		
		/// <summary>
		/// Read screening parameters from the xml into the ScreeningParameters collection.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadScreeningParametersFromXml(XmlReader reader)
		{
			if (reader == null) { return; }

			this.ScreeningParameters.Clear();

			if (!(reader.NodeType == XmlNodeType.Element && reader.Name == "screeningParam") &&
				!reader.ReadToFollowing("screeningParam"))
			{
				return;
			}
			while (reader.NodeType == XmlNodeType.Element && reader.Name == "screeningParam")
			{
				string name = reader.GetAttribute("name");
				ScreeningParameter param = AddScreeningParameter(name);
				// Unlike the weight attributes, the screening attributes have no defaults. A
				// missing or malformed value throws.
				param.MinChecked = bool.Parse(reader.GetAttribute("minChecked"));
				param.MinValue = double.Parse(reader.GetAttribute("minValue"), CultureInfo.InvariantCulture);
				param.MaxChecked = bool.Parse(reader.GetAttribute("maxChecked"));
				param.MaxValue = double.Parse(reader.GetAttribute("maxValue"), CultureInfo.InvariantCulture);
				// Assumes each screeningParam element is empty. Reading once and moving to content
				// reaches the next sibling.
				reader.Read();
				reader.MoveToContent();
			}
		}

		#endregion
		#region ScreeningParameters
		/// <summary>
		/// Screening parameters of this regression set, keyed by parameter name.
		/// </summary>
		public ScreeningParameters ScreeningParameters
		{
			get
			{
				if (_screeningParameters == null)
				{
					_screeningParameters = new ScreeningParameters();
				}
				return _screeningParameters;
			}
		}

		public ScreeningParameter GetScreeningParameter(string parameterName)
		{
			if (this.ScreeningParameters.ContainsKey(parameterName))
			{
				return this.ScreeningParameters[parameterName];
			}
			return null;
		}

		public ScreeningParameter AddScreeningParameter(string parameterName)
		{
			// Check to see if it exists already
			ScreeningParameter param = GetScreeningParameter(parameterName);
			if (param == null)
			{
				// Create a new one
				param = new ScreeningParameter(parameterName);
				ScreeningParameters.Add(parameterName, param);
			}
			return param;
		}
		#endregion
		#region Variables
		private int _controlFunctionIndex;
		private static BindingList<FunctionParam> _functions;
		private bool _isDirty = true;
		private bool _markedForDelete;
		private int? _dbSeq;
		private RegressionSetStatus _status;
		private string _name = "";
		private string _description = string.Empty;
		private SimulationCase _simulationCase;
		private FurnaceType _furnaceType;
		private double _controlMin = double.NaN;
		private double _controlMax = double.NaN;
		private double _defaultControlValue = double.NaN;
		private double _defaultSteamHCRatio = 0.4;
		private XPathNavigator _correlationsXml;
		private BindingList<FeedTypeInputWeight> _feedstockTypeWeights;
		private RegressionOptimisation _regressionOptimization = RegressionOptimisation.Balanced;
		private bool _standardSequence = true;
		private ScreeningParameters _screeningParameters;
		#endregion
		#region Nested types
		/// <summary>
		/// Enumerated type for determining whether the regression set is to be optimized for accuracy or performance.
		/// </summary>
		public enum RegressionOptimisation
		{				
			Accuracy = 0,
			Balanced = 1,
			Performance = 2,
			Sequenced = 3,
		}
		#endregion
	}
	#endregion

	#region ScreeningParameter Class
	/// <summary>
	/// This class is used by RegressionDataSets to place screening limits on runs being fed to the
	/// regression run. Runs whose parameter value falls outside a checked minimum or maximum bound
	/// are excluded from the regression.
	/// </summary>
	public class ScreeningParameter
	{
		public ScreeningParameter(string parameterName)
		{
			_parameterName = parameterName;
		}

		#region Variables

		private string _parameterName;
		/// <summary>
		/// The bounds start inverted, with min at the largest double and max at the smallest, until
		/// values are assigned.
		/// </summary>
		private double _minValue = double.MaxValue;
		private double _maxValue = double.MinValue;
		private bool _minChecked;
		private bool _maxChecked;
		private double _simMinValue = double.MaxValue;
		private double _simMaxValue = double.MinValue;

		#endregion

		#region Properties
		/// <summary>
		/// Gets the name of the input or output parameter.
		/// </summary>
		public string ParameterName
		{
			get { return _parameterName; }
		}

		public double MinValue
		{
			get
			{
				return _minValue;
			}
			set
			{
				_minValue = value;
			}
		}

		public bool MinChecked
		{
			get { return _minChecked; }
			set 
			{
				_minChecked = value;
				if (!_minChecked)
				{
					// Unchecking a bound resets it to the simulated extreme, so an unchecked limit
					// falls back to the observed data range.
					_minValue = _simMinValue;
				}
			}
		}

		public double MaxValue
		{
			get
			{
				return _maxValue;
			}
			set
			{
				_maxValue = value;
			}
		}

		public bool MaxChecked
		{
			get { return _maxChecked; }
			set 
			{
				_maxChecked = value;
				if (!_maxChecked)
				{
					_maxValue = _simMaxValue;
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum value.
		/// </summary>
		public double SimMinValue
		{
			get
			{
				return _simMinValue;
			}
			set
			{
				_simMinValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum value.
		/// </summary>
		public double SimMaxValue
		{
			get
			{
				return _simMaxValue;
			}
			set
			{
				_simMaxValue = value;
			}
		}

		#endregion

		#region Methods

		public override string ToString()
		{
			return _parameterName;
		}
		#endregion
	}

	#endregion
}
