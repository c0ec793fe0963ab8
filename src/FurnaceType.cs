using System;
using System.ComponentModel;
using System.Xml;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// FurnaceType summary description.
	/// </summary>
	public class FurnaceType
	{
		/// <summary>
		/// NaN marks unset because any real temperature could be a valid stored value.
		/// </summary>
		double _defaultCITemp = double.NaN;




		#region Fields

		/// <summary>
		/// A new type starts dirty so it is saved even if nothing is edited.
		/// </summary>
		bool _isDirty = true;
		int? _dbSeq;
		string _name;
		string _fileName;
		string _description = string.Empty;
		int _spyroId;
		BindingList<FeedstockType> _feedstockTypes;
		int _numberOfCoils = 1;
		/// <summary>
		/// MaxValue and MinValue are markers meaning "unset"; the getters below replace them with
		/// spyro defaults on first read.
		/// </summary>
		double _maxFlowrate = double.MaxValue;
		double _minFlowrate = double.MinValue;
		double _endOfLifeFlowrate = double.MinValue;
		double _minSteamHC = double.MinValue;
		double _maxSteamHC = double.MaxValue;
		double _minOutletPressure = double.MinValue;
		double _maxOutletPressure = double.MaxValue;
		SimulationCaseList _simulationCases;
		RegressionSetList _regressionSets;

		#endregion Fields

		#region Constructors~Factories

		/// <summary />
		public FurnaceType ()
		{}

		/// <summary />
		public FurnaceType ( string text, int spyroID )
		{
			_name = text;
			_spyroId = spyroID;
		}

		#endregion Constructors~Factories

		#region Properties

		/// <summary>
		/// DBSeq on the Configurator database
		/// </summary>
		public int? DBSeq
		{
			get { return _dbSeq; }
			set
			{
				_dbSeq = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Type's name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Checks the given name against the current list of known type names.
		/// </summary>
		/// <param name="name">Name to check.</param>
		/// <returns>True if the name is valid, false if not.</returns>
		public bool IsValidName ( string name )
		{
			if ( string.IsNullOrEmpty ( name ) ) return false;

			// The case-insensitive check skips this instance so it does not clash with its own
			// name.
			foreach ( FurnaceType ft in ECSupport.FurnaceTypeList )
			{
				if ( !ft.Equals ( this ) )
				{
					if ( 0 == string.Compare ( ft.Name, name, true, CultureInfo.InvariantCulture ) ) return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same as IsValidName(Name), except checks the current item's name instead of
		/// the name param.
		/// </summary>
		/// <returns>True if current name is valid, false if not.</returns>
		public bool HasValidName ()
		{
			return IsValidName ( _name );
		}


		/// <summary>
		/// Whether or not the furnace type has changed since it was loaded,
		/// or the furnace type is new.
		/// </summary>
		public bool IsDirty
		{
			// Changes to any simulation case also make the type dirty.
			get { return _isDirty || SimulationCases.IsDirty; }
			set 
			{
				_isDirty = value;
				// Clearing cascades to the cases; setting true leaves the cases as they are.
				if ( !value ) SimulationCases.IsDirty = value;
			}
		}

		/// <summary>
		/// Unused
		/// </summary>
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		/// <summary>
		/// Unified ethylene plant spyro ID
		/// </summary>
		public int SpyroId
		{
			get { return _spyroId; }
			set
			{
				_spyroId = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Description of the Furnace Type.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set
			{
				_description = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// String rep of the furnace type
		/// </summary>
		public override string ToString ()
		{
			return _name;
		}


		/// <summary>
		/// The collection of feedstocks that can be used with this type.
		/// </summary>
		public BindingList<FeedstockType> FeedstockTypes
		{
			get
			{
				if ( _feedstockTypes == null )
				{
					_feedstockTypes = new BindingList<FeedstockType> ();
				}
				return _feedstockTypes;
			}
		}

		/// <summary>
		/// Determine if the given feedstockType is valid for this furnace type.
		/// </summary>
		public bool FeedstockTypesContains ( FeedstockType feedstockType )
		{
			return FeedstockTypes.Contains ( feedstockType );
		}

		/// <summary>
		/// Add the given feedstock type to the collection of valid feedstocks for this furnace
		/// type.
		/// </summary>
		public void AddFeedstockType ( FeedstockType feedstockType )
		{
			if ( feedstockType == null ) return;
			if ( !FeedstockTypesContains ( feedstockType ) )
			{
				// FeedstockTypesContains has already created _feedstockTypes through the property,
				// so it is not null here.
				_feedstockTypes.Add ( feedstockType );
				RefreshBlendSetFeedTypes ();
				_isDirty = true;
			}
		}

		/// <summary>
		/// Remove the given feedstock type from the collection of valid feedstocks.
		/// </summary>
		public void RemoveFeedstockType ( FeedstockType feedstockType )
		{
			if ( feedstockType == null ) return;

			if ( FeedstockTypes.Remove ( feedstockType ) )
			{
				RefreshBlendSetFeedTypes ();
				_isDirty = true;
			}
		}

		private void RefreshBlendSetFeedTypes ()
		{
			foreach ( SimulationCase curCase in SimulationCases )
			{
				curCase.RefreshBlendSetFeedTypes ();
			}
		}

		/// <summary>
		/// The number of radiant coils in the given furnace type.
		/// </summary>
		public int NumberOfCoils
		{
			get { return _numberOfCoils; }
			set
			{
				// Zero or negative coil counts are ignored silently.
				if ( value <= 0 ) return;
				_numberOfCoils = value;
				_isDirty = true;
			}
		}

		/// <summary>
		/// Retrieve the max flowrate for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MaxFlowrate
		{
			get
			{
				if ( _maxFlowrate == double.MaxValue )
				{
					// The first read stores the spyro default, so later reads and WriteToXml see
					// that value rather than the marker.
					_maxFlowrate = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "FLOWR" ).HighWarning;
				}
				return _maxFlowrate;
			}
			set
			{
				_maxFlowrate = value;
				_isDirty = true;
				// The setter keeps min <= EOL <= max by pulling the other fields; with max set to
				// 10 and min 12, min becomes 10.
				if ( _maxFlowrate < _minFlowrate ) _minFlowrate = _maxFlowrate;
				if ( _maxFlowrate < _endOfLifeFlowrate ) _endOfLifeFlowrate = _maxFlowrate;
			}
		}


		/// <summary>
		/// Retrieve the min flowrate for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MinFlowrate
		{
			get
			{
				if ( _minFlowrate == double.MinValue )
				{
					_minFlowrate = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "FLOWR" ).LowWarning;
				}
				return _minFlowrate;
			}
			set
			{
				_minFlowrate = value;
				_isDirty = true;
				if ( _minFlowrate > _maxFlowrate ) _maxFlowrate = _minFlowrate;
				if ( _minFlowrate > _endOfLifeFlowrate && _endOfLifeFlowrate != double.MinValue ) _endOfLifeFlowrate = _minFlowrate;
			}
		}


		/// <summary>
		/// Retrieve the End Of Life flowrate for the furnace type.
		/// If unset when this Get is called, defaults to:
		/// 1/3 * [(Twice the MinFlowrate) + Full MaxFlowrate]
		/// </summary>
		public double EndOfLifeFlowrate
		{
			get
			{
				if ( _endOfLifeFlowrate == double.MinValue )
				{
					// Weighted toward the minimum; with min 30 and max 60, EOL = (60 + 60) / 3 =
					// 40.
					_endOfLifeFlowrate = ( 2.0 * MinFlowrate + MaxFlowrate ) / 3.0;
				}
				return _endOfLifeFlowrate;
			}
			set
			{
				_endOfLifeFlowrate = value;
				_isDirty = true;
				// Raising EOL above max pushes max up, and lowering it below min pulls min down.
				if ( _endOfLifeFlowrate > _maxFlowrate ) _maxFlowrate = _endOfLifeFlowrate;
				if ( _endOfLifeFlowrate < _minFlowrate && _endOfLifeFlowrate != double.MinValue ) _minFlowrate = _endOfLifeFlowrate;
			}
		}


		/// <summary>
		/// Retrieve the min steam/HC for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MinSteamHC
		{
			get
			{
				if ( _minSteamHC == double.MinValue )
				{
					_minSteamHC = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "STEAM" ).LowWarning;
				}
				return _minSteamHC;
			}
			set
			{
				_minSteamHC = value;
				_isDirty = true;
				// Uses the property setter, so the change on the other bound also marks the type
				// dirty.
				if ( _minSteamHC > _maxSteamHC ) MaxSteamHC = _minSteamHC;
			}
		}


		/// <summary>
		/// Retrieve the max steam/HC for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MaxSteamHC
		{
			get
			{
				if ( _maxSteamHC == double.MaxValue )
				{
					_maxSteamHC = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "STEAM" ).HighWarning;
				}
				return _maxSteamHC;
			}
			set
			{
				_maxSteamHC = value;
				_isDirty = true;
				if ( _minSteamHC > _maxSteamHC ) MinSteamHC = _maxSteamHC;
			}
		}


		/// <summary>
		/// Retrieve the default charge inlet temp for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file and
		/// averages the min and max values from it.
		/// </summary>
		public double DefaultCITemp
		{
			get
			{
				if ( double.IsNaN ( _defaultCITemp ) )
				{
					// Midpoint of the TEMPI warning range; with warnings 500 and 700 the default
					// is 600.
					_defaultCITemp = (
						ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "TEMPI" ).LowWarning
						+ ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "TEMPI" ).HighWarning
						) / 2.0;
				}
				return _defaultCITemp;
			}
			set
			{
				// Unlike the other limits this setter leaves the dirty flag alone, and the value
				// is not written to XML.
				_defaultCITemp = value;
			}
		}


		/// <summary>
		/// Retrieve the min out pressure for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MinOutletPressure
		{
			get
			{
				if ( _minOutletPressure == double.MinValue )
				{
					_minOutletPressure = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "POUT" ).LowWarning;
				}
				return _minOutletPressure;
			}
			set
			{
				_minOutletPressure = value;
				_isDirty = true;
				if ( _minOutletPressure > _maxOutletPressure ) MaxOutletPressure = _minOutletPressure;
			}
		}


		/// <summary>
		/// Retrieve the max outlet pressure for the furnace type.
		/// If unset when this Get is called, pulls the default from the spyrodata file.
		/// </summary>
		public double MaxOutletPressure
		{
			get
			{
				if ( _maxOutletPressure == double.MaxValue )
				{
					_maxOutletPressure = ECSupport.GetSpyroIOEntryByKey ( ECSupport.SpyroInputs, "POUT" ).HighWarning;
				}
				return _maxOutletPressure;
			}
			set
			{
				_maxOutletPressure = value;
				_isDirty = true;
				if ( _minOutletPressure > _maxOutletPressure ) MinOutletPressure = _maxOutletPressure;
			}
		}


		/// <summary>
		/// Whether or not the furnace type has enough information to be simulated.
		/// </summary>
		public bool CanSimulate
		{
			// A spyro id of zero or less, or no feedstocks, rules out simulation.
			get { return _spyroId > 0 && FeedstockTypes.Count > 0; }
		}

		#endregion Properties

		#region XML In/Out


		/// <summary>
		/// Write this furnace type, it's feedstockTypes and it's SimulationCases
		/// using the given result writer.
		/// </summary>
		public void WriteToXml ( XmlWriter writer )
		{
			if ( writer == null ) return;

			writer.WriteStartElement ( "furnaceType" );
			writer.WriteAttributeString ( "name", _name );
			writer.WriteAttributeString ( "description", _description );
			writer.WriteAttributeString ( "spyroID", _spyroId.ToString ( CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "numberOfCoils", _numberOfCoils.ToString ( CultureInfo.InvariantCulture ) );
			// The raw fields are written in round-trip form, so an unset limit is saved as its
			// MinValue or MaxValue marker and read back as unset.
			writer.WriteAttributeString ( "defaultMaxFlowrate", _maxFlowrate.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "defaultMinFlowrate", _minFlowrate.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "defaultEOLFlowrate", _endOfLifeFlowrate.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "minSteamHC", _minSteamHC.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "maxSteamHC", _maxSteamHC.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "minOutletPressure", _minOutletPressure.ToString ( "R", CultureInfo.InvariantCulture ) );
			writer.WriteAttributeString ( "maxOutletPressure", _maxOutletPressure.ToString ( "R", CultureInfo.InvariantCulture ) );

			// The finally block closes furnaceType even if a child write throws, keeping the
			// writer's nesting balanced.
			try
			{
				if ( _feedstockTypes != null )
				{
					WriteFeedstockTypeList ( writer );
				}

				if ( _simulationCases != null )
				{
					foreach ( SimulationCase curCase in _simulationCases )
					{
						curCase.WriteToXml ( writer );
					}
				}
			}
			finally
			{
				writer.WriteEndElement ();
			}
		}

		/// <summary />
		public void WriteFeedstockTypeList ( XmlWriter writer )
		{
			if ( writer == null ) return;

			writer.WriteStartElement ( "feedstocksByType" );
			try
			{
				// Callers must only call this once _feedstockTypes exists; WriteToXml checks that
				// first.
				foreach ( FeedstockType ft in _feedstockTypes )
				{
					ft.WriteToXml ( writer );
				}
			}
			finally
			{
				writer.WriteEndElement ();
			}
		}

		/// <summary>
		/// Read the xml reader setup at the start of a furnace type from an existing
		/// result file.
		/// </summary>
		/// <param name="reader">XmlReader containing result xml document</param>
		/// <returns></returns>
		public static FurnaceType ReadFromXml ( XmlReader reader )
		{
			FurnaceType furnaceType = null;

			if ( reader == null ) return furnaceType;

			if ( reader.ReadState == ReadState.Initial ) reader.Read ();
			reader.MoveToContent ();
			if ( reader.NodeType != XmlNodeType.Element || reader.Name != "furnaceType" )
			{
				return furnaceType;
			}



			string furnaceTypeName = reader.GetAttribute ( "name" );

			// An existing type with this name is updated in place; otherwise a new one is added to
			// the global list.
			furnaceType = ECSupport.GetFurnaceTypeByName ( furnaceTypeName );
			if ( furnaceType == null )
			{
				furnaceType = new FurnaceType ();
				furnaceType.Name = furnaceTypeName;
				ECSupport.FurnaceTypeList.Add ( furnaceType );
			}

			furnaceType.Description = reader.GetAttribute ( "description" );
			// These four attributes are required: a missing one makes int.Parse or double.Parse
			// throw.
			furnaceType.SpyroId = int.Parse ( reader.GetAttribute ( "spyroID" ), CultureInfo.InvariantCulture );
			furnaceType.NumberOfCoils = int.Parse ( reader.GetAttribute ( "numberOfCoils" ), CultureInfo.InvariantCulture );
			// Set order matters because each setter clamps the other flow limits against values
			// already stored.
			furnaceType.MaxFlowrate = double.Parse ( reader.GetAttribute ( "defaultMaxFlowrate" ), CultureInfo.InvariantCulture );
			furnaceType.MinFlowrate = double.Parse ( reader.GetAttribute ( "defaultMinFlowrate" ), CultureInfo.InvariantCulture );
			furnaceType.EndOfLifeFlowrate = double.Parse ( reader.GetAttribute ( "defaultEOLFlowrate" ), CultureInfo.InvariantCulture );
			// Older files may lack the steam and pressure limits, so fixed defaults fill them in.
			furnaceType.MinSteamHC = double.Parse ( reader.GetAttribute ( "minSteamHC" ) ?? "0.30", CultureInfo.InvariantCulture );
			furnaceType.MaxSteamHC = double.Parse ( reader.GetAttribute ( "maxSteamHC" ) ?? "0.60", CultureInfo.InvariantCulture );
			furnaceType.MinOutletPressure = double.Parse ( reader.GetAttribute ( "minOutletPressure" ) ?? "2.5e6", CultureInfo.InvariantCulture );
			furnaceType.MaxOutletPressure = double.Parse ( reader.GetAttribute ( "maxOutletPressure" ) ?? "3.0e6", CultureInfo.InvariantCulture );

			// Might not have any cases, so check for this level as well
			reader.Read ();
			reader.MoveToContent ();

			// Each ReadSubtree leaves the reader on the child's end element, so Read and
			// MoveToContent step to the next sibling.
			if ( reader.NodeType == XmlNodeType.Element && reader.Name == "feedstocksByType" )
			{
				using ( XmlReader ftReader = reader.ReadSubtree () )
				{
					ECSupport.ReadFeedstocks ( ftReader, false, furnaceType );
				}
				reader.Read ();
				reader.MoveToContent ();
			}

			while ( reader.NodeType == XmlNodeType.Element && reader.Name == "simulationCase" )
			{
				string caseName = reader.GetAttribute ( "name" );
				SimulationCase curCase = furnaceType.GetSimulationCaseByName ( caseName );
				// A case name with no match makes a new case, so reading the same file twice
				// updates rather than duplicates.
				if ( curCase == null ) curCase = furnaceType.NewSimulationCase ();

				using ( XmlReader caseReader = reader.ReadSubtree () )
				{
					curCase.ReadFromXml ( caseReader );
				}
				reader.Read ();
				reader.MoveToContent ();
			}

			return furnaceType;
		}


		#endregion XML In/Out

		#region Simulation Cases

		/// <summary>
		/// The first (default) simulation case available for this type.
		/// </summary>
		public SimulationCase DefaultSimulationCase
		{
			get
			{
				foreach ( SimulationCase curCase in SimulationCases )
				{
					// Returns the first case that has been simulated, not the first in the list;
					// null if none has.
					if ( curCase.IsSimulated ) return curCase;
				}

				return null;
			}
		}

		/// <summary>
		/// Collection of SimulationCase objects that define the various feedstocks
		/// by feedstock family and state that are valid for this furnace type.
		/// </summary>
		public SimulationCaseList SimulationCases
		{
			get
			{
				if ( _simulationCases == null )
				{
					_simulationCases = new SimulationCaseList ();
				}

				return _simulationCases;
			}
		}


		/// <summary>
		/// Create a new simulation case and add it to the list.
		/// </summary>
		public SimulationCase NewSimulationCase ()
		{
			SimulationCase newSimCase = new SimulationCase ( this );
			for ( int i = 0; i < 3; i++ )
				newSimCase.SimulationParameters[i].FullFactorial = true;
			_isDirty = true;
			SimulationCases.Add ( newSimCase );
			return newSimCase;
		}

		/// <summary>
		/// Given a feedstock name, find the first matching feedstock for this type.
		/// </summary>
		public SRFeedstock GetFeedstockByName ( string feedstockName )
		{
			foreach ( FeedstockType ft in this.FeedstockTypes )
			{
				foreach ( SRFeedstock sr in ft.Feedstocks )
				{
					if ( 0 == string.Compare ( sr.Name, feedstockName, true, CultureInfo.InvariantCulture ) )
					{
						return sr;
					}
				}
			}

			return null;
		}

		#endregion Simulation Cases

		#region RegressionSets



		/// <summary>
		/// Given a database sequence number, find the RegressionSet with a matching DBSeq.
		/// </summary>
		/// <param name="regSetSeq"></param>
		/// <returns></returns>
		public RegressionDataSet GetRegressionSetBySeq ( int? regSetSeq )
		{
			if ( regSetSeq != null )
			{
				foreach ( RegressionDataSet set in RegressionSets )
				{
					if ( regSetSeq == set.DBSeq )
					{
						return set;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Find the first RegressionSet with a matching name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public RegressionDataSet GetRegressionSetByName ( string name )
		{
			return GetRegressionSetByName ( name, false );
		}


		/// <summary>
		/// Find the first RegressionSet with a matching name.
		/// If createIfNotFound, creates a new RegressionSet, fills the name,
		/// and returns it.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="createIfNotFound"></param>
		/// <returns></returns>
		public RegressionDataSet GetRegressionSetByName ( string name, bool createIfNotFound )
		{
			RegressionDataSet matchingSet = null;

			if ( !string.IsNullOrEmpty ( name ) )
			{
				foreach ( RegressionDataSet set in RegressionSets )
				{
					// Unlike the type name lookup, this match uses the current culture.
					if ( 0 == string.Compare ( name, set.Name, true, CultureInfo.CurrentCulture ) )
					{
						matchingSet = set;
						break;
					}
				}
			}

			if ( matchingSet == null && createIfNotFound )
			{
				// The new set is returned but not added to RegressionSets; the caller must add it.
				matchingSet = NewRegressionSet ( name );
			}

			return matchingSet;
		}

		/// <summary>
		/// Collection of RegressionSet objects that define the various regression data
		/// to be used to create regression algorithms for operations modelling.
		/// </summary>
		public RegressionSetList RegressionSets
		{
			get
			{
				if ( _regressionSets == null )
				{
					_regressionSets = new RegressionSetList ();
				}
				return _regressionSets;
			}
		}


		/// <summary>
		/// Subset of RegressionSets that may be regressed because there
		/// is a simulation case associated with them.
		/// </summary>
		public RegressionSetList RegressableRegressionSets
		{
			get
			{
				RegressionSetList rList = new RegressionSetList ();
				foreach ( RegressionDataSet set in RegressionSets )
				{
					// Sets marked for delete, or whose case is missing or not simulated, are left
					// out.
					if ( !set.MarkedForDelete
						&& set.SimulationCase != null
						&& set.SimulationCase.IsSimulated )
					{
						rList.Add ( set );
					}
				}
				return rList;
			}
		}


		/// <summary>
		/// Subset of RegressableRegressionSets with calculated coefficients
		/// </summary>
		public RegressionSetList RegressedRegressionSets
		{
			get
			{
				RegressionSetList rList = new RegressionSetList ();
				foreach ( RegressionDataSet set in RegressableRegressionSets )
				{
					if ( set.CorrelationsXml != null ) rList.Add ( set );
				}
				return rList;
			}
		}


		/// <summary>
		/// Create a new new RegressionDataSet object and associate it with
		/// the current furnace type.
		/// </summary>
		public RegressionDataSet NewRegressionSet ( string name )
		{
			RegressionDataSet aSet = new RegressionDataSet ();
			aSet.Name = name;
			aSet.FurnaceType = this;
			_isDirty = true;
			return aSet;
		}

		/// <summary />
		public bool HasRegressions
		{
			get
			{
				foreach ( RegressionDataSet set in RegressionSets )
				{
					if ( set.CorrelationsXml != null ) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Whether or not the collection of RegressionSets has changed.
		/// </summary>
		public bool RegressionSetsDirty
		{
			get
			{
				foreach ( RegressionDataSet set in RegressionSets )
				{
					if ( set.IsDirty || set.MarkedForDelete ) return true;
				}
				return false;
			}
		}

		#endregion RegressionSets


		#region Lookups




		/// <summary>
		/// Given a database sequence number, find the SimulationCase with a matching DBSeq.
		/// </summary>
		/// <param name="simulationCaseSequence"></param>
		/// <returns></returns>
		public SimulationCase GetSimulationCaseBySeq ( int? simulationCaseSequence )
		{
			if ( simulationCaseSequence != null )
			{
				foreach ( SimulationCase simCase in SimulationCases )
				{
					if ( simCase.DBSeq == simulationCaseSequence ) return simCase;
				}
			}

			return null;
		}


		/// <summary>
		/// Find the first simulation case with a matching name.
		/// </summary>
		public SimulationCase GetSimulationCaseByName ( string name )
		{
			if ( string.IsNullOrEmpty ( name ) ) return null;
			foreach ( SimulationCase curCase in SimulationCases )
			{
				if ( 0 == string.Compare ( curCase.Name, name, true, CultureInfo.CurrentCulture ) )
				{
					return curCase;
				}
			}

			return null;
		}

		#endregion Lookups
		#region Deletes


		/// <summary>
		/// Remove the given simulation case from the collection of simulation cases.
		/// </summary>
		public void DeleteSimulationCase ( SimulationCase simulationCase )
		{
			if ( SimulationCases.Contains ( simulationCase ) )
			{
				_isDirty = true;

				// Regression sets pointing at the removed case are unlinked below, so none keep a
				// reference to it.
				SimulationCases.Remove ( simulationCase );

				// Unlink regsets that use this case.
				foreach ( RegressionDataSet aSet in RegressionSets )
				{
					if ( aSet.SimulationCase == simulationCase ) aSet.SimulationCase = null;
				}
			}
		}

		#endregion Deletes
		#region Maint.changes

		internal void FeedstockNameChange ( string oldName, string newName )
		{
			if ( _simulationCases != null )
			{
				foreach ( SimulationCase sc in SimulationCases )
				{
					sc.FeedstockBlends.FeedstockNameChange ( oldName, newName );
				}
			}
		}

		#endregion Maint.changes
	}
}
