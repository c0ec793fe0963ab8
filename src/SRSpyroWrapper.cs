/*
 * Wraps an external cracking solver held in _spyro for two jobs: converting a feedstock's PINA
 * analysis into a 128-component full analysis, and running a simulation case over many feedstocks
 * and blends, with the results written as XML. DoSimulation is the entry point for a case: it
 * resets counters, gathers per-component maxima when perturbation is on, and calls RunSimulation
 * once per feedstock or blend. RunSimulation builds a table of input rows (BuildArrays with the
 * factorial helpers and the Arithmetic callbacks), runs the solver once per row, checks the
 * outputs and writes one spyroRun element per row. The constructor copies the solver files into a
 * working folder before the solver object is made, because CreateSpyro reads the DLL path that the
 * copy step rewrites. The last result, message and code are shared state, overwritten by every
 * conversion, run and check.
 */
using System;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.SpyroLink;
using BelneLia.Common.Library;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Configuration;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Common
{
    #region SRSpyroWrapper Class

    /// <summary>
    /// SRSpyroWrapper is the class used to wrap the calls to Spyro.
    /// </summary>
    public class SRSpyroWrapper : IDisposable
    {
        #region Declarations

        /// <summary>The <see cref="SpyroResult">result</see> of executing the last Spyro command.</summary>
        private SpyroResult _lastResult;
        /// <summary>The message associated with the <see cref="SpyroResult">result</see> of executing the last Spyro command.</summary>
        private string _lastResultMsg;
        /// <summary>The numeric error code associated with the <see cref="SpyroResult">result</see> of executing the last Spyro command.</summary>
        private int _lastResultCode;
        /// <summary>Boolean indicating whether to perturb the composition of a minor component before running Spyro.</summary>
        private bool _perturbMinor;
        /// <summary>Boolean indicating whether to perturb the composition of all components before running Spyro.</summary>
        private bool _perturbAll;
        /// <summary><see cref="BelneLia.Ethylene.Furnace.IMessage">Log</see> where messages should be sent.</summary>
        private IMessage _log;
        /// <summary>Feedstock whose PINA analysis should be converted to full analysis.</summary>
        private SRFeedstock _pinaConversionFeedstock;

        /// <summary>
        /// Value indicating that the Spyro PINA to 128-component conversion gave a result outside the allowed range [0.0, 1.0].
        /// </summary>
        private const int INVALID_PINA_CONVERSION = -5010;
        /// <summary>
        /// Value indicating that the original PINA analysis of a feedstock does not match the resulting full analysis within 0.1% when
        /// converted by Spyro to a 128-component analysis.
        /// </summary>
        private const int PINA_CONVERSION_DISCREPANCY = -5011;

        /// <summary>
        /// Value indicating that the Spyro simulation run gave no results.
        /// </summary>
        private const int NAN_RESULT = -5001;
        /// <summary>
        /// Value indicating that the Spyro simulation failed to converge on the <see cref="SpyroConvergence.Severity">PE convergence</see> point.
        /// </summary>
        private const int PE_CONV_FAIL = -5002;
        /// <summary>
        /// Value indicating that the Spyro simulation failed to converge on the <see cref="SpyroConvergence.Temperature">COT convergence</see> point.
        /// </summary>
        private const int COT_CONV_FAIL = -5003;
        /// <summary>
        /// Value indicating that the Spyro simulation result contains negative values.
        /// </summary>
        private const int NEG_RESULT = -5005;
        /// <summary>
        /// Value indicating that the Spyro simulation result contains invalid yields.
        /// </summary>
        private const int POUT_OUT_OF_RANGE = -5006;
        /// <summary>
        /// Value indicating that the Spyro simulation result is all zeros.
        /// </summary>
        private const int ALL_ZERO_RESULT = -5007;
        /// <summary>
        /// Value indicating that the Spyro simulation run was cancelled by the user.
        /// </summary>
        private const int USER_CANCEL = -6001;
        /// <summary>
        /// Value indicating that the Spyro simulation did not execute because the input array could not be built.
        /// </summary>
        private const int INPUT_ARRAY_FAIL = -6002;
        /// <summary>
        /// Value indicating that an expetion was thrown running the Spyro simulation.
        /// </summary>
        private const int EXCEPTION_THROWN = -6003;
        /// <summary>
        /// Value indicating that an expetion was thrown repeatedly running the Spyro simulation.
        /// </summary>
        private const int SUCCESSIVE_EXCEPTION_THROWN = -6004;
        /// <summary>
        /// Value indicating that the simulation result was excluded by the user by turning the visibility off.
        /// </summary>
        private const int USER_EXCLUDED_RESULT = -6010;
        /// <summary>
        /// Value indicating that the feedstock had too much percentage of ignored components so was omitted from a simulation case.
        /// </summary>
        private const int FEEDSTOCK_SKIPPED = -5004;

        /// <summary><see cref="Spyro">Spyro solver</see> used to send and retrieve the variables to and from Spyro.</summary>
        private Spyro _spyro = null;
        /// <summary>Collection of <see cref="SpyroIOParam">definitions of inputs</see> to Spyro.</summary>
        private ICollection<SpyroIOParam> _inputList = null;
        /// <summary>Collection of <see cref="SpyroIOParam">definitions of outputs</see> from Spyro.</summary>
        private ICollection<SpyroIOParam> _outputList = null;
        /// <summary>String defining the location of the folder where Spyro is expected to put files and find its control files.</summary>
        private static string _spyroWorkingFolder = "";
        /// <summary>Number of times to retry a Spyro simulation that fails due to a licence failure.</summary>
        private int _retryCount = 4;
        /// <summary>Maximum value of component fraction to <see cref="_perturbMinor">perturb</see>.</summary>
        private double _minorComponentLimit = 100.0;
        /// <summary>Maximum number of times to perturb a <see cref="_perturbMinor">minor component</see>.</summary>
        private int _componentCountLimit = 20;
        /// <summary>
        /// Per-component count of feedstocks in the current case whose fraction is above zero,
        /// indexed by CompositionIndex - 1. AddFeedstockToMaxima fills it and DoSimulation clears
        /// it, and the minor-perturbation search compares it with the count limit.
        /// </summary>
        private int[] _componentCount = new int[128];
        /// <summary>
        /// Per-component largest fraction seen across the feedstocks and blends of the current
        /// case, indexed like _componentCount. It caps each minor perturbation and supplies the
        /// starting value for a component whose own fraction is zero.
        /// </summary>
        private double[] _componentMaxima = new double[128];
        /// <summary>Flag to control using the out of process executable to work around issues loading Spyro as a .NET DLLs in some versions.</summary>
        private bool _useOutOfProcessExe = true;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SRSpyroWrapper()
        {
            // The input and output definitions map keys to solver array indices. SetSpyroInput,
            // GetSpyroOutput and the result writer all look up keys in these two lists.
            _inputList = ECSupport.SpyroInputs;
            _outputList = ECSupport.SpyroOutputs;
            _lastResult = SpyroResult.Ok;
            _lastResultMsg = "";
            // The copy must come before any CreateSpyro call, because it points
            // ECSupport.SpyroDllName at the copy in the working folder. With a null log, a copy
            // failure reaches the caller only as the InvalidOperationException thrown from the
            // constructor.
            CopySpyroToWorkingFolder(null);
            // Overwrites the field initialisers with config values. A missing or unparsable config
            // section or setting makes the constructor throw.
            ReadConfigSettings();
        }
        /// <summary>
        /// Finaliser for the class.
        /// </summary>
        ~SRSpyroWrapper()
        {
            // Called from the finaliser with false, so it does not touch _spyro, which may already
            // have been finalised.
            Dispose(false);
        }
        #endregion

        #region Launch Spyro

        /// <summary>
        /// Creates the solver object lazily and only once. The DLL name, entry name and precision
        /// flag are read at creation, so later changes to those ECSupport settings do not reach an
        /// existing _spyro.
        /// </summary>
        private void CreateSpyro(IMessage log)
        {
            if (_spyro == null)
            {
                _spyro = new Spyro(log);
                _spyro.DllName = ECSupport.SpyroDllName;
                _spyro.EntryName = ECSupport.SpyroEntryName;
                _spyro.IsDouble = ECSupport.SpyroIsDouble;
            }
        }

        #endregion

        #region Read Config File

        /// <summary>
        /// Initialises values from any Spyro settings in the config file - called by the constructor.
        /// </summary>
        private void ReadConfigSettings()
        {
            Configuration config = null ;

            // Opens the configuration file that belongs to this assembly's location, not to the
            // host process. The "simulationSettings" section is cast to AppSettingsSection, so a
            // section of another type throws an InvalidCastException.
            config = ConfigurationManager.OpenExeConfiguration(Support.Location(Assembly.GetExecutingAssembly()));
            AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("simulationSettings");
            KeyValueConfigurationCollection setting = appSettings.Settings;

            // Each setting falls back to the default string when its key is absent. The numbers
            // are parsed with the invariant culture, so "100.5" parses the same way in every
            // locale. bool.Parse accepts "true" or "false" in any letter case and throws on
            // anything else.
            _retryCount = int.Parse(ReadSetting(setting, "retryCountOnLicenceFailure", "4"), CultureInfo.InvariantCulture);
            _perturbMinor = bool.Parse(ReadSetting(setting, "perturbMinorComponents", "false"));
            _perturbAll = bool.Parse(ReadSetting(setting, "perturbAllComponents", "false"));
            _minorComponentLimit = double.Parse(ReadSetting(setting, "perturbationComponentLimit", "100"), CultureInfo.InvariantCulture);
            // Negative limits are clamped to zero. A count limit of zero switches the
            // per-component count check off, because the search only applies it when countLimit >
            // 0. A fraction limit of zero leaves no candidate in minor-only mode, because
            // fractions above zero are too large and zero fractions are skipped.
            _minorComponentLimit = Math.Max(_minorComponentLimit, 0);
            _componentCountLimit = int.Parse(ReadSetting(setting, "perturbationComponentCount", "20"), CultureInfo.InvariantCulture);
            _componentCountLimit = Math.Max(_componentCountLimit, 0);
        }

        /// <summary>
        /// Returns defaultValue when the key is missing. A key that is present but empty returns
        /// its empty value, which the callers' Parse calls then reject.
        /// </summary>
        private string ReadSetting(KeyValueConfigurationCollection settings, string setting, string defaultValue)
        {
            KeyValueConfigurationElement kvce = settings[setting];
            if (kvce == null)
            {
                return defaultValue;
            }
            return kvce.Value;
        }

        #endregion

        #region Spyro Properties

        /// <summary>
        /// Outcome of the most recent conversion, run or post-run check. It is overwritten on every
        /// attempt, so read it right after the call of interest.
        /// </summary>
        public SpyroResult LastResult
        {
            get {return _lastResult;}
        }

        /// <summary>
        /// Text paired with LastResult. It comes either from the solver's ReturnMessage or from a
        /// resource string set by one of this class's own checks.
        /// </summary>
        public string LastResultMsg
        {
            get {return _lastResultMsg;}
        }

        /// <summary>
        /// Either the solver's ReturnCode or one of the negative constants declared above, such as
        /// NAN_RESULT or USER_CANCEL.
        /// </summary>
        public int LastResultCode
        {
            get {return _lastResultCode;}
        }

        /// <summary>
        /// Sets an input for the Spyro run using the specified key and value.
        /// </summary>
        /// <param name="key">Input's key as defined in SpyroSpecification.xml.</param>
        /// <param name="value">Value</param>
        private void SetSpyroInput(string key, double value)
        {
            // An id of 0 is treated as "key not mapped", so the write is skipped without any
            // error. Values are narrowed to single precision before they are stored.
            int id = ECSupport.GetIOValueByKey(_inputList, key);
            if (id != 0)
            {
                _spyro.Input[id] = Convert.ToSingle(value);
            }
        }

        /// <summary>
        /// Gets the value of an output from the last Spyro run using the specified key.
        /// </summary>
        /// <param name="key">Output's key as defined in SpyroSpecification.xml.</param>
        private double GetSpyroOutput(string key)
        {
            // Returns 0.0 for an unmapped key, which cannot be told apart from a real zero output.
            int id = ECSupport.GetIOValueByKey(_outputList, key);
            if (id != 0)
            {
                return _spyro.Output[id];
            }
            return 0.0;
        }

        /// <summary>
        /// Gets the value of an input of the Spyro run using the specified key.
        /// </summary>
        /// <param name="key">Input's key.</param>
        private double GetSpyroInput(string key)
        {
            // Reads back what was last written to the input array. RunSimulation uses it to fetch
            // the CONVAL convergence target.
            int id = ECSupport.GetIOValueByKey(_inputList, key);
            if (id != 0)
            {
                return _spyro.Input[id];
            }
            return 0.0;
        }

        #endregion

        /// <summary>
        /// Converts the given PINA distribution to a full 128-component characterisation and measures how well it is reproduced.
        /// </summary>
        /// <param name="value">Normal paraffin, iso-paraffin and naphthenic percentages by volume.</param>
        /// <returns>The root mean square difference between the given and the resulting PINA distributions, or a penalty value for invalid input.</returns>
        public double WideBoilingToFullConversion(double[] value)
        {
            //Minimises the difference between the given PINA distribution and the one resulting from the
            //128-component conversion.
            //Initial conditions are to be between 0 and 100 percent in volume, for all indices.
            double desiredResult = 0.0;
            // Each of the three PINA values is checked before anything is sent to the solver. The
            // first negative value returns a penalty that grows with its size: -2 gives (2 + 1) *
            // 1,000,000 = 3,000,000. This keeps an optimiser away from invalid regions.
            double totalPIN = 0.0;
            for (int i = 0; i < 3; i++)
            {
                if (value[i] < 0)
                {
                    return -(value[i] - 1.0) * 1000000.0;
                }
                else
                {
                    totalPIN += value[i];
                }
            }
            // Aromatics are the remainder to 100 percent. If the three given values add up to 105,
            // aromatics become -5 and the penalty is (5 + 1) * 1,000,000 = 6,000,000.
            double aromatics = 100.0 - totalPIN;
            if (aromatics < 0.0)
            {
                return -(aromatics - 1.0) * 1000000.0;
            }

            // Writes onto _pinaConversionFeedstock, which must already have been set by a call to
            // the public RunPinaToFullConversion. That call also supplies _log and the
            // out-of-process flag used here.
            _pinaConversionFeedstock.PinaAnalysis.PinaNormalParaffins = value[0];
            _pinaConversionFeedstock.PinaAnalysis.PinaIsoParaffins = value[1];
            _pinaConversionFeedstock.PinaAnalysis.PinaNaphthenics = value[2];
            _pinaConversionFeedstock.PinaAnalysis.PinaAromatics = aromatics;
            // Resetting the type to Pina matters because a successful conversion sets it to Full.
            // Without the reset, later conversions would be skipped.
            _pinaConversionFeedstock.CharacterisationType = CharacterisationType.Pina;
            if (RunPinaToFullConversion())
            {
                Dictionary<ComponentType,double> groups = _pinaConversionFeedstock.FullAnalysis.ComponentGroups;
                // Root mean square difference over the four groups. For example, group differences
                // of 1, 0, -1 and 0 give sqrt((1 + 0 + 1 + 0) / 4) ≈ 0.707.
                desiredResult = Math.Sqrt((
                      Math.Pow(groups[ComponentType.Paraffin] - value[0],2.0)
                    + Math.Pow(groups[ComponentType.Isoparaffin] - value[1],2.0)
                    + Math.Pow(groups[ComponentType.Naphthenic] - value[2],2.0)
                    + Math.Pow(groups[ComponentType.Aromatic] - aromatics,2.0) )/4);
            }
            else
            {
                // A failed conversion returns a fixed penalty that is far below the negative-input
                // penalties.
                desiredResult = 10000.0;
            }
            return desiredResult;
        }

        /// <summary>
        /// Runs Spyro to convert a feedstock's PNIA analysis to a 128-component analysis.  PINA conversion is only performed
        /// if the feedstock's CharacterisationType is PINA, so will be skipped if already Full.
        /// </summary>
        public bool RunPinaToFullConversion(IMessage log, SRFeedstock feedstock)
        {
            // Uses the out-of-process executable by default.
            return RunPinaToFullConversion(log, feedstock, true);
        }
        /// <summary>
        /// Runs Spyro to convert a feedstock's PNIA analysis to a 128-component analysis.  PINA conversion is only performed
        /// if the feedstock's CharacterisationType is PINA, so will be skipped if already Full.
        /// </summary>
        public bool RunPinaToFullConversion(IMessage log, SRFeedstock feedstock, bool useOutOfProcessExe)
        {
            // A null feedstock fails. A feedstock that is already Full succeeds at once without
            // touching the solver or any shared fields.
            if (feedstock == null) return false;

            if (feedstock.CharacterisationType == CharacterisationType.Full) return true;

            // These fields hand the log, the execution mode and the feedstock to the parameterless
            // overload and to WideBoilingToFullConversion, which reuses them on later calls.
            _log = log;
            _useOutOfProcessExe = useOutOfProcessExe;
            _pinaConversionFeedstock = feedstock;

            // An Invalid PINA analysis returns false without running the solver. Callers in this
            // class tell this apart from a failed conversion by checking PinaAnalysis.Type
            // afterwards.
            if (_pinaConversionFeedstock.PinaAnalysis.Type == PinaType.Invalid) return false;

            return RunPinaToFullConversion();
        }

        private bool RunPinaToFullConversion()
        {
            try
            {
                // StartTask is always paired with the FinishTask in the outer finally, including
                // on early returns and exceptions.
                _log.Log(MessageType.StartTask, string.Format(CultureInfo.CurrentCulture, "PINA to 128-component conversion on feedstock '{0}'.", _pinaConversionFeedstock.Name));

                CreateSpyro(_log);
                // Inputs left from a cracking run are cleared first.
                _spyro.Clear();
                // CalcMode selects the solver's mode: -1 here for conversion, 1 in RunSimulation
                // for cracking runs.
                SetSpyroInput("CalcMode", -1);
                if (_useOutOfProcessExe)
                {
                    // UnitNumber is set only in out-of-process mode. Because _spyro.Clear() ran
                    // just before, in-process mode leaves the cleared value.
                    SetSpyroInput("UnitNumber", 99);
                }
                PinaCharacterisation pcr = _pinaConversionFeedstock.PinaAnalysis;
                PinaType pinaType = pcr.Type;
                SetSpyroInput("IBP", Units.Temperature.Spyro.External(pcr.AstmInitBP));
                SetSpyroInput("BP10", Units.Temperature.Spyro.External(pcr.Astm10BP));
                SetSpyroInput("BP30", Units.Temperature.Spyro.External(pcr.Astm30BP));
                SetSpyroInput("BP50", Units.Temperature.Spyro.External(pcr.Astm50BP));
                SetSpyroInput("BP70", Units.Temperature.Spyro.External(pcr.Astm70BP));
                SetSpyroInput("BP90", Units.Temperature.Spyro.External(pcr.Astm90BP));
                // For naphtha, the 95% point replaces the final boiling point as FBP, but only
                // when it is above C102_ZEROCELSIUSINKELVIN. Otherwise the ASTM final boiling
                // point is sent.
                if ((pinaType == PinaType.Naphtha) && (pcr.Astm95BP > Constants.C102_ZEROCELSIUSINKELVIN))
                {
                    SetSpyroInput("FBP", Units.Temperature.Spyro.External(pcr.Astm95BP));
                }
                else
                {
                    SetSpyroInput("FBP", Units.Temperature.Spyro.External(pcr.AstmFinalBP));
                }

                SetSpyroInput("NPAR", pcr.PinaNormalParaffins);
                SetSpyroInput("IPAR", pcr.PinaIsoParaffins);
                SetSpyroInput("NAFT", pcr.PinaNaphthenics);
                SetSpyroInput("AROM", pcr.PinaAromatics);
                SetSpyroInput("DENSI", Units.Density.Spyro.External(pcr.Density));
                SetSpyroInput("HTOC", pcr.HCRatio);
                SetSpyroInput("SULF", pcr.SulphurContent);
                SetSpyroInput("NC4", pcr.TotalC4);
                // IPO tells the solver whether the PINA percentages are by mass (1) or by volume
                // (0). Any other basis leaves the cleared value.
                switch (pcr.Basis)
                {
                    case PinaBasis.Mass:
                        SetSpyroInput("IPO", 1.0);
                        break;
                    case PinaBasis.Volume:
                        SetSpyroInput("IPO", 0.0);
                        break;
                }
                try
                {
                    // A fixed 30-second timeout applies to conversions. Cracking runs take their
                    // timeout from the simulation case instead.
                    _spyro.Timeout = new TimeSpan(0,0,30);

                    _spyro.Run(_useOutOfProcessExe);
                }
                finally
                {
                    // Reset runs even if Run throws. There is no catch here, so such an exception
                    // leaves this method (after the FinishTask log) and reaches the caller.
                    _spyro.Reset();
                }

                // Error takes priority over Warning. A warning still counts as a successful
                // conversion below.
                if (_spyro.IsError)
                {
                    _lastResult = SpyroResult.Error;
                }
                else if (_spyro.IsWarning)
                {
                    _lastResult = SpyroResult.Warning;
                }
                else
                {
                    _lastResult = SpyroResult.Ok;
                }

                _lastResultMsg = _spyro.ReturnMessage;
                _lastResultCode = _spyro.ReturnCode;
                if (_spyro.IsError)
                {
                    _log.Log(MessageType.Error, String.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _lastResultMsg, _lastResultCode.ToString(CultureInfo.CurrentCulture)));
                    EchoSpyroLog(_log);
                    return false;
                }
                FullCharacterisation fc = _pinaConversionFeedstock.FullAnalysis;
                // Each component's fraction is fetched by its component key. A key missing from
                // the output list gives 0.0.
                for (int i = 0; i < fc.Composition.Count; i++)
                {
                    fc.Composition[i].ComponentFraction = GetSpyroOutput(fc.Composition[i].Component);
                }
                // If the converted analysis fails IsValid, the method returns false with
                // INVALID_PINA_CONVERSION, and the feedstock stays typed as Pina.
                if (!fc.IsValid)
                {
                    _lastResult = SpyroResult.Error;
                    _lastResultMsg = Properties.Resources.InvalidPinaConversion;
                    _lastResultCode = INVALID_PINA_CONVERSION;
                    _log.Log(MessageType.Warning, String.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _lastResultMsg, _lastResultCode.ToString(CultureInfo.CurrentCulture)));
                    EchoSpyroLog(_log);
                    return false;
                }
                // Normalising before the comparison means the group totals are compared on the
                // same basis as the given percentages.
                fc.Normalise();
                // The round-trip check applies only to naphtha on a volume basis. Each group must
                // match within 0.1 percentage points, and olefins are counted as naphthenics. For
                // example, a given naphthenic 30.0 against a result of 29.5 naphthenic plus 0.45
                // olefin (29.95) passes.
                if ((pinaType == PinaType.Naphtha) && (pcr.Basis == PinaBasis.Volume))
                {
                    Dictionary<ComponentType, double> groups = fc.ComponentGroups;
                    if ((Math.Abs(groups[ComponentType.Paraffin] - pcr.PinaNormalParaffins) > 0.1) ||
                        (Math.Abs(groups[ComponentType.Isoparaffin] - pcr.PinaIsoParaffins) > 0.1) ||
                        (Math.Abs(groups[ComponentType.Naphthenic] + groups[ComponentType.Olefin] - pcr.PinaNaphthenics) > 0.1) ||
                        (Math.Abs(groups[ComponentType.Aromatic] - pcr.PinaAromatics) > 0.1))
                    {
                        _lastResult = SpyroResult.Error;
                        _lastResultMsg = String.Format(CultureInfo.CurrentCulture, Properties.Resources.PinaConversionDiscrepancy,
                            pcr.PinaNormalParaffins, groups[ComponentType.Paraffin],
                            pcr.PinaIsoParaffins, groups[ComponentType.Isoparaffin],
                            pcr.PinaNaphthenics, groups[ComponentType.Naphthenic] + groups[ComponentType.Olefin],
                            pcr.PinaAromatics, groups[ComponentType.Aromatic]);
                        _lastResultCode = PINA_CONVERSION_DISCREPANCY;
                        _log.Log(MessageType.Warning, String.Format(CultureInfo.CurrentCulture, "{0} [{1}]", _lastResultMsg, _lastResultCode));
                        EchoSpyroLog(_log);
                        return false;
                    }
                }
                // Marking the feedstock Full makes later calls for it return at once.
                // WideBoilingToFullConversion relies on resetting this flag.
                _pinaConversionFeedstock.CharacterisationType = CharacterisationType.Full;
                _log.Log(MessageType.Information, "PINA conversion succeeded.");
                return true;
            }
            finally
            {
                _log.Log(MessageType.FinishTask, "");
            }
        }

        /// <summary>
        /// Recursively walks the combinations of full-factorial parameter values in a fixed order:
        /// Depth 1 gives pairs, Depth 2 gives triples, and so on. Each deepest-level visit advances
        /// the shared _sumFactorialIndex. When that counter reaches PartFactorialIndex, the sum of
        /// that combination's step values is returned. Otherwise -1.0 means "not found at this
        /// depth".
        /// </summary>
        private double GetFactorialSum(int FullFactorialIndex, int PartFactorialIndex, int Depth)
        {
            if (Depth > 0)
            {
                // The loop bound leaves room for Depth more indices after i, so every combination
                // uses distinct parameters in increasing order.
                for (int i = FullFactorialIndex; i < _fullFactorialCount - Depth; i++)
                {
                    double sum = _params[_fullFactorialIndices[i]] + GetFactorialSum(i + 1, PartFactorialIndex, Depth - 1);
                    if (_sumFactorialIndex == PartFactorialIndex)
                    {
                        return sum;
                    }
                }
            }
            else
            {
                for (int i = FullFactorialIndex; i < _fullFactorialCount; i++)
                {
                    _sumFactorialIndex++;
                    if (_sumFactorialIndex == PartFactorialIndex)
                    {
                        return _params[_fullFactorialIndices[i]];
                    }
                }
            }
            return -1.0;
        }

        /// <summary>
        /// Returns the k-th sum, trying pairs first and then larger combinations. The counter is
        /// reset once and not between depths, so the indices run on. With three full-factorial
        /// parameters at steps a, b and c: k = 0 gives a+b, 1 gives a+c, 2 gives b+c, and 3 gives
        /// a+b+c.
        /// </summary>
        private double PartFactorialSum(int PartFactorialIndex)
        {
            double sum = -1.0;
            _sumFactorialIndex = -1;
            int j = 1;
            // Stops at the first depth that yields a sum. A sum is at least zero because step
            // values are never negative.
            while ((j < _fullFactorialCount) && (sum < 0.0))
            {
                sum = GetFactorialSum(0, PartFactorialIndex, j);
                j++;
            }
            if (sum < 0.0)
            {
                // If k is larger than the number of combinations, there are too few full-factorial
                // parameters to drive this partial parameter.
                throw new ArgumentException(Properties.Resources.InsufficientParameters);
            }
            return sum;
        }

        /// <summary>
        /// Fills _inputs one row per combination of full-factorial steps, with the first parameter
        /// varying slowest. Parameters that are not full factorial are passed over on the way down.
        /// At the end of the chain the current _params row is written and runIndex moves on. The
        /// row count equals the product of (NumberSteps + 1) that BuildArrays stores in _simCount.
        /// </summary>
        private void SetFactorials(int paramIndex, ref int runIndex)
        {
            if ((paramIndex < _regressionParams.Count) && _regressionParams[paramIndex].FullFactorial)
            {
                // Each full-factorial parameter takes step values 0 to NumberSteps. These are step
                // indices, which BuildArrays later turns into values.
                for (int step = 0; step < _regressionParams[paramIndex].NumberSteps + 1; step++)
                {
                    _params[paramIndex] = step;
                    if (paramIndex < _regressionParams.Count)
                    {
                        SetFactorials(paramIndex + 1, ref runIndex);
                    }
                    else
                    {
                        for (int j = 0; j < _regressionParams.Count; j++)
                        {
                            _inputs[runIndex, j] = _params[j];
                        }
                        runIndex++;
                    }
                }
            }
            else
            {
                if (paramIndex < _regressionParams.Count - 1)
                {
                    SetFactorials(paramIndex + 1, ref runIndex);
                }
                else
                {
                    // At the leaf, each partial-factorial parameter with steps gets its step from
                    // a combination sum of the current full-factorial steps. The k-th such
                    // parameter uses the k-th combination, so different partial parameters follow
                    // different combinations.
                    int k = 0;
                    for (int j = 0; j < _regressionParams.Count; j++)
                    {
                        if (!_regressionParams[j].FullFactorial && (_regressionParams[j].NumberSteps != 0))
                        {
                            _params[j] = PartFactorialFactor((int)PartFactorialSum(k), _regressionParams[j].NumberSteps + 1);
                            k++;
                        }
                        _inputs[runIndex, j] = _params[j];
                    }
                    runIndex++;
                }
            }
        }
        /// <summary>
        /// Maps a sum to a step index in 0 to mod-1, offset by the current feedstock's _runIndex.
        /// For example, sum 3, _runIndex 1 and mod 3 give (3+1) % 3 = 1, so the result is 3 - 1 =
        /// 2. A zero remainder gives 0.
        /// </summary>
        private int PartFactorialFactor(int sum, int mod)
        {
            if ((sum + _runIndex) % mod != 0)
            {
                return mod - ((sum + _runIndex) % mod);
            }
            return 0;
        }
        /// <summary>
        /// Set by RunSimulation before BuildArrays, which reads MinFullFactorialCount from it. The
        /// perturbation loop reads its adjustment parameters.
        /// </summary>
        private SimulationCase _simulationCase;

        private bool BuildArrays(IMessage log, FurnaceType furnaceType)
        {
            // Counts the full-factorial parameters, records their positions, and multiplies their
            // step counts. For example, parameters with 2 and 3 steps give _simCount = 3 * 4 = 12
            // rows.
            _fullFactorialIndices = new int[_regressionParams.Count];
            _simCount = 1;
            _fullFactorialCount = 0;
            for (int i = 0; i < _regressionParams.Count; i++)
            {
                if (_regressionParams[i].FullFactorial)
                {
                    _simCount *= _regressionParams[i].NumberSteps + 1;
                    _fullFactorialIndices[_fullFactorialCount] = i;
                    _fullFactorialCount++;
                }
            }
            // A case that needs more full-factorial parameters than are defined fails before any
            // arrays are allocated.
            if (_fullFactorialCount < _simulationCase.MinFullFactorialCount)
            {
                log.Log(MessageType.Warning, Properties.Resources.InsufficientParameters);
                return false;
            }

            _inputs = new double[_simCount, _regressionParams.Count];
            _params = new double[_regressionParams.Count];
            int runIndex = 0;
            // After this call each cell holds a step index. The loops below replace it with a
            // value in solver units.
            SetFactorials(0, ref runIndex);
            for (int i = 0; i < _simCount; i++)
            {
                for (int j = 0; j < _regressionParams.Count; j++)
                {
                    if (string.IsNullOrEmpty(_regressionParams[j].UserFunction))
                    {
                        // A parameter with no steps takes its MinValue in every row. Otherwise
                        // step s maps linearly: with Min 800, Max 840 and 4 steps, step 1 gives
                        // 800 + 1 * 40 / 4 = 810.
                        if (_regressionParams[j].NumberSteps == 0)
                        {
                            _inputs[i, j] = Convert.ToSingle(_regressionParams[j].MinValue);
                        }
                        else
                        {
                            _inputs[i, j] = Convert.ToSingle(_regressionParams[j].MinValue + (_inputs[i, j] * (_regressionParams[j].MaxValue - _regressionParams[j].MinValue) / _regressionParams[j].NumberSteps));
                        }
                        // The FLOWR parameter is converted to solver units and then divided by the
                        // furnace's coil count, so each row gives a per-coil value.
                        if (_regressionParams[j].Key == "FLOWR")
                        {
                            _inputs[i, j] = Convert.ToSingle((_regressionParams[j].UnitSet.Spyro.External(_inputs[i,j]))/furnaceType.NumberOfCoils);
                        }
                        else
                        {
                            _inputs[i, j] = Convert.ToSingle(_regressionParams[j].UnitSet.Spyro.External(_inputs[i, j]));
                        }
                    }
                }
                for (int functionParamIndex = 0; functionParamIndex < _regressionParams.Count; functionParamIndex++)
                {//order of parameter evaluation may be important, if it's done as a separate loop an exception could have been thrown if a param which was user function or upper/lower bound of for loop was calced before its dependency
                    if (string.IsNullOrEmpty(_regressionParams[functionParamIndex].UserFunction)) continue;
                    // The shared Arithmetic instance evaluates the parameter's expression for row
                    // i. CallbackData carries the row index to ArithmeticValue. The result is read
                    // in display units, converted to internal units, then to solver units.
                    Function.Equation = _regressionParams[functionParamIndex].UserFunction;
                    Function.CallbackData = i;
                    try
                    {
                        _inputs[i, functionParamIndex] = Convert.ToSingle(_regressionParams[functionParamIndex].UnitSet.Spyro.External(
                            _regressionParams[functionParamIndex].UnitSet.Display.Internal(Function.Value)));
                    }
                    catch (Exception Exc)
                    {
                        // A failing expression logs the parameter key, the expression, and every
                        // other parameter's value in that row. BuildArrays then returns false,
                        // which RunSimulation reports as INPUT_ARRAY_FAIL.
                        log.Log(MessageType.Warning, String.Format(CultureInfo.CurrentCulture, Properties.Resources.ParameterFunctionFail,
                                                                        Exc.Message, _regressionParams[functionParamIndex].Key, _regressionParams[functionParamIndex].UserFunction));
                        StringBuilder paramSB = new StringBuilder(Properties.Resources.InputParameterValues);
                        for (int k = 0; k < _regressionParams.Count; k++)
                        {
                            if (k != functionParamIndex)
                            {
                                if (k > 0) paramSB = paramSB.Append(", ");
                                paramSB = paramSB.Append(String.Format(CultureInfo.CurrentCulture, "{0} = {1}", _regressionParams[k].Key, _inputs[i, k]));
                            }
                        }
                        paramSB = paramSB.Append(".");
                        log.Log(MessageType.Information, paramSB.ToString());
                        return false;
                    }
                }
            }
            // Holds the first 300 solver outputs as a zero-based copy of the solver's one-based
            // Output array. It is refilled after each run.
            _outputs = new double[300];
            return true;
        }

        /// <summary>
        /// Created on first use of Function and reused for every expression evaluation. Each use
        /// sets Equation and CallbackData before reading Value.
        /// </summary>
        private Arithmetic _function;
        internal Arithmetic Function
        {
            get
            {
                if (_function == null)
                {
                    _function = new Arithmetic();
                    // Hooks name checking and value lookup back to this instance, so expressions
                    // can refer to regression parameter keys and to HCRatio.
                    _function.OnCheck = new Arithmetic.ArithmeticCheckDelegate(this.ArithmeticCheck);
                    _function.OnValue = new Arithmetic.ArithmeticValueDelegate(this.ArithmeticValue);
                }
                return _function;
            }
        }

        /// <summary>
        /// Resolves a variable name used in an expression. Only names with no arguments are
        /// accepted. A parameter key returns its position in _regressionParams, and "HCRatio"
        /// returns _regressionParams.Count as a sentinel. Any other name, or any name used with
        /// arguments, returns false with checkData -1.
        /// </summary>
        public bool ArithmeticCheck(object callbackData, string name, int noParam, out object checkData)
        {
            if (noParam == 0)
            {
                for (int i = 0; i < _regressionParams.Count; i++)
                {
                    if (name == _regressionParams[i].Key)
                    {
                        checkData = i;
                        return true;
                    }
                }
                if (name == "HCRatio")
                {
                    checkData = _regressionParams.Count;
                    return true;
                }
            }
            checkData = -1;
            return false;
        }
        /// <summary>
        /// Returns a parameter's value for the run given in callbackData, converted from Spyro
        /// units to display units, or the feed's hydrogen-to-carbon ratio for the sentinel index.
        /// This reads _inputs as filled so far, so a function can use the plain parameters and the
        /// derived ones to its left in the row.
        /// </summary>
        public bool ArithmeticValue(object callbackData, object checkData, object[] parameters, out object result)
        {
            // The row number comes from Function.CallbackData and the parameter number from
            // ArithmeticCheck.
            int simNumber = (int)callbackData;
            int paramNumber = (int)checkData;
            if (simNumber > -1 && simNumber < _simCount && paramNumber > -1 && paramNumber < _regressionParams.Count)
            {
                UnitSet unitSet = _regressionParams[paramNumber].UnitSet;
                // Cells hold solver units, so the value is converted to internal units and then to
                // display units. This matches the units in which the expression result is read
                // back.
                result = unitSet.Display.External(unitSet.Spyro.Internal(_inputs[simNumber, paramNumber]));
                return true;
            }
            if (paramNumber == _regressionParams.Count)
            {
                // Reads _fullAnalysis, which RunSimulation copies from the feedstock before
                // BuildArrays runs, so the ratio belongs to the current feedstock.
                result = _fullAnalysis.HydrogenCarbonRatio;
                return true;
            }
            result = null;
            return false;
        }
        /// <summary>
        /// Carries out a Spyro simulation and updates the progress.
        /// </summary>
        /// <param name="log">Message log.</param>
        /// <param name="simulationCase">Simulation case configuration.</param>
        /// <param name="feedstock">Feedstock.</param>
        /// <param name="updateProgress">Progress updating <see cref="UpdateProgress">delegate</see>.</param>
        /// <param name="writer">XmlWriter.</param>
        /// <returns>Boolean indicating success.</returns>
        private bool RunSimulation(IMessage                     log,
                                   SimulationCase               simulationCase,
                                   SRFeedstock                     feedstock,
                                   UpdateProgress     updateProgress,
                                   XmlWriter                    writer)
        {
            // All case settings are read once up front. The initial radiant wall temperature is
            // converted to solver units here.
            FurnaceType fType = simulationCase.FurnaceType;
            BindingList<SimulationParam> simulationParameters = simulationCase.SimulationParameters;
            bool removeIgnoredComponents = simulationCase.RemoveIgnoredComponents;
            SpyroConvergence convergence = simulationCase.Convergence;
            double tolerance = simulationCase.Tolerance;
            int integrationSteps = simulationCase.IntegrationSteps;
            double radiantWallTemperature = Units.Temperature.Spyro.External(simulationCase.InitialRadiantWallTemperature);
            double maximumConversionError = simulationCase.MaximumConversionError;
            TimeSpan timeout = simulationCase.Timeout;
            bool skipFeedstocks = simulationCase.SkipFeedstocks;
            double skipThreshold = (double)simulationCase.SkipThreshold;

            bool userCancel = false;

            // The progress delegate gets the current step, the total steps, the feedstock and run
            // counts, and the fail and skip counts. A return of true means cancel. The total
            // doubles when perturbation adds a second pass over all rows.
            if (updateProgress != null)
            {
                userCancel = updateProgress(0,(simulationCase.PerturbFeedstocks ? 2 * _simCount : _simCount),
                                            feedstock.Name,_runCount, _runIndex,
                                            _failCount, _skippedFSCount,
                                            string.Empty);
            }
            if (userCancel)
            {
                _lastResultMsg = Properties.Resources.UserCancelled;
                _lastResultCode = USER_CANCEL;
                _lastResult = SpyroResult.Error;
                log.Log(MessageType.Error, _lastResultMsg);
                return false;
            }
            log.Log(MessageType.SuccessfulMessage, String.Format(CultureInfo.CurrentCulture, Properties.Resources.Running, fType.Name, feedstock.TypeName, feedstock.Name));
            // BuildArrays and the Arithmetic callbacks read these two fields, so they must be set
            // before BuildArrays runs.
            _simulationCase = simulationCase;
            _regressionParams = simulationParameters;

            // A feedstock whose PINA conversion fails is not run on a stale full analysis; one
            // without a PINA analysis to convert runs on its full analysis.
            if (feedstock.CharacterisationType == CharacterisationType.Pina && !RunPinaToFullConversion(log, feedstock) && feedstock.PinaAnalysis.Type != PinaType.Invalid)
            {
                // This return and the cancel return above happen before simulationResult is
                // opened, so nothing is written for this feedstock.
                return false;
            }
            // The PINA conversion sets inputs of its own, which the cracking inputs below do not
            // all overwrite, so they are cleared first.
            _spyro.Clear();

            // Works on a copy, so normalising, removing ignored components and perturbing never
            // alter the feedstock's own analysis.
            _fullAnalysis = new FullCharacterisation();
            _fullAnalysis.CopyFrom(feedstock.FullAnalysis);
            double percentIgnored = _fullAnalysis.PercentIgnored;

            // Opened here and closed by the outer finally with WriteEndElement and Flush. Every
            // later return, including errors, leaves the element balanced.
            writer.WriteStartElement("simulationResult");
            writer.WriteAttributeString("furnaceType", fType.Name);
            writer.WriteAttributeString("feedstockName", feedstock.Name);
            string feedstockType = feedstock.TypeName;
            if (feedstockType == null)
            {
                feedstockType = "Blend";
            }
            writer.WriteAttributeString("feedstockType", feedstockType);
            try
            {
                string severityString;
                string severityMessage;
                // Only when ignored components are removed and skipping is enabled: a feedstock
                // with more ignored share than the threshold gets a simulationResult holding only
                // attributes. It counts as skipped with a Warning, and the method still returns
                // true so the case goes on. For example, 12 percent ignored with a threshold of 10
                // is skipped.
                if (removeIgnoredComponents && skipFeedstocks && (percentIgnored > skipThreshold))
                {
                    severityString = "Error";
                    severityMessage = string.Format(CultureInfo.InvariantCulture, Properties.Resources.FeedstockIgnoredComponentsSkipped, percentIgnored, skipThreshold, FEEDSTOCK_SKIPPED);
                    log.Log(MessageType.Error, severityMessage);
                    _lastResultMsg = severityMessage;
                    _lastResultCode = FEEDSTOCK_SKIPPED;
                    _lastResult = SpyroResult.Warning;
                    _skippedFSCount++;

                    writer.WriteAttributeString("feedstockProcessed", severityString);
                    writer.WriteAttributeString("feedstockProcessedDescription", severityMessage);
                    writer.WriteAttributeString("runTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("runBy", Environment.UserName);
                    writer.WriteAttributeString("runOn", Environment.MachineName);
                }
                else
                {                
                    severityString = "OK";
                    severityMessage = "OK [0]";

                    writer.WriteAttributeString("feedstockProcessed", severityString);
                    writer.WriteAttributeString("feedstockProcessedDescription", severityMessage);
                    writer.WriteAttributeString("runTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("runBy", Environment.UserName);
                    writer.WriteAttributeString("runOn", Environment.MachineName);
    
                    // Input rows are built per feedstock because user functions can read HCRatio
                    // and partial factors depend on _runIndex.
                    if (!BuildArrays(log, fType))
                    {
                        _lastResultMsg = Properties.Resources.SimulationInputFailed;
                        _lastResultCode = INPUT_ARRAY_FAIL;
                        _lastResult = SpyroResult.Error;
                        log.Log(MessageType.Warning, _lastResultMsg);
                        return false;
                    }

                    // A feedstock that is run despite ignored components still gets its ignored
                    // share logged.
                    if (percentIgnored > 0.0)
                    {
                        log.Log(MessageType.Error, String.Format(CultureInfo.InvariantCulture, Properties.Resources.FeedstockIgnoredComponents, percentIgnored));
                    }

                    // CalcMode 1 and UnitNumber are set on every cracking run, whatever the
                    // out-of-process setting.
                    _spyro.Timeout = timeout;
                    SetSpyroInput("CalcMode", 1);
                    SetSpyroInput("UnitNumber", 99);
                    string spyroType = ECSupport.SpyroType;
                    if (spyroType == "SPSL")
                    {
                        // SPSL Geometry name excludes the .spsl extension.
                        _spyro.GeometryFilename = Path.GetFileNameWithoutExtension(ECSupport.SPSLGeometries[fType.SpyroId - 1].Filename);
                    }
                    else
                    {
                        // SpyroId is one-based: SPSL mode uses it to index the geometry list at
                        // SpyroId - 1, and other modes send it directly as GID.
                        SetSpyroInput("GID", fType.SpyroId);
                    }
                    SetSpyroInput("TOLER", tolerance);
                    SetSpyroInput("PConvType", (simulationCase.UseOutletPressure ? 1 : 0));
                    SetSpyroInput("NSTEP", integrationSteps);
                    // The convergence mode is sent as a code. A mode that matches neither case
                    // leaves CONOP at its cleared value.
                    switch (convergence)
                    {
                        case SpyroConvergence.Severity:
                            SetSpyroInput("CONOP", -2);
                            break;
                        case SpyroConvergence.Temperature:
                            SetSpyroInput("CONOP", -1);
                            break;
                    }
                    SetSpyroInput("RadWTemp", radiantWallTemperature);
                    // Adjustment parameters are written directly by solver index at their minimum
                    // value, converted to solver units. They stay fixed for every row and pass.
                    foreach(SimulationParam param in _simulationCase.AdjustmentParameters)
                    {
                        _spyro.Input[param.SpyroIndex] = Convert.ToSingle(param.UnitSet.Spyro.External(param.MinValue));
                    }

                    string resultSeverity = string.Empty;
                    Exception lastException = null;
                    // Pass 0 runs the feedstock as given. Pass 1 runs only when PerturbFeedstocks
                    // is set and repeats every row with perturbed compositions.
                    for (int fsType = 0; fsType < 2; fsType++)
                    {
                        if ((fsType == 1) && (!simulationCase.PerturbFeedstocks))
                        {
                            continue;
                        }
                        double max1 = 0.0;
                        double max2 = 0.0;
                        ComponentEntry cEntry1 = null, cEntry2 = null;
                        if (fsType == 0)
                        {
                            // In pass 0 the composition is normalised and written once, and stays
                            // the same for every row. Pass 1 rewrites it on each step instead.
                            _fullAnalysis.Normalise(removeIgnoredComponents);
                            foreach(ComponentEntry cEntry in _fullAnalysis.Composition)
                            {
                                _spyro.Input[cEntry.InputIndex] = Convert.ToSingle(cEntry.ComponentFraction);
                            }
                        }
                        else
                        {                            
                            // Finds the two largest fractions in one scan. For fractions 40, 30
                            // and 20, cEntry1 is 40 and cEntry2 is 30. A value equal to the
                            // current largest goes into second place instead.
                            foreach(ComponentEntry cEntry in _fullAnalysis.Composition)
                            {
                                if (cEntry.ComponentFraction > max1)
                                {
                                    max2 = max1;
                                    cEntry2 = cEntry1;
                                    max1 = cEntry.ComponentFraction;
                                    cEntry1 = cEntry;
                                }
                                else if (cEntry.ComponentFraction > max2)
                                {
                                    max2 = cEntry.ComponentFraction;
                                    cEntry2 = cEntry;
                                }
                            }
                            log.Log(MessageType.Information,
                                String.Format(CultureInfo.CurrentCulture, Properties.Resources.PerturbFeedstock,
                                cEntry1 != null ? cEntry1.Component : "NULL", max1,
                                cEntry2 != null ? cEntry2.Component : "NULL", max2,
                                feedstock.Name));
                        }
                        // Run Spyro
                        double perturbAmount = 0.15;
                        // Copies the perturbation settings into locals for this pass.
                        bool perturbMinor = _perturbMinor;
                        bool perturbAll = _perturbAll;
                        double componentLimit = _minorComponentLimit;
                        int countLimit = _componentCountLimit;

                        int perturbComponent = 0;
                        double oldFraction = double.NaN;
                        // Counts how often each component has been perturbed in this pass. The
                        // parity of the count makes a component alternate between +15% and -15%.
                        int[] perturbCount = new int[128];
                        for (int step = 0; step < _simCount; step++) 
                        {
                            // The largest component alternates +15%/-15% on each step. The second
                            // uses (step + step%2) % 4, giving +, -, -, + for steps 0 to 3. Over
                            // four steps the pair covers (+,+), (-,-), (+,-) and (-,+). The base
                            // values max1 and max2 come from before any normalisation.
                            if (fsType == 1 && cEntry1 != null)
                            {
                                if (step % 2 == 0)
                                {
                                    cEntry1.ComponentFraction = 1.15 * max1;
                                }
                                else
                                {
                                    cEntry1.ComponentFraction = 0.85 * max1;
                                }
                                if (cEntry2 != null)
                                {
                                    if ((step + (step % 2)) % 4 == 0)
                                    {
                                        cEntry2.ComponentFraction = 1.15 * max2;
                                    }
                                    else
                                    {
                                        cEntry2.ComponentFraction = 0.85 * max2;
                                    }
                                }
                                if (perturbMinor)
                                {//This one will work on the minors as they are on/off as true/false each alternate loop of cEntry1 as true/false
                                    int oldPerturbComponent = perturbComponent;
                                    if (!perturbAll)
                                    {
                                        // Skips components whose fraction is above the limit or
                                        // zero, and components present in more feedstocks than the
                                        // count limit. It wraps past index 127. A full lap with no
                                        // candidate sets -1, so this step has no minor
                                        // perturbation.
                                        while ((_fullAnalysis.Composition[perturbComponent].ComponentFraction > componentLimit || _fullAnalysis.Composition[perturbComponent].ComponentFraction == 0.0) //not fulfilling perturb requirement - component larger than max allowed than component qualifies, if component is 0.0 it cannot be a viable alternative
                                            || (countLimit > 0 && _componentCount[perturbComponent] > countLimit)) //limit to how many times one component should be done
                                        {                                            
                                            perturbComponent += 1;
                                            if (perturbComponent == 128) perturbComponent = 0;
                                            if (oldPerturbComponent == perturbComponent)
                                            {
                                                perturbComponent = -1;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In the all-components mode, zero fractions are allowed
                                        // as long as some feedstock or blend in the case contains
                                        // the component, that is, its maximum is above zero. The
                                        // fraction limit and count limit still apply.
                                        while ((_fullAnalysis.Composition[perturbComponent].ComponentFraction > componentLimit) || //not fulfilling perturb requirement - component larger than max allowed than component qualifies
                                             (_componentMaxima[perturbComponent] <= 0.0 || (countLimit > 0 && _componentCount[perturbComponent] > countLimit)))
                                        {
                                            perturbComponent += 1;
                                            if (perturbComponent == 128) perturbComponent = 0;
                                            if (oldPerturbComponent == perturbComponent)
                                            {
                                                perturbComponent = -1;
                                                break;
                                            }
                                        }
                                    }
                                    // CompositionIndex is one-based, hence the -1 when comparing
                                    // it with the zero-based search position.
                                    if (perturbComponent >= 0 &&                                                                                                       //finished search for components, no suitable minor found - skip perturbation this loop
                                       (perturbComponent != cEntry1.CompositionIndex - 1) &&                                                                             //dont perturb on minor component already perturbed in major loop
                                       !(cEntry2 != null && perturbComponent == cEntry2.CompositionIndex - 1))                                                           //dont perturb on minor component already perturbed in major loop
                                    {
                                        oldFraction = _fullAnalysis.Composition[perturbComponent].ComponentFraction;
                                        if (oldFraction <= 0.0)
                                        {//if the perturbation results in an unacceptable result re-calc starting with the maxima seen for the component across all feedstocks
                                            // A component absent from this feedstock starts from
                                            // the case maximum on even steps and half of it on odd
                                            // steps. For example, a maximum of 0.4 gives 0.4 or
                                            // 0.2.
                                            _fullAnalysis.Composition[perturbComponent].ComponentFraction = _componentMaxima[perturbComponent] / ((step % 2) + 1);
                                        }
                                        else if (perturbCount[perturbComponent] % 2 == 0)
                                        {
                                            _fullAnalysis.Composition[perturbComponent].ComponentFraction = (1 + perturbAmount) * oldFraction;
                                        }
                                        else
                                        {
                                            _fullAnalysis.Composition[perturbComponent].ComponentFraction = (1 - perturbAmount) * oldFraction;
                                        }
                                        // The result never goes above the largest fraction seen
                                        // for that component in the case. For example, 0.2 raised
                                        // by 15% to 0.23 is capped at 0.22 when that is the
                                        // maximum.
                                        _fullAnalysis.Composition[perturbComponent].ComponentFraction = Math.Min(_componentMaxima[perturbComponent], _fullAnalysis.Composition[perturbComponent].ComponentFraction);
                                        log.Log(MessageType.Information,
                                            String.Format(CultureInfo.CurrentCulture, "Perturbing minor component '{0}' from {1:G4} to {2:G4}", _fullAnalysis.Composition[perturbComponent].Component,
                                            oldFraction, _fullAnalysis.Composition[perturbComponent].ComponentFraction));
                                    }
                                    else
                                    {
                                        oldFraction = double.NaN;
                                    }
                                }

                                // Normalisation absorbs the perturbed amounts, so the values
                                // written to the solver always add up on the analysis's usual
                                // basis.
                                _fullAnalysis.Normalise(removeIgnoredComponents);
                                foreach(ComponentEntry cEntry in _fullAnalysis.Composition)
                                {
                                    _spyro.Input[cEntry.InputIndex] = Convert.ToSingle(cEntry.ComponentFraction);
                                }
                                // The minor component's fraction goes back to its value from
                                // before perturbation and normalisation. The next step then
                                // perturbs from the feedstock's own level, not from an accumulated
                                // one.
                                if (!double.IsNaN(oldFraction))
                                {
                                    perturbCount[perturbComponent]++;
                                    _fullAnalysis.Composition[perturbComponent].ComponentFraction = oldFraction;
                                }
                                if (perturbMinor)
                                {                                    
                                    // Moving past the component just used makes successive steps
                                    // rotate through different minors, not the same one.
                                    perturbComponent += 1;
                                    if (perturbComponent == 128) perturbComponent = 0;
                                }
                            }

                            for (int param = 0; param < _regressionParams.Count; param++)
                            {
                                if (_regressionParams[param].IsRanged)
                                {
                                    // A ranged parameter writes the same value to every solver
                                    // input from SpyroIndex to EndSpyroIndex, both included.
                                    for (int i = _regressionParams[param].SpyroIndex; i <= _regressionParams[param].EndSpyroIndex; i++)
                                    {
                                        _spyro.Input[i] = _inputs[step, param];
                                    }
                                }
                                else
                                {
                                    _spyro.Input[_regressionParams[param].SpyroIndex] = _inputs[step, param];
                                }
                            }

                            try
                            {
                                // Allows up to _retryCount + 1 attempts. Only an all-zero result
                                // loops again. Any other outcome, good or bad, breaks after one
                                // attempt. With the default of 4 retries, a run that keeps
                                // returning zeros is tried five times, one second apart.
                                for (int j = 0; j < _retryCount + 1; j++)
                                {
                                    if (j > 0)
                                    {
                                        // Later attempts log the previous attempt's message and
                                        // its attempt number, and echo the solver log file.
                                        log.Log(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.SimulationRetryAttempt, 
                                            _lastResultMsg,j));
                                        EchoSpyroLog(log);
                                    }
                                    // Cracking runs always pass true to Run, whereas the
                                    // conversion passes its configurable flag.
                                    _spyro.Run(true);

                                    if (_spyro.IsError)
                                    {
                                        _lastResult = SpyroResult.Error;
                                        resultSeverity = "Error";
                                    }
                                    else if (_spyro.IsWarning)
                                    {
                                        _lastResult = SpyroResult.Warning;
                                        resultSeverity = "Warning";
                                    }
                                    else
                                    {
                                        _lastResult = SpyroResult.Ok;
                                        resultSeverity = "OK";
                                    }

                                    _lastResultMsg = _spyro.ReturnMessage;
                                    _lastResultCode = _spyro.ReturnCode;
                                    if (!_spyro.IsError)
                                    {
                                        bool allZeros = true;
                                        // Copies the first 300 outputs from the solver's one-based
                                        // array into the zero-based _outputs. NaN is stored as
                                        // -1.0 and marks the run as an error. A negative value is
                                        // an error naming its output key. If several values are
                                        // bad, the last one scanned sets the message.
                                        for (int param = 0; param < 300; param++)
                                        {
                                            _outputs[param] = _spyro.Output[param + 1];
                                            if (double.IsNaN(_outputs[param]))
                                            {
                                                _outputs[param] = -1.0;
                                                // if it is -ve it is not an error but nothing is generated for it
                                                resultSeverity = "Error";
                                                _lastResultMsg = Properties.Resources.NanDetected;
                                                _lastResultCode = NAN_RESULT;
                                                _lastResult = SpyroResult.Error;
                                                allZeros = false;
                                            }
                                            else if (_outputs[param] < 0.0)
                                            {
                                                resultSeverity = "Error";
                                                _lastResultMsg = String.Format(CultureInfo.CurrentCulture, Properties.Resources.UnexpectedNegative, ECSupport.GetIOKeyByValue(_outputList, param + 1), _outputs[param]);
                                                _lastResultCode = NEG_RESULT;
                                                _lastResult = SpyroResult.Error;
                                                allZeros = false;
                                            }
                                            else if (_outputs[param] > 0.0)
                                            {
                                                allZeros = false;
                                            }
                                        }
                                        // Only a result where every output is exactly zero, with
                                        // none NaN or negative, gets ALL_ZERO_RESULT. This is the
                                        // one code that triggers a retry.
                                        if (allZeros)
                                        {
                                            resultSeverity = "Error";
                                            _lastResultMsg = Properties.Resources.AllZeroResult;
                                            _lastResultCode = ALL_ZERO_RESULT;
                                            _lastResult = SpyroResult.Error;
                                        }

                                        // Check convergence was met (if required).
                                        double conval = GetSpyroInput("CONVAL");
                                        // The convergence check runs only when no earlier error
                                        // was found and a positive CONVAL target was sent.
                                        if (_lastResult != SpyroResult.Error && conval > 0)
                                        {
                                            switch (convergence)
                                            {
                                                case SpyroConvergence.Severity:
                                                    double pe = GetSpyroOutput("C2H4");
                                                    double pr = GetSpyroOutput("C3H6");
                                                    // Severity mode compares the propylene-to-ethylene
                                                    // yield ratio with the target, as a relative error
                                                    // against a percent tolerance. For example, a target
                                                    // of 0.5, yields 30 and 16 (ratio 0.533) give a 6.7%
                                                    // error, which fails a 5% tolerance. The check is
                                                    // skipped when the ethylene yield is zero.
                                                    if (pe > 0.0 && Math.Abs(pr / pe - conval) / conval > maximumConversionError / 100.0)
                                                    {
                                                        resultSeverity = "Error";
                                                        _lastResultMsg = Properties.Resources.PEConvergenceNotMet;
                                                        _lastResultCode = PE_CONV_FAIL;
                                                        _lastResult = SpyroResult.Error;
                                                    };
                                                    break;
                                                case SpyroConvergence.Temperature:
                                                    double cot = GetSpyroOutput("COTemp");
                                                    // Temperature mode compares the coil outlet
                                                    // temperature output with the target in the same
                                                    // relative way.
                                                    if (Math.Abs(cot - conval) / conval > maximumConversionError / 100.0)
                                                    {
                                                        resultSeverity = "Error";
                                                        _lastResultMsg = Properties.Resources.COTConvergenceNotMet;
                                                        _lastResultCode = COT_CONV_FAIL;
                                                        _lastResult = SpyroResult.Error;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    // Clears the exception memory after an attempt that returned
                                    // normally. Only exceptions with no successful run between
                                    // them are treated as successive.
                                    lastException = null;

                                    // Wait before retrying, if no valid result
                                    if (_lastResultCode != ALL_ZERO_RESULT)
                                    {
                                        break;
                                    }
                                    Thread.Sleep(1000); // One second
                                }
                            }
                            catch(Exception exc)
                            {
                                // The exception ends all attempts for this row and marks it as an
                                // error, and the loop moves on to the next row. If the previous
                                // exception (from the last row that threw with no success since)
                                // had the same message, the whole feedstock is abandoned with
                                // SUCCESSIVE_EXCEPTION_THROWN.
                                resultSeverity = "Error";
                                _lastResultMsg = exc.Message;
                                _lastResultCode = EXCEPTION_THROWN;
                                _lastResult = SpyroResult.Error;
                                log.Log(MessageType.Warning, _lastResultMsg);     
                                if (lastException != null)
                                {
                                    if (exc.Message == lastException.Message)
                                    {
                                        _lastResultMsg = String.Format(CultureInfo.CurrentCulture, Properties.Resources.SuccessiveExceptions, exc.Message);
                                        _lastResultCode = SUCCESSIVE_EXCEPTION_THROWN;
                                        _lastResult = SpyroResult.Error;
                                        log.Log(MessageType.Warning, _lastResultMsg);
                                        EchoSpyroLog(log);
                                        return false;
                                    }
                                }
                                lastException = exc;
                            }

                            // _failCount adds up failed rows across all feedstocks of the case and
                            // is reported through progress.
                            if (_lastResult == SpyroResult.Error)
                            {
                                _failCount++;
                            }

                            string resultMessage = String.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _lastResultMsg, _lastResultCode.ToString(CultureInfo.CurrentCulture));
                            if (_lastResult == SpyroResult.Error)
                            {
                                log.Log(MessageType.Error, resultMessage);
                                EchoSpyroLog(log);
                            }

                            if (updateProgress != null)
                            {
                                // Progress counts steps across both passes. With 9 rows, pass 1
                                // step 0 reports 10 of 18.
                                userCancel = updateProgress(step + (fsType * _simCount) + 1,
                                                            (simulationCase.PerturbFeedstocks ? 2 * _simCount : _simCount),
                                                            feedstock.Name, _runCount, _runIndex,
                                                            _failCount, _skippedFSCount, 
                                                            _lastResultMsg);
                            }
                            if (userCancel)
                            {
                                _lastResultMsg = Properties.Resources.UserCancelled;
                                _lastResultCode = USER_CANCEL;
                                _lastResult = SpyroResult.Error;
                                log.Log(MessageType.Error, _lastResultMsg);
                                return false;
                            }

                            // One spyroRun element is written per row, failed or not, with its
                            // severity and the message with its code.
                            writer.WriteStartElement("spyroRun");
                            writer.WriteAttributeString("result", resultSeverity);
                            writer.WriteAttributeString("resultDescription", resultMessage);

                            try
                            {
                                writer.WriteStartElement("inputs");
                                try
                                {
                                    writer.WriteStartElement("operatingParameters");
                                    try
                                    {
                                        for (int param = 0; param < _regressionParams.Count; param++)
                                        {
                                            // Each regression parameter is written back in
                                            // internal units, keyed by its parameter key.
                                            writer.WriteAttributeString(_regressionParams[param].Key, _regressionParams[param].UnitSet.Spyro.Internal(_inputs[step, param]).ToString(CultureInfo.InvariantCulture));
                                        }
                                        writer.WriteAttributeString("HCRatio", _fullAnalysis.HydrogenCarbonRatio.ToString(CultureInfo.InvariantCulture));
                                        // Calculated input values come from the outputs, so they
                                        // are written only for rows that did not fail.
                                        if (resultSeverity != "Error")
                                        {
                                            foreach(SpyroIOParam spycInput in ECSupport.CalcParamsList)
                                            {
                                                if (spycInput.ParamType == ParamType.Input)
                                                {
                                                    double param;
                                                    switch(spycInput.IndexType)
                                                    {
                                                        // Max takes the largest value over the one-based
                                                        // index range SpyroIndex to EndSpyroIndex, both ends
                                                        // included. The loop reads zero-based positions
                                                        // SpyroIndex to EndSpyroIndex - 1.
                                                        case IndexType.Max:
                                                            param = _outputs[spycInput.SpyroIndex - 1];
                                                            for (int i = spycInput.SpyroIndex; i < spycInput.EndSpyroIndex; i++)
                                                            {
                                                                param = Math.Max(_outputs[i], param);
                                                            }
                                                            break;
                                                        case IndexType.Ratio:
                                                             // A ratio with a zero denominator is written as 0
                                                             // instead of dividing by zero.
                                                             if (_outputs[spycInput.EndSpyroIndex - 1] == 0.0)
                                                             {
                                                                 param = 0.0;
                                                             }
                                                             else
                                                             {
                                                                 param = _outputs[spycInput.SpyroIndex - 1] / _outputs[spycInput.EndSpyroIndex - 1];
                                                             }
                                                             break;
                                                        case IndexType.Subtraction:
                                                            param = _outputs[spycInput.SpyroIndex - 1] - _outputs[spycInput.EndSpyroIndex - 1];
                                                            break;
                                                        default:
                                                            param = _outputs[spycInput.SpyroIndex - 1];
                                                            break;
                                                    }
                                                    writer.WriteAttributeString(spycInput.Key, spycInput.UnitSet.Spyro.Internal(param).ToString("G7", CultureInfo.InvariantCulture));
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        writer.WriteEndElement();
                                    }
                                    writer.WriteStartElement("fullAnalysis");
                                    try
                                    {
                                        foreach(ComponentEntry cEntry in _fullAnalysis.Composition)
                                        {
                                            // The composition is taken from the solver's input
                                            // array, so it shows the normalised and perturbed
                                            // single-precision values actually run, not the stored
                                            // analysis.
                                            writer.WriteAttributeString(cEntry.Component, _spyro.Input[cEntry.InputIndex].ToString("G7", CultureInfo.InvariantCulture));
                                        }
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

                                // Outputs and performance parameters are written only for rows
                                // that did not fail. Failed rows keep just their inputs.
                                if (resultSeverity != "Error")
                                {
                                    writer.WriteStartElement("outputs");
                                    try
                                    {
                                        writer.WriteStartElement("fullAnalysis");
                                        try
                                        {
                                            foreach(ComponentEntry cEntry in _fullAnalysis.Composition)
                                            {
                                                // OutputIndex is one-based, hence the -1 into the
                                                // zero-based _outputs array.
                                                writer.WriteAttributeString(cEntry.Component, _outputs[cEntry.OutputIndex - 1].ToString("G7", CultureInfo.InvariantCulture));
                                            }
                                        }
                                        finally
                                        {
                                            writer.WriteEndElement();
                                        }
                                        writer.WriteStartElement("performanceParameters");
                                        try
                                        {
                                            foreach(SpyroIOParam spycOutput in _outputList)
                                            {
                                                if (spycOutput.ParamType == ParamType.Output)
                                                {
                                                    double param;
                                                    switch(spycOutput.IndexType)
                                                    {
                                                        case IndexType.Max:
                                                            param = _outputs[spycOutput.SpyroIndex - 1];
                                                            for (int i = spycOutput.SpyroIndex; i < spycOutput.EndSpyroIndex; i++)
                                                            {
                                                                param = Math.Max(_outputs[i], param);
                                                            }
                                                            break;
                                                        case IndexType.Ratio:
                                                            if (_outputs[spycOutput.EndSpyroIndex - 1] == 0.0)
                                                            {
                                                                param = 0.0;
                                                            }
                                                            else
                                                            {
                                                                param = _outputs[spycOutput.SpyroIndex - 1] / _outputs[spycOutput.EndSpyroIndex - 1];
                                                            }
                                                            break;
                                                         case IndexType.Subtraction:
                                                            param = _outputs[spycOutput.SpyroIndex - 1] - _outputs[spycOutput.EndSpyroIndex - 1];
                                                            break;
                                                        default:
                                                            param = _outputs[spycOutput.SpyroIndex - 1];
                                                            break;
                                                    }
                                                    // Each output is converted from solver units to
                                                    // internal units and written with seven significant
                                                    // digits, so the file reads the same in every
                                                    // locale.
                                                    writer.WriteAttributeString(spycOutput.Key, spycOutput.UnitSet.Spyro.Internal(param).ToString("G7", CultureInfo.InvariantCulture));
                                                }
                                            }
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
                                // Each nested try/finally closes the element it opened, so an
                                // exception while writing attributes still leaves the XML
                                // balanced.
                                writer.WriteEndElement();
                            }
                        }
                    }
                }
                // Returns true even when individual rows failed. Failed rows are counted in
                // _failCount and marked in the XML. Only cancellation, input-building failures and
                // repeated exceptions return false.
                return true;
            }
            finally
            {
                // Closes simulationResult and flushes after each feedstock, so finished results
                // reach the output even if a later feedstock fails.
                writer.WriteEndElement();
                writer.Flush();
            }
        }

        /// <summary>
        /// Running counter shared by GetFactorialSum's recursion. PartFactorialSum resets it for
        /// each lookup.
        /// </summary>
        private int _sumFactorialIndex;
        private int _fullFactorialCount;
        private int[] _fullFactorialIndices;
        /// <summary>
        /// Number of input rows per pass, set by BuildArrays. Progress totals use it, including the
        /// final report in DoSimulation.
        /// </summary>
        private int _simCount;
        /// <summary>
        /// Input table of rows by parameters. After BuildArrays each cell holds a value in solver
        /// units.
        /// </summary>
        private double[,] _inputs;
        private double[] _outputs;
        private double[] _params;
        private BindingList<SimulationParam> _regressionParams;
        private FullCharacterisation _fullAnalysis;
        /// <summary>
        /// Total feedstock and blend runs expected in the case. It is computed up front for
        /// progress reporting.
        /// </summary>
        private int _runCount = 0;
        /// <summary>
        /// One-based position of the feedstock currently running. It also shifts the
        /// partial-factorial steps, so each feedstock gets a different partial pattern.
        /// </summary>
        private int _runIndex = 0;
        private int _failCount = 0;
        private int _skippedFSCount = 0;

        /// <summary>
        /// Records, for each component, its largest fraction and the number of feedstocks
        /// containing it, across all feeds in the case. These drive the limits on minor
        /// perturbation. DoSimulation clears them at the start of each case. A feedstock whose PINA
        /// conversion fails adds nothing; one without a PINA analysis adds its full analysis.
        /// </summary>
        private void AddFeedstockToMaxima(IMessage log, SRFeedstock feedstock)
        {
            // The same rule as RunSimulation: a failed PINA conversion adds nothing, while an
            // Invalid PINA analysis falls through and uses the existing full analysis.
            if (feedstock == null) return;
            if (feedstock.CharacterisationType == CharacterisationType.Pina && !RunPinaToFullConversion(log, feedstock) && feedstock.PinaAnalysis.Type != PinaType.Invalid)
            {
                return;
            }
            foreach(ComponentEntry ce in feedstock.FullAnalysis.Composition)
            {
                // Keeps the largest fraction per component and counts the feedstocks where it is
                // above zero. For example, fractions 0.1, 0.0 and 0.3 across three feeds give a
                // maximum of 0.3 and a count of 2.
                _componentMaxima[ce.CompositionIndex - 1] = Math.Max(_componentMaxima[ce.CompositionIndex - 1], ce.ComponentFraction);
                if (ce.ComponentFraction > 0.0)
                {
                    _componentCount[ce.CompositionIndex - 1]++;
                }
            }
        }
        #region Simulations

        /// <summary>
        /// Performs the specified simulation case and outputs the results into the specified file.
        /// </summary>
        /// <param name="log">Message log.</param>
        /// <param name="simCase">Simulation case configuration.</param>
        /// <param name="writer">XmlWriter.</param>
        /// <param name="updateProgress">Function to report progress and indicate whether to keep going.</param>
        /// <returns>Boolean indicating success.</returns>
        public bool DoSimulation(IMessage log, SimulationCase simCase, XmlWriter writer, UpdateProgress updateProgress)
        {
            // Counters and per-component arrays are reset on each call, so maxima and counts
            // describe only this case.
            _failCount = 0;
            _runCount = 0;
            _skippedFSCount = 0;
            Array.Clear(_componentCount, 0, _componentCount.Length);
            Array.Clear(_componentMaxima, 0, _componentMaxima.Length);
            // A null case returns false before the writer or solver is touched.
            if (simCase == null) return false;
            bool result = true;

            // The solver is created before any feedstock is run, because RunSimulation uses _spyro
            // directly.
            CreateSpyro(log);
            Support.SetCurrentDirToAppDir();

            log.Log(MessageType.StartTask, string.Format(CultureInfo.CurrentCulture, Properties.Resources.StartingSpyro, simCase.FurnaceType.Name));

            // simulationResults wraps the whole case. The outer finally closes it, even when a run
            // or blend conversion returns early.
            writer.WriteStartElement("simulationResults");
            try
            {
                writer.WriteAttributeString("furnaceType", simCase.FurnaceType.Name);
                writer.WriteAttributeString("simulationCase", simCase.Name);

                switch (simCase.CaseType)
                {
                    case CaseType.CurrentFeedstock:
                        _runCount = 1;
                        _runIndex = 1;

                        // For a single feedstock, perturbation limits come from that feedstock
                        // alone.
                        if (simCase.PerturbFeedstocks)
                        {
                            AddFeedstockToMaxima(log, simCase.CurrentFeedstock);
                        }
                        result = RunSimulation(log, simCase, simCase.CurrentFeedstock, updateProgress, writer);
                        break;
                    case CaseType.SpecifiedFeedType:
                        _runCount += simCase.FeedstockType.Feedstocks.Count;
                        _runIndex = 0;
                        if (simCase.PerturbFeedstocks)
                        {
                            foreach(SRFeedstock feedstock in simCase.FeedstockType.Feedstocks)
                            {
                                AddFeedstockToMaxima(log, feedstock);
                            }
                        }
                        // Because of the && short-circuit, feedstocks after the first failure are
                        // not run, but _runIndex still advances past them.
                        foreach(SRFeedstock feedstock in simCase.FeedstockType.Feedstocks)
                        {
                            _runIndex++;
                            result = result && RunSimulation(log, simCase, feedstock, updateProgress, writer);
                        }
                        break;
                    default:
                        _runIndex = 0;
                        int numFeeds = 0;
                        foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                        {
                            numFeeds += feedType.Feedstocks.Count;
                        }
                        // Primary feedstocks count toward the total unless the case ignores them.
                        if (!simCase.IgnorePrimaryFeedstocks)
                        {
                            _runCount = numFeeds;
                        }
                        if (simCase.FeedstockBlends.BlendModel == BlendModel.Absolute)
                        {
                            _runCount += simCase.FeedstockBlends.Blends.Count;
                        }
                        else
                        {
                            // In relative mode each blend is applied to every feedstock not named
                            // in the blend. For example, 5 feeds, 2 named feeds and 3 blends give
                            // 3 * (5 - 2) = 9 runs.
                            _runCount += simCase.FeedstockBlends.Blends.Count * (numFeeds - simCase.FeedstockBlends.FeedstockNames.Count);
                        }

                        // Blends are built from full analyses, so each feedstock a blend uses is
                        // converted from its PINA analysis first, as a primary run converts it; a
                        // failed conversion stops the case as it stops a primary run.
                        foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                        {
                            foreach(SRFeedstock feedstock in feedType.Feedstocks)
                            {
                                // In absolute mode only the named feeds need converting. In
                                // relative mode every feed may become the remainder component, so
                                // all of them are converted.
                                if (simCase.FeedstockBlends.Blends.Count > 0 && (simCase.FeedstockBlends.BlendModel != BlendModel.Absolute || simCase.FeedstockBlends.FeedstockNames.Contains(feedstock.Name)))
                                {
                                    if (!RunPinaToFullConversion(log, feedstock) && feedstock.PinaAnalysis.Type != PinaType.Invalid)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }

                        //Perturbation needs to be setup before the optimisation process begins see ATE-17716
                        if (simCase.PerturbFeedstocks)
                        {
                            if (!simCase.IgnorePrimaryFeedstocks)
                            {
                                foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                                {
                                    foreach(SRFeedstock feedstock in feedType.Feedstocks)
                                    {
                                        AddFeedstockToMaxima(log, feedstock);
                                    }
                                }
                            }
                            if (simCase.FeedstockBlends.Blends.Count > 0)
                            {
                                if (simCase.FeedstockBlends.BlendModel == BlendModel.Absolute)
                                {
                                    foreach(List<double> blend in simCase.FeedstockBlends.Blends)
                                    {
                                        // The same blend is built again for the run below.
                                        // CreateBlendedFeedstock is deterministic, so both builds
                                        // give the same analysis.
                                        SRFeedstock blendedFeedstock = CreateBlendedFeedstock(simCase.FeedstockBlends.FeedstockNames, blend, simCase.FurnaceType);
                                        if (blendedFeedstock != null)
                                        {                                            
                                            AddFeedstockToMaxima(log, blendedFeedstock);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                                    {
                                        foreach(SRFeedstock feedstock in feedType.Feedstocks)
                                        {
                                            foreach(List<double> blend in simCase.FeedstockBlends.Blends)
                                            {
                                                SRFeedstock blendedFeedstock = CreateBlendedFeedstock(feedstock, simCase.FeedstockBlends.FeedstockNames, blend, simCase.FurnaceType);
                                                if (blendedFeedstock != null)
                                                {
                                                    AddFeedstockToMaxima(log, blendedFeedstock);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!simCase.IgnorePrimaryFeedstocks)
                        {
                            foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                            {
                                foreach(SRFeedstock feedstock in feedType.Feedstocks)
                                {
                                    _runIndex++;
                                    // Stops the case at the first primary feedstock that fails.
                                    // The return still passes through the finally, which closes
                                    // simulationResults.
                                    result = result && RunSimulation(log, simCase, feedstock, updateProgress, writer);
                                    if (!result)
                                    {
                                        return result;
                                    }
                                }
                            }
                        }
                        if (simCase.FeedstockBlends.Blends.Count > 0)
                        {
                            if (simCase.FeedstockBlends.BlendModel == BlendModel.Absolute)
                            {
                                foreach(List<double> blend in simCase.FeedstockBlends.Blends) 
                                {
                                    SRFeedstock blendedFeedstock = CreateBlendedFeedstock(simCase.FeedstockBlends.FeedstockNames, blend, simCase.FurnaceType);
                                    if (blendedFeedstock != null) 
                                    {
                                        _runIndex++;
                                        result = result && RunSimulation(log, simCase, blendedFeedstock, updateProgress, writer);
                                    }
                                    if (!result)
                                    {
                                        return result;
                                    }
                                }
                            }
                            else
                            {
                                foreach(FeedstockType feedType in simCase.FurnaceType.FeedstockTypes)
                                {
                                    foreach(SRFeedstock feedstock in feedType.Feedstocks)
                                    {
                                        foreach(List<double> blend in simCase.FeedstockBlends.Blends) 
                                        {                                        
                                            // Returns null when the feedstock is itself one of the
                                            // named blend components, so such combinations are
                                            // skipped without a run.
                                            SRFeedstock blendedFeedstock = CreateBlendedFeedstock(feedstock, simCase.FeedstockBlends.FeedstockNames, blend, simCase.FurnaceType);
                                            if (blendedFeedstock != null) 
                                            {
                                                _runIndex++;
                                                result = result && RunSimulation(log, simCase, blendedFeedstock, updateProgress, writer);
                                            }
                                            if (!result)
                                            {
                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch(Exception exc)
            {
                // Any exception ends the case. The exception's message, its inner exception's
                // message and the stack trace are logged, and the case result is set to
                // EXCEPTION_THROWN.
                log.Log(MessageType.Warning, exc.Message);
                if (exc.InnerException != null)
                {
                    log.Log(MessageType.Information, "Inner exception: " + exc.InnerException.Message);
                }
                if (!string.IsNullOrEmpty(exc.StackTrace))
                {
                    log.Log(MessageType.Information, "Stack trace: " + exc.StackTrace);
                }
                _lastResultMsg = exc.Message;
                _lastResult = SpyroResult.Error;
                _lastResultCode = EXCEPTION_THROWN;
                result = false;
            }
            finally
            {
                if (updateProgress != null)
                {
                    // A final progress report with step -1 is always sent, and its return value is
                    // ignored because there is nothing left to cancel.
                    updateProgress(-1, (simCase.PerturbFeedstocks ? 2 * _simCount : _simCount),
                                   "",
                                   _runCount, _runIndex,
                                   _failCount, _skippedFSCount,
                                   _lastResultMsg);
                }
                writer.WriteEndElement();
                log.Log(MessageType.FinishTask, "Spyro simulations finished.");
            }
            return result;
        }

        /// <summary>
        /// Builds a relative blend: the named feedstocks take their blend percentages and this
        /// feedstock takes the remainder to 100. For example, names A and B with [20, 30] plus
        /// feedstock C give proportions [20, 30, 50]. Blend entries beyond the number of names are
        /// ignored.
        /// </summary>
        public static SRFeedstock CreateBlendedFeedstock(SRFeedstock feedstock, List<string> feedstockNames, List<double> blend, FurnaceType furnaceType)
        {
            if (feedstock == null || feedstockNames == null || blend == null || furnaceType == null) return null;
            List<string> names = new List<string>();
            List<double> proportions = new List<double>();
            double sum = 0.0;
            int i = 0;
            foreach (string feedstockName in feedstockNames)
            {
                if (feedstockName == feedstock.Name)
                {
                    return null;
                }
                else
                {
                    names.Add(feedstockName);
                    proportions.Add(blend[i]);
                    sum += blend[i];
                    i++;
                }
            }
            names.Add(feedstock.Name);
            proportions.Add(100.0 - sum);
            return CreateBlendedFeedstock(names, proportions, furnaceType);
        }

        /// <summary>
        /// Sums each used feedstock's full analysis weighted by its proportion, then normalises.
        /// This assumes every full analysis lists its components in the same order. Names not found
        /// in the furnace type and zero or negative proportions are skipped. If none are used, the
        /// result is null.
        /// </summary>
        public static SRFeedstock CreateBlendedFeedstock(List<string> feedstockNames, List<double> blend, FurnaceType furnaceType)
        {
            if (feedstockNames == null || blend == null || furnaceType == null) return null;

            StringBuilder blendSB = new StringBuilder("Blend ");
            StringBuilder nameSB = new StringBuilder();
            SRFeedstock result = new SRFeedstock();
            // The blend is marked Full so that no PINA conversion is attempted on it. This is why
            // the source feedstocks are converted beforehand.
            result.CharacterisationType = CharacterisationType.Full;

            int feedstocksUsed = 0;
            for (int i = 0; i < feedstockNames.Count; i++)
            {
                if (blend[i] > 0.0)
                {
                    string feedstockName = feedstockNames[i];
                    SRFeedstock f = furnaceType.GetFeedstockByName(feedstockName);
                    if (f != null)
                    {
                        if (feedstocksUsed > 0)
                        {
                            blendSB.Append(":");
                            nameSB.Append(" : ");
                        }
                        // The name lists the proportions to three significant digits, then the
                        // feed names. For example, "Blend 20:30:50 A : B : C", with "A : B : C" as
                        // the description.
                        blendSB.Append(blend[i].ToString("G3",CultureInfo.CurrentCulture));
                        nameSB.Append(feedstockName);
                        for (int j = 0; j < result.FullAnalysis.Composition.Count; j++)
                        {
                            result.FullAnalysis.Composition[j].ComponentFraction += f.FullAnalysis.Composition[j].ComponentFraction * blend[i];
                        }
                        feedstocksUsed++;
                    }
                }
            }

            if (feedstocksUsed < 1)
            {
                return null;
            }

            blendSB.Append(" " + nameSB.ToString());
            result.Name = blendSB.ToString();
            result.Description = nameSB.ToString();

            result.FullAnalysis.Normalise();

            return result;
        }
        #endregion

        #region Spyro .log shuttle

        /// <summary>Writes the Spyro log, if it exists, into a log, and deletes it.</summary>
        public void EchoSpyroLog(IMessage log)
        {            
            // A null log returns without reading or deleting the log file.
            if (log == null)
            {
                return;
            }
            string logFile = ECSupport.SpyroLogFile;
            if (File.Exists(logFile))
            {
                log.Log(MessageType.StartTask, string.Format(CultureInfo.CurrentCulture, "Echoing contents of Spyro log file '{0}'...", logFile));
                try
                {
                    // The file is read line by line into the log and then deleted, so each echo
                    // shows only what the solver wrote since the previous one. A read or delete
                    // failure is logged as a warning and the file may remain.
                    using (FileStream fs = new FileStream(logFile, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                             while(!sr.EndOfStream)
                             {
                                log.Log(MessageType.Information, sr.ReadLine());
                             }
                        }
                    }
                    File.Delete(logFile);
                }
                catch(Exception e)
                {
                    log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, "Attempt to echo Spyro log gave error '{0}'.", e.Message));
                }
                log.Log(MessageType.FinishTask, string.Empty);
            }
        }
        #endregion


        /// <summary>
        /// The location of the working folder where Spyro is expected to put files and find its control files.
        /// </summary>
        public static string SpyroWorkingFolder
        {
            get
            {
                // Defaults to a "simulations" folder under the system temporary path. The folder
                // is created on any read where it is missing, including after a caller sets a new
                // path.
                if (string.IsNullOrEmpty(_spyroWorkingFolder))
                {
                    _spyroWorkingFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "simulations");
                }
                if (!System.IO.Directory.Exists(_spyroWorkingFolder))
                {
                    System.IO.Directory.CreateDirectory(_spyroWorkingFolder);
                }
                return _spyroWorkingFolder;
            }
            set
            {
                _spyroWorkingFolder = value;
            }
        }

        /// <summary>
        /// Moves all Spyro files to the working folder set up as a location for Spyro to put files and find its control files.
        /// </summary>
        public static void CopySpyroToWorkingFolder(IMessage log)
        {
            string folderName = "";
            try
            {
                // Reading the property creates the working folder if needed, so the copy targets
                // below exist.
                folderName = SpyroWorkingFolder;
                XPathNavigator spyroSpec = ECSupport.CreateSpyroSpecificationXPathNavigator().SelectSingleNode("spyroSpecification");
                string licFileName = spyroSpec.GetAttribute("licenceFile", "");
                string geomFileName = spyroSpec.GetAttribute("geometryFile", "");
                string spyroDll = ECSupport.SpyroSourceDllName;
                string spyroDir = Path.GetDirectoryName(spyroDll);
                spyroDll = Path.GetFileName(spyroDll);
                Assembly ass = Assembly.GetExecutingAssembly();

                // When the solver DLL already lives in the working folder (compared
                // case-insensitively), nothing is copied and the DLL path is left unchanged.
                if (String.Compare(spyroDir, folderName, true, CultureInfo.InvariantCulture) == 0) return;

                string spycCaller = Support.RelativeFile(ass, "LanmeTiaSpyroCaller.exe");
                string atCommonUI = Support.RelativeFile(ass, "ATCommonUI.dll");
                string atEthyleneCommon = Support.RelativeFile(ass, "ATEthyleneCommon.dll");
                string atEthyleneFB = Support.RelativeFile(ass, "ATEthyleneFurnaceBlock.dll");
                string atRedirector = Support.RelativeFile(ass, "ATSpyroRedirector.dll");
                string commonLib = Support.RelativeFile(ass, "CommonLib.dll");
                string ateMaths = Support.RelativeFile(ass, "ATMaths1.dll");
                string ateASDesc = Support.RelativeFile(ass, "SpyroSpecification.xml");
                string folderSpycCaller = Path.Combine(folderName, "LanmeTiaSpyroCaller.exe");
                string folderATCommonUI = Path.Combine(folderName, "ATCommonUI.dll");
                string folderATEthyleneCommon = Path.Combine(folderName, "ATEthyleneCommon.dll");
                string folderATEthyleneFB = Path.Combine(folderName, "ATEthyleneFurnaceBlock.dll");
                string folderATRedirector = Path.Combine(folderName, "ATSpyroRedirector.dll");
                string folderCommonLib = Path.Combine(folderName, "CommonLib.dll");
                string folderATEMaths = Path.Combine(folderName, "ATMaths1.dll");
                string folderASDesc = Path.Combine(folderName, "SpyroSpecification.xml");
                string folderLicence = Path.Combine(folderName, licFileName);
                // The caller executable, support assemblies and the specification file are
                // overwritten on every copy. The licence file is copied with overwrite set to
                // false.
                ECSupport.CopyFile(spycCaller, folderSpycCaller, true);
                ECSupport.CopyFile(atCommonUI, folderATCommonUI, true);
                ECSupport.CopyFile(atEthyleneCommon, folderATEthyleneCommon, true);
                ECSupport.CopyFile(atEthyleneFB, folderATEthyleneFB, true);
                ECSupport.CopyFile(atRedirector, folderATRedirector, true);
                ECSupport.CopyFile(commonLib, folderCommonLib, true);
                ECSupport.CopyFile(ateMaths, folderATEMaths, true);
                ECSupport.CopyFile(ateASDesc, folderASDesc, true);
                ECSupport.CopyFile(ECSupport.SpyroLicenceName, folderLicence, false);

                string spyroType = ECSupport.SpyroType;
                if (spyroType == "SPSL")
                {
                    // SPSL mode copies each geometry file without overwriting, plus a
                    // comma-separated list of dependencies read from the specification's
                    // spslFileDependencies attribute.
                    foreach(string geometry in ECSupport.SpyroSPSLGeometryFiles)
                    {
                        ECSupport.CopyFile(Path.Combine(ECSupport.SpyroSPSLGeomPath, geometry), Path.Combine(folderName, geometry), false);
                    }
                    string deps = spyroSpec.GetAttribute("spslFileDependencies","");
                    string[] dependenciesList = deps.Split(',');
                    foreach(string dependancy in dependenciesList)
                    {
                        ECSupport.CopyFile(Path.Combine(spyroDir, dependancy), Path.Combine(folderName, dependancy), true);
                    }
                }
                else
                {
                    // Other modes copy a single geometry file under the name given by the
                    // specification's geometryFile attribute, plus dependencies listed in
                    // fileDependencies.
                    string geom = ECSupport.SpyroKtiGeomName;
                    string folderGeometry = Path.Combine(folderName, geomFileName);
                    ECSupport.CopyFile(geom, folderGeometry, false);
                    string deps = spyroSpec.GetAttribute("fileDependencies","");
                    string[] dependenciesList = deps.Split(',');
                    foreach(string dependancy in dependenciesList)
                    {
                        ECSupport.CopyFile(Path.Combine(spyroDir, dependancy), Path.Combine(folderName, dependancy), true);
                    }
                }
                string folderSpyroDLL = Path.Combine(folderName, spyroDll);
                ECSupport.CopyFile(ECSupport.SpyroSourceDllName, folderSpyroDLL, true);
                // Later solver objects load the working-folder copy of the DLL, because
                // CreateSpyro reads SpyroDllName when it creates one.
                ECSupport.SpyroDllName = Path.Combine(folderName, spyroDll);
            }
            catch (Exception ex)
            {
                // Any failure is logged as fatal when a log is supplied and rethrown as
                // InvalidOperationException with the folder name and the cause.
                string message = string.Format(CultureInfo.CurrentCulture, "Error copying Spyro files to working folder '{0}': {1}", folderName, ex.Message);
                if (log != null)
                {
                    log.Log(MessageType.FatalError, message);
                }
                throw new InvalidOperationException(message, ex);
            }
        }

        #region IDisposable Members

        private bool _disposed = false;

        /// <summary>
        /// Releases the solver now and suppresses the finaliser, since nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // _disposed makes repeated calls harmless. Only an explicit Dispose releases _spyro.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_spyro != null)
                    {
                        _spyro.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        #endregion
    }
    #endregion

}
