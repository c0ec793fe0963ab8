/*
 * Holds one simulation case: its regression and adjustment parameters, its solver settings, its
 * feedstock and blend settings, and its list of simulation results. The default constructor builds
 * both parameter collections from the specification's input elements. ReadFromXml later only
 * updates parameters that already exist there, matched by key. Most property setters mark the case
 * dirty, and many also clear the valid-simulation flag, but only when the value actually changes.
 * WriteToXml and ReadFromXml exchange the settings as one simulationCase element whose child
 * sections appear in a fixed order. Results are loaded from an XPath source and written out as a
 * separate simulationResults document.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using System.Globalization;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common.Properties;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Represents a specific variation of a furnace's design or operating conditions
	/// </summary>
	public class SimulationCase
	{
		#region Constructor

		/// <summary>
		/// Sorts each specification input into one of two groups. An input with isRegressionParam
		/// true becomes a regression parameter. Otherwise, one with isAdjustmentParam true becomes
		/// an adjustment parameter. All other inputs are ignored.
		/// </summary>
		public SimulationCase()
		{
			_simulationParameters = new SimulationParameters();
			_adjustmentParameters = new AdjustmentParameters();
			_name = "Case";

			// The specification reader is disposed when the loop ends, even if parsing throws.
			using (XmlReader reader = ECSupport.CreateSpyroSpecificationXmlReader())
			{
				// ReadToFollowing finds the first input and ReadToNextSibling visits only its
				// siblings, so input elements at another depth are not read; with no input at all
				// both collections stay empty.
				if (reader.ReadToFollowing("input"))
					do
					{
						// A missing attribute counts as false; bool.Parse accepts "true"/"false"
						// in any case and throws FormatException on any other text.
						if (bool.Parse(reader.GetAttribute("isRegressionParam") ?? "false"))
						{
							SimulationParam param;
							// Any index type other than Range takes the single-index constructor.
							if ((IndexType)Support.ParseEnum(typeof(IndexType), reader.GetAttribute("indexType"), IndexType.Single) != IndexType.Range)
							{
								param = new SimulationParam(this,
									reader.GetAttribute("key"),
									Convert.ToInt32(reader.GetAttribute("inputIndex"), CultureInfo.InvariantCulture),
									reader.GetAttribute("description"),
									reader.GetAttribute("unitId"),
									bool.Parse(reader.GetAttribute("canDerive") ?? "False"));
							}
							else
							{
								// A range is written as "from-to", e.g. "3-7" gives index 3 and
								// indexTo 7; text without a '-' leaves one element and
								// indexStrings[1] throws IndexOutOfRangeException.
								string[] indexStrings = reader.GetAttribute("inputIndex").Split(new char[] { '-' });
								int index = Convert.ToInt32(indexStrings[0], CultureInfo.InvariantCulture);
								int indexTo = Convert.ToInt32(indexStrings[1], CultureInfo.InvariantCulture);
								param = new SimulationParam(this,
									reader.GetAttribute("key"),
									index, indexTo,
									reader.GetAttribute("description"),
									reader.GetAttribute("unitId"),
									bool.Parse(reader.GetAttribute("canDerive") ?? "False"));
							}

							// The warning limits become the initial regression range; when either
							// attribute is missing or empty, that bound keeps whatever the
							// SimulationParam constructor set.
							string warningString = reader.GetAttribute("lowWarning");
							if (!string.IsNullOrEmpty(warningString))
								param.MinValue = double.Parse(warningString, CultureInfo.InvariantCulture);
							warningString = reader.GetAttribute("highWarning");
							if (!string.IsNullOrEmpty(warningString))
								param.MaxValue = double.Parse(warningString, CultureInfo.InvariantCulture);
							// Every regression parameter starts with 4 steps; a saved numSteps
							// read by ReadFromXml replaces this.
							param.NumberSteps = 4;
							// canVary defaults to true when absent, unlike canDerive, which
							// defaults to false.
							param.CanVary = bool.Parse(reader.GetAttribute("canVary") ?? "True");
							_simulationParameters.Add(param);
						}
						else if (bool.Parse(reader.GetAttribute("isAdjustmentParam") ?? "false"))
						{
							// Adjustment parameters always get canDerive false and CanVary false,
							// and the spec's default value is kept in MinValue.
							SimulationParam param = new SimulationParam(this,
								reader.GetAttribute("key"),
								Convert.ToInt32(reader.GetAttribute("inputIndex"), CultureInfo.InvariantCulture),
								reader.GetAttribute("description"),
								reader.GetAttribute("unitId"),
								false);
							param.CanVary = false;
							string defaultValue = reader.GetAttribute("default");
							if (!string.IsNullOrEmpty(defaultValue))
								param.MinValue = double.Parse(defaultValue, CultureInfo.InvariantCulture);

							_adjustmentParameters.Add(param);
						}
					} while (reader.ReadToNextSibling("input"));
			}

			// Customize parameters based on the convergence mode.
			// When in severity mode, use P/E based parameters.
			foreach (SimulationParam param in _simulationParameters)
				if (param.Key == "CONVAL")
				{
					// Field initializers run before this body, so _convergence is still
					// Temperature here and CONVAL is rekeyed to COTemp; setting Convergence
					// afterwards does not revisit the key.
					switch (_convergence)
					{
						case SpyroConvergence.Severity:
							param.Key = "PE";
							param.Description = "Severity (P/E ratio)";
							break;
						case SpyroConvergence.Temperature:
							param.Key = "COTemp";
							param.Description = "Coil outlet temperature (C)";
							break;
					}
					// Only the first CONVAL parameter is rekeyed.
					break;
				}
		}

		/// <summary>
		/// Picks the first free name among the furnace type's cases, compared case-insensitively:
		/// with "Case" and "case1" taken, the loop tries Case1, then Case2 and stops. With a null
		/// furnace type the name stays "Case".
		/// </summary>
		public SimulationCase(FurnaceType furnaceType) : this()
		{
			_furnaceType = furnaceType;
			int c = 1;
			while (!HasValidName())
			{
				_name = String.Format(CultureInfo.CurrentCulture, "Case{0}", c);
				c++;
			}
		}
		#endregion

		#region Properties and attributes
		private int? _dbSeq;
		public int? DBSeq
		{
			get { return _dbSeq; }
			set { _dbSeq = value; this._isDirty = true; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; this._isDirty = true; }
		}

		/// <summary>
		/// Null or empty names are invalid. Otherwise the name must differ, ignoring case under the
		/// current culture, from every other case of the furnace type; this case is skipped, so
		/// keeping its own name is valid.
		/// </summary>
		public bool IsValidName(string name)
		{
			if (String.IsNullOrEmpty(name))
				return false;
			if (_furnaceType != null)
				foreach (SimulationCase simCase in _furnaceType.SimulationCases)
					if (simCase != this && string.Compare(name, simCase.Name, true, CultureInfo.CurrentCulture) == 0)
						return false;
			return true;
		}

		public bool HasValidName()
		{
			return IsValidName(_name);
		}

		private string _description = String.Empty;
		public string Description
		{
			get { return _description; }
			set { _description = value; this._isDirty = true; }
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Starts true, so a newly built case counts as unsaved.
		/// </summary>
		private bool _isDirty = true;
		public bool IsDirty
		{
			// Also reports changes held inside the regression parameter collection. The setter
			// pushes the same value into that collection, so clearing it after a save clears both.
			get { return this._isDirty || this.SimulationParameters.IsDirty; }
			set { this._isDirty = value; this.SimulationParameters.IsDirty = value; }
		}

		private bool _isSimulated;
		public bool IsSimulated
		{
			// Any assigned result list counts as simulated, even when the flag is false.
			get { return this._isSimulated || _simulationResults != null; }
			set { this._isSimulated = value; }
		}

		private bool _isValidSimulation;
		public bool IsValidSimulation
		{
			get { return this._isValidSimulation; }
			set { this._isValidSimulation = value; }
		}

		/// <summary>
		/// Sums runs across all results, e.g. results with 3 and 5 runs give 8; zero when no list
		/// is assigned.
		/// </summary>
		public int TotalRunCount
		{
			get
			{
				if (_simulationResults == null) return 0;
				int count = 0;
				foreach (SimulationResult result in _simulationResults)
					count += result.Runs.Count;
				return count;
			}
		}

		private string _filePath;
		public string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; this._isDirty = true; }
		}

		/// <summary>
		/// Returns a new list on each call, holding the furnace type's sets whose case is this
		/// instance, so adding to or removing from it leaves the furnace type unchanged; the list
		/// is empty when there is no furnace type.
		/// </summary>
		public BindingList<RegressionDataSet> RegressionSets
		{
			get
			{
				BindingList<RegressionDataSet> sets = new BindingList<RegressionDataSet>();
				if (this.FurnaceType != null)
					foreach (RegressionDataSet set in this.FurnaceType.RegressionSets)
						if (set.SimulationCase == this)
							sets.Add(set);
				return sets;
			}
		}

		/// <summary>
		/// Also called from the SimulationResults setter, so sets are refreshed whenever results
		/// are replaced.
		/// </summary>
		public void RefreshRegressionSets()
		{
			foreach (RegressionDataSet set in RegressionSets)
				set.Refresh(this);
		}

		private CaseType _caseType;
		public CaseType CaseType
		{
			get { return _caseType; }
			set { _caseType = value; }
		}

		private bool _ignorePrimaryFeedstocks;
		public bool IgnorePrimaryFeedstocks
		{
			get { return _ignorePrimaryFeedstocks; }
			set
			{
				// Assigning the current value changes nothing; a real change marks the case dirty
				// and invalidates the last simulation.
				if (this._ignorePrimaryFeedstocks != value)
				{
					this._ignorePrimaryFeedstocks = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private bool _perturbFeedstocks;
		public bool PerturbFeedstocks
		{
			get { return _perturbFeedstocks; }
			set
			{
				if (this._perturbFeedstocks != value)
				{
					this._perturbFeedstocks = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private FurnaceType _furnaceType;
		public FurnaceType FurnaceType
		{
			get { return _furnaceType; }
		}

		private FeedstockType _feedstockType;
		public FeedstockType FeedstockType
		{
			// The stored type is only exposed for SpecifiedFeedType cases; setting CaseType
			// directly leaves _feedstockType in place, so switching back to SpecifiedFeedType
			// shows it again.
			get
			{
				switch (_caseType)
				{
					case CaseType.SpecifiedFeedType:
						return _feedstockType;
					default:
						return null;
				}
			}
			set
			{
				// Null selects AllFeeds and any other value selects SpecifiedFeedType, so this
				// setter also changes CaseType.
				if (value == null)
					_caseType = CaseType.AllFeeds;
				else
					_caseType = CaseType.SpecifiedFeedType;
				_feedstockType = value;
				_isDirty = true;
			}
		}

		private SRFeedstock _currentFeedstock;
		public SRFeedstock CurrentFeedstock
		{
			get { return _currentFeedstock; }
			set { _currentFeedstock = value; this._isDirty = true; }
		}

		private SimulationParameters _simulationParameters;
		public SimulationParameters SimulationParameters
		{
			get { return _simulationParameters; }
		}

		private AdjustmentParameters _adjustmentParameters;
		public AdjustmentParameters AdjustmentParameters
		{
			get { return _adjustmentParameters; }
		}

		private double _tolerance = 0.0001;
		public double Tolerance
		{
			get { return _tolerance; }
			set
			{
				// Zero or negative values are ignored without error.
				if (value > 0 && _tolerance != value)
				{
					_tolerance = value;
					this._isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		/// <summary>
		/// Gets the minimum degree of a full factorial simulation.
		/// </summary>
		/// <remarks>
		/// Using methods of combinatorial analysis [cF. Jerri, 1968], we can define the minimum degree of a full factorial,
		///  i.e. the degree of a full factorial necessary to allow the inclusion of all the K regression terms : dmin
		///  which will be also the minimum number of observations : n. It is given by the following system of inequalities :
		/// </remarks>
		public int MinFullFactorialCount
		{
			// Counts the parameters with a non-zero step count as k. It returns the smallest d for
			// which Permut(d) >= k - d. For k = 5: d=1 gives 0 >= 4, false; d=2 gives 1 >= 3,
			// false; d=3 gives 4 >= 2, true, so the result is 3. k = 0 skips the loop and returns
			// 0, and k = 1 returns 1.
			get
			{
				// If there are no regression params, just return zero
				int kparams = SimulationParameters.Count;
				foreach (SimulationParam param in SimulationParameters)
					if (param.NumberSteps == 0)
						kparams--;
				for (int d = 1; d <= kparams; d++)
					if (Permut(d) >= kparams - d)
						return d;
				return kparams;
			}
		}

		/// <summary>
		/// Negative input throws; 0 and 1 give 1, and the int result is exact only up to 12!, since
		/// 13! exceeds Int32.
		/// </summary>
		private static int Factorial(int x)
		{
			if (x < 0)
				throw new ArgumentException(Resources.InvalidFactorial);

			int result = 1;
			for (int i = 2; i <= x; i++)
				result *= i;
			return result;
		}

		/// <summary>
		/// Binomial coefficient C(n, k), e.g. Permut(4, 2) = 24 / (2 * 2) = 6; out-of-range
		/// arguments give 0 instead of throwing.
		/// </summary>
		private static int Permut(int n, int k)
		{
			if ((k > n) || (n < 1) || (k < 1))
				return 0;
			return Factorial(n) / (Factorial(k) * Factorial(n - k));
		}

		/// <summary>
		/// Number of subsets of n items with at least two members, which equals 2^n - n - 1, e.g. n
		/// = 3 gives C(3,2) + C(3,3) = 3 + 1 = 4; n below 2 gives 0.
		/// </summary>
		private static int Permut(int n)
		{
			int result = 0;
			for (int i = 2; i <= n; i++)
				result += Permut(n, i);
			return result;
		}

		private int _integrationSteps = 300;
		public int IntegrationSteps
		{
			get { return _integrationSteps; }
			set
			{
				// Zero or negative step counts are ignored.
				if (value > 0 && _integrationSteps != value)
				{
					_integrationSteps = value;
					this._isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private SpyroConvergence _convergence = SpyroConvergence.Temperature;
		public SpyroConvergence Convergence
		{
			get { return _convergence; }
			// Marks the case dirty but, unlike the solver settings, does not clear
			// IsValidSimulation.
			set { this._convergence = value; this._isDirty = true; }
		}

		public bool UseOutletPressure
		{
			get
			{
				// True only when a regression parameter keyed POUT exists, matched
				// case-insensitively.
				SimulationParam param = GetRegressionParamByKey("POUT");
				if (param == null)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// Specifies the spyro timeout. Increasing this might
		/// improve convergence for difficult to converge cases,
		/// but will significantly slow this down.
		/// </summary>
		private TimeSpan _timeout = TimeSpan.FromSeconds(10);
		public TimeSpan Timeout
		{
			get { return this._timeout; }
			set
			{
				// Only a different timeout marks the case dirty and invalidates the last
				// simulation.
				if (_timeout != value)
				{
					_timeout = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private double _initialRadiantWallTemperature = double.NaN;
		public double InitialRadiantWallTemperature
		{
			get
			{
				// NaN marks "not set": the first read takes the midpoint of the RadWTemp warning
				// range and caches it, e.g. 900 and 1100 give 1000.
				if (double.IsNaN(_initialRadiantWallTemperature))
				{
					SpyroIOParam radWTemp = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, "RadWTemp");
					_initialRadiantWallTemperature = (radWTemp.LowWarning + radWTemp.HighWarning) * 0.5;
				}
				return _initialRadiantWallTemperature;
			}
			set
			{
				// NaN never equals itself, so assigning NaN while the field is NaN still marks the
				// case dirty.
				if (_initialRadiantWallTemperature != value)
				{
					_initialRadiantWallTemperature = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private double _maximumConversionError = 0.5;
		public double MaximumConversionError
		{
			get { return _maximumConversionError; }
			set
			{
				if (_maximumConversionError != value)
				{
					_maximumConversionError = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private bool _removeIgnoredComponents = true;
		public bool RemoveIgnoredComponents
		{
			get { return _removeIgnoredComponents; }
			set
			{
				if (_removeIgnoredComponents != value)
				{
					_removeIgnoredComponents = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private bool _skipFeedstocks = true;
		public bool SkipFeedstocks
		{
			get { return _skipFeedstocks; }
			set
			{
				if (_skipFeedstocks != value)
				{
					_skipFeedstocks = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private decimal _skipThreshold = 10;
		public decimal SkipThreshold
		{
			get { return _skipThreshold; }
			set
			{
				if (_skipThreshold != value)
				{
					_skipThreshold = value;
					_isDirty = true;
					_isValidSimulation = false;
				}
			}
		}

		private double _fillInLimit = 0.4;
		public double FillInLimit
		{
			get { return _fillInLimit; }
			set
			{
				// Only values above 0.05 and at most 0.5 are accepted; others are ignored, and a
				// change does not invalidate the simulation.
				if ((_fillInLimit != value) && (value > 0.05) && (value <= 0.5))
				{
					_fillInLimit = value;
					_isDirty = true;
				}
			}
		}

		/// <summary>
		/// If this case defines blending, these are the named blend scenarios
		/// </summary>
		private BindingList<BlendSet> _blendSets;
		public BindingList<BlendSet> BlendSets
		{
			get
			{
				// Created on first access, so WriteBlendSetsToXml, which checks the field, writes
				// nothing until this getter has been used.
				if (_blendSets == null)
					_blendSets = new BindingList<BlendSet>();

				return _blendSets;
			}
		}

		public BlendSet AddBlendSet()
		{
			// The set is linked to this case before it joins the list, so its feed types are
			// already set up when listeners see it.
			BlendSet blendSet = new BlendSet();
			InitialiseBlendSet(blendSet);
			BlendSets.Add(blendSet);
			return blendSet;
		}

		/// <summary>
		/// Exact, case-sensitive match on the name. When no set matches and add is true, a new set
		/// with that name is created and added. Null or empty names return null even when add is
		/// true.
		/// </summary>
		public BlendSet GetBlendSetByName(string name, bool add)
		{
			if (String.IsNullOrEmpty(name))
				return null;
			foreach (BlendSet set in BlendSets)
				if (string.Compare(name, set.Name) == 0)
					return set;
			if (add)
			{
				// name not found => create new set
				BlendSet newSet = this.AddBlendSet();
				newSet.Name = name;
				return newSet;
			}
			return null;
		}

		public void InitialiseBlendSet(BlendSet blendSet)
		{
			if (blendSet == null)
				return;

			// The back reference is set first because EnsureFeedTypes runs after it on the same
			// set.
			blendSet.SimulationCase = this;
			blendSet.EnsureFeedTypes();
		}

		/// <summary>
		/// Re-runs initialisation on every set, relinking each to this case and refreshing its feed
		/// types.
		/// </summary>
		internal void RefreshBlendSetFeedTypes()
		{
			foreach (BlendSet set in BlendSets)
				InitialiseBlendSet(set);
		}

		/// <summary>
		/// Achieves similar results to a blending scenario,
		///  but unblended sources do not get used.
		/// </summary>
		private FeedstockBlends _feedstockBlends;
		public FeedstockBlends FeedstockBlends
		{
			get
			{
				// Created on first access and linked back to this case through its internal field.
				if (_feedstockBlends == null)
				{
					_feedstockBlends = new FeedstockBlends();
					_feedstockBlends._simulationCase = this;
				}
				return _feedstockBlends;
			}
		}
		#endregion

		#region Implementation
		/// <summary>
		/// The child elements are written in the order that ReadFromXml expects. Each start element
		/// is closed in a finally block, so the element nesting stays balanced even if a value
		/// throws.
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			if (writer == null)
				return;

			writer.WriteStartElement("simulationCase");
			try
			{
				writer.WriteAttributeString("name", _name);
				writer.WriteAttributeString("description", _description);
				writer.WriteAttributeString("removeIgnoredComponents", _removeIgnoredComponents.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("skipFeedstocks", _skipFeedstocks.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("skipThreshold", _skipThreshold.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("ignorePrimaryFeedstocks", _ignorePrimaryFeedstocks.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("perturbFeedstocks", _perturbFeedstocks.ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("fillInLimit", _fillInLimit.ToString(CultureInfo.InvariantCulture));

				writer.WriteStartElement("spyroParams");
				try
				{
					writer.WriteAttributeString("tolerance", _tolerance.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("integrationSteps", _integrationSteps.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("maxConvError", _maximumConversionError.ToString(CultureInfo.InvariantCulture));
					// Writes the raw field, so a temperature that was never read or set is saved
					// as "NaN", which double.Parse reads back as NaN.
					writer.WriteAttributeString("initRadWallTemp", _initialRadiantWallTemperature.ToString(CultureInfo.InvariantCulture));
					// TimeSpan.ToString() gives the constant format, e.g. "00:00:10", which
					// TimeSpan.Parse in ReadFromXml accepts.
					writer.WriteAttributeString("timeout", _timeout.ToString());
				}
				finally
				{
					writer.WriteEndElement();
				}

				writer.WriteStartElement("simulationParams");
				try
				{
					// Both parameter collections are written with the same attributes, keyed so
					// the reader can match them to existing parameters.
					foreach (SimulationParam param in _simulationParameters)
					{
						writer.WriteStartElement("simulationParam");
						try
						{
							writer.WriteAttributeString("key", param.Key);
							writer.WriteAttributeString("minValue", param.MinValue.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("maxValue", param.MaxValue.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("numSteps", param.NumberSteps.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("fullFactorial", param.FullFactorial.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("isInput", param.IsInput.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("userFunction", param.UserFunction);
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

				writer.WriteStartElement("adjustmentParams");
				try
				{
					foreach (SimulationParam param in _adjustmentParameters)
					{
						writer.WriteStartElement("adjustmentParam");
						try
						{
							writer.WriteAttributeString("key", param.Key);
							writer.WriteAttributeString("minValue", param.MinValue.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("maxValue", param.MaxValue.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("numSteps", param.NumberSteps.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("fullFactorial", param.FullFactorial.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("isInput", param.IsInput.ToString(CultureInfo.InvariantCulture));
							writer.WriteAttributeString("userFunction", param.UserFunction);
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

				// The blend sections appear only when their objects were created, and ReadFromXml
				// treats both as optional.
				if (_feedstockBlends != null)
					_feedstockBlends.WriteToXml(writer);

				WriteBlendSetsToXml(writer);
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		public void WriteBlendSetsToXml(XmlWriter writer)
		{
			if (writer == null)
				return;

			// With no list, no element is written; a created but empty list gives an empty
			// blendSets element.
			if (_blendSets != null)
			{
				writer.WriteStartElement("blendSets");
				try
				{
					foreach (BlendSet set in _blendSets)
						set.WriteToXml(writer);
				}
				finally
				{
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Case-insensitive, culture-invariant key match; returns null when no regression parameter
		/// has the key.
		/// </summary>
		internal SimulationParam GetRegressionParamByKey(string key)
		{
			foreach (SimulationParam param in _simulationParameters)
				if (string.Compare(param.Key, key, true, CultureInfo.InvariantCulture) == 0)
					return param;
			return null;
		}

		/// <summary>
		/// Same lookup as GetRegressionParamByKey, over the adjustment parameters.
		/// </summary>
		internal SimulationParam GetAdjustmentParamByKey(string key)
		{
			foreach (SimulationParam param in _adjustmentParameters)
				if (string.Compare(param.Key, key, true, CultureInfo.InvariantCulture) == 0)
					return param;
			return null;
		}

		/// <summary>
		/// Reads forward through the sections in write order, and each section is optional. Once an
		/// element does not match the next expected section, later sections are not read.
		/// Parameters are matched by key against those the constructor built, and saved keys with
		/// no match are skipped.
		/// </summary>
		public void ReadFromXml(XmlReader reader)
		{
			if (reader == null)
				return;

			// A fresh reader must be advanced once before MoveToContent can land on the root
			// element.
			if (reader.ReadState == ReadState.Initial)
				reader.Read();
			reader.MoveToContent();

			if (reader.NodeType == XmlNodeType.Element && reader.Name == "simulationCase")
			{
				// A missing name falls back to the furnace type's name, which requires a furnace
				// type.
				_name = reader.GetAttribute("name") ?? _furnaceType.Name;
				_description = reader.GetAttribute("description");
				// These three attributes are required: a missing one throws from Parse. Fields are
				// assigned directly, so the setters' dirty marking and range checks do not run.
				_removeIgnoredComponents = bool.Parse(reader.GetAttribute("removeIgnoredComponents"));
				_skipFeedstocks = bool.Parse(reader.GetAttribute("skipFeedstocks"));
				_skipThreshold = decimal.Parse(reader.GetAttribute("skipThreshold"), CultureInfo.InvariantCulture);
				_ignorePrimaryFeedstocks = bool.Parse(reader.GetAttribute("ignorePrimaryFeedstocks") ?? bool.FalseString);
				_perturbFeedstocks = bool.Parse(reader.GetAttribute("perturbFeedstocks") ?? bool.FalseString);
				_fillInLimit = double.Parse(reader.GetAttribute("fillInLimit") ?? "0.4", CultureInfo.InvariantCulture);

				// Moves to the first child of simulationCase.
				reader.Read();
				reader.MoveToContent();

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "spyroParams")
				{
					_tolerance = double.Parse(reader.GetAttribute("tolerance") ?? "0.0001", CultureInfo.InvariantCulture);
					_integrationSteps = int.Parse(reader.GetAttribute("integrationSteps") ?? "300", CultureInfo.InvariantCulture);
					_maximumConversionError = double.Parse(reader.GetAttribute("maxConvError") ?? "0.5", CultureInfo.InvariantCulture);
					// A missing wall temperature defaults to 1000 rather than the NaN that
					// triggers the midpoint calculation.
					_initialRadiantWallTemperature = double.Parse(reader.GetAttribute("initRadWallTemp") ?? "1000", CultureInfo.InvariantCulture);
					_timeout = TimeSpan.Parse(reader.GetAttribute("timeout") ?? "00:00:10");

					reader.Read();
					reader.MoveToContent();
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "simulationParams")
				{
					reader.Read();
					reader.MoveToContent();

					// Each simulationParam is an attribute-only empty element, so one Read reaches
					// the next sibling. After the last one the reader sits on the simulationParams
					// end tag, and its name ends the loop.
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "simulationParam")
						do
						{
							SimulationParam param = GetRegressionParamByKey(reader.GetAttribute("key"));
							if (param != null)
							{
								param.MinValue = double.Parse(reader.GetAttribute("minValue"), CultureInfo.InvariantCulture);
								param.MaxValue = double.Parse(reader.GetAttribute("maxValue"), CultureInfo.InvariantCulture);
								// numSteps, minValue, maxValue and fullFactorial are required;
								// isInput defaults to true and userFunction to empty.
								param.NumberSteps = int.Parse(reader.GetAttribute("numSteps"), CultureInfo.InvariantCulture);
								param.FullFactorial = bool.Parse(reader.GetAttribute("fullFactorial"));
								param.IsInput = bool.Parse(reader.GetAttribute("isInput") ?? bool.TrueString);
								param.UserFunction = reader.GetAttribute("userFunction") ?? "";
							}
							reader.Read();
							reader.MoveToContent();
						} while (reader.Name == "simulationParam");

					// Steps past the simulationParams end tag to the next section.
					reader.Read();
					reader.MoveToContent();
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "adjustmentParams")
				{
					reader.Read();
					reader.MoveToContent();

					if (reader.NodeType == XmlNodeType.Element && reader.Name == "adjustmentParam")
						do
						{
							// Same matching as for regression parameters, but against the
							// adjustment collection.
							SimulationParam param = GetAdjustmentParamByKey(reader.GetAttribute("key"));
							if (param != null)
							{
								param.MinValue = double.Parse(reader.GetAttribute("minValue"), CultureInfo.InvariantCulture);
								param.MaxValue = double.Parse(reader.GetAttribute("maxValue"), CultureInfo.InvariantCulture);
								param.NumberSteps = int.Parse(reader.GetAttribute("numSteps"), CultureInfo.InvariantCulture);
								param.FullFactorial = bool.Parse(reader.GetAttribute("fullFactorial"));
								param.IsInput = bool.Parse(reader.GetAttribute("isInput") ?? bool.TrueString);
								param.UserFunction = reader.GetAttribute("userFunction") ?? "";
							}
							reader.Read();
							reader.MoveToContent();
						} while (reader.Name == "adjustmentParam");

					reader.Read();
					reader.MoveToContent();
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstockBlends")
				{
					// The blend object reads only this subtree. Closing the sub-reader leaves the
					// outer reader on the element's end, and the following Read moves to the next
					// section.
					XmlReader childReader = reader.ReadSubtree();
					try
					{
						this.FeedstockBlends.ReadFromXml(childReader);
					}
					finally
					{
						childReader.Close();
						childReader = null;
					}
					reader.Read();
					reader.MoveToContent();
				}

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "blendSets")
				{
					XmlReader childReader = reader.ReadSubtree();
					try
					{
						ReadBlendSetsFromXml(childReader);
					}
					finally
					{
						childReader.Close();
						childReader = null;
					}
				}
			}
		}

		/// <summary>
		/// Works whether the reader is already on blendSets or must search forward for it, and
		/// returns quietly when none is found. Each blendSet is merged into the existing set with
		/// the same name or into a new set, so sets not in the XML are kept.
		/// </summary>
		public void ReadBlendSetsFromXml(XmlReader reader)
		{
			if (reader == null)
				return;

			if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element || reader.Name != "blendSets")
				if (!reader.ReadToFollowing("blendSets"))
					return;
			reader.Read();
			reader.MoveToContent();

			if (reader.NodeType == XmlNodeType.Element && reader.Name == "blendSet")
			{
				do
				{
					// The name is taken before ReadSubtree, while the reader is still on the
					// element's attributes.
					string name = reader.GetAttribute("name");

					XmlReader childReader = reader.ReadSubtree();
					try
					{
						BlendSet set = GetBlendSetByName(name, true);
						set.ReadFromXml(childReader);
					}
					finally
					{
						childReader.Close();
						childReader = null;
					}

					// After the sub-reader closes, this Read moves to the next blendSet or to the
					// blendSets end tag, which ends the loop.
					reader.Read();
					reader.MoveToContent();
				} while (reader.Name == "blendSet");
			}
		}

		private SimulationResultList _simulationResults;
		public SimulationResultList SimulationResults
		{
			get { return _simulationResults; }
			set
			{
				// The assignment comes first so regression sets refresh against the new results.
				_simulationResults = value;
				RefreshRegressionSets();
			}
		}

		public void ReadSimulationSetFromNavigator(XPathNavigator node)
		{
			if (node == null)
				return;
		
			// Only the simulationResult elements below the node are read. When there are none, the
			// existing results are kept.
			XPathNodeIterator iter = node.Select(".//simulationResult");
			// ".//" selects simulationResult elements at any depth, and each result parses its own
			// node.
			if (iter != null)
			{
				if (iter.Count > 0)
				{
					SimulationResultList runs = new SimulationResultList();

					while (iter.MoveNext())
					{
						SimulationResult result = new SimulationResult();
						result.ReadFromXml(iter.Current);
						runs.Add(result);
					}

					// Going through the setter refreshes the regression sets.
					this.SimulationResults = runs;
				}
				iter = null;
			}
		}

		/// <summary>
		/// Any failure, including one while parsing a result, is rethrown as InvalidDataException
		/// with the inner exception attached. Results already in the case stay in place when
		/// parsing fails, since the list is replaced only at the end.
		/// </summary>
		public void ReadSimulationSetFromStream(Stream simulationCaseXmlStream)
		{
			if (simulationCaseXmlStream == null)
				return;

			XPathDocument doc = null;
			try
			{
				doc = new XPathDocument(simulationCaseXmlStream);
				ReadSimulationSetFromNavigator(doc.CreateNavigator());
			}
			catch (Exception e)
			{
				throw new InvalidDataException(
					String.Format(CultureInfo.CurrentCulture, "Error parsing simulation case Xml:\r\n'{0}'.", e.Message), e);
			}
			finally
			{
				doc = null;
				// A full collection and a wait for finalizers follow every call, whether it
				// succeeded or failed.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// XPathDocument loads the whole stream in its constructor, so the stream can be disposed
		/// once it returns; the method returns null when there are no results.
		/// </summary>
		public XPathDocument GetSimulationResultsXPathDoc()
		{
			using (ChunkedMemoryStream stream = GetSimulationResultsXmlStream())
			{
				if (stream == null)
					return null;
				else
					return new XPathDocument(stream);
			}
		}

		/// <summary>
		/// Returns null without results. Disposing the writer flushes it before the stream is
		/// rewound to 0 so the caller can read from the start, and the caller then owns the stream.
		/// </summary>
		public ChunkedMemoryStream GetSimulationResultsXmlStream()
		{
			if (_simulationResults == null)
				return null;

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;

			ChunkedMemoryStream stream = new ChunkedMemoryStream(4194304);

			using (XmlWriter writer = XmlWriter.Create(stream, settings))
				WriteSimulationResultsToXml(writer);

			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// Requires a furnace type and a results list. Results with no runs are left out. Each
		/// value is named by the entry at the same index in its result's name arrays and written as
		/// G7 invariant text, e.g. 1234.56789 becomes 1234.568.
		/// </summary>
		public void WriteSimulationResultsToXml(XmlWriter writer)
		{
			if (writer == null)
				return;

			writer.WriteStartDocument();
			writer.WriteStartElement("simulationResults");
			try
			{
				writer.WriteAttributeString("furnaceType", _furnaceType.Name);
				writer.WriteAttributeString("simulationCase", this.Name);

				foreach (SimulationResult result in _simulationResults)
					if (result.Runs.Count > 0)
					{

						writer.WriteStartElement("simulationResult");
						try
						{
							foreach (string attribute in result.Attributes)
								writer.WriteAttributeString(attribute, result.GetAttributeValue(attribute));

							foreach (SimulationRun run in result.Runs)
							{
								writer.WriteStartElement("spyroRun");
								try
								{
									writer.WriteAttributeString("result", run.Result);
									writer.WriteAttributeString("resultDescription", run.ResultTxt);

									writer.WriteStartElement("inputs");
									try
									{

										writer.WriteStartElement("operatingParameters");
										try
										{
											// Names come from the run's parent result, so each
											// run's value array must line up index for index with
											// that result's name list.
											for (int i = 0; i < run.OperatingParams.Length; i++)
												writer.WriteAttributeString(run.SimulationResult.OperatingParams[i], run.OperatingParams[i].ToString("G7", CultureInfo.InvariantCulture));
										}
										finally
										{
											writer.WriteEndElement();
										}

										writer.WriteStartElement("fullAnalysis");
										try
										{
											for (int i = 0; i < run.FeedComposition.Length; i++)
												writer.WriteAttributeString(run.SimulationResult.FeedComponents[i], run.FeedComposition[i].ToString("G7", CultureInfo.InvariantCulture));
										}
										finally
										{
											writer.WriteEndElement();
										}
									}
									finally
									{
										writer.WriteEndElement();
									}

									// Outputs are written only when both the output composition
									// and the performance values are non-empty.
									if ((run.OutputComposition.Length > 0) && (run.PerformanceParams.Length > 0))
									{
										writer.WriteStartElement("outputs");
										try
										{
											writer.WriteStartElement("fullAnalysis");
											try
											{
												for (int i = 0; i < run.OutputComposition.Length; i++)
													writer.WriteAttributeString(run.SimulationResult.OutputComponents[i], run.OutputComposition[i].ToString("G7", CultureInfo.InvariantCulture));
											}
											finally
											{
												writer.WriteEndElement();
											}

											writer.WriteStartElement("performanceParameters");
											try
											{
												for (int i = 0; i < run.PerformanceParams.Length; i++)
													writer.WriteAttributeString(run.SimulationResult.PerformanceParams[i], run.PerformanceParams[i].ToString("G7", CultureInfo.InvariantCulture));
											}
											finally
											{
												writer.WriteEndElement();
											}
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
						}
						finally
						{
							writer.WriteEndElement();
						}
					}
			}
			finally
			{
				// Closes the root element even after a failure, before the document is ended.
				writer.WriteEndElement(); // simulationResults
				writer.WriteEndDocument();
			}
		}
		#endregion
	}
}
