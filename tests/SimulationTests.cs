/*
 * Runs simulation cases through SRSpyroWrapper and checks the written result XML, the progress
 * reports, and what is read back from it. SimulatorFolder is a class fixture: it points the
 * wrapper's static working folder at a fresh temporary folder for the class, then restores the
 * folder and the current directory and deletes the folder. The test constructor registers a
 * furnace type and two feedstock types in ECSupport's global lists, and Dispose removes every
 * entry whose name starts with "SimulationTests". The Simulate overloads run the case into an
 * XmlWriter, record each progress report, and return the parsed simulationResults root. Helpers
 * such as Value, Values and SentInput read values back from the XML or the simulator's exchange
 * file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Runs the simulator stand-in in a working folder of this test run's own, so that test runs at
  /// the same time do not share its exchange files; afterwards the folder is removed and the
  /// wrapper is pointed back at the folder it had.
  /// </summary>
  public class SimulatorFolder : IDisposable
  {
    /// <summary>
    /// Field initialisers run before the constructor body, so this captures the folder in use
    /// before the fixture replaces it.
    /// </summary>
    private readonly string _previous = SRSpyroWrapper.SpyroWorkingFolder;
    private readonly string _currentDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// The "N" format gives the GUID as 32 hex digits without hyphens, so each fixture instance
    /// gets a folder name of its own.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "SimulationTests." + Guid.NewGuid().ToString("N"));

    public SimulatorFolder()
    {
      SRSpyroWrapper.SpyroWorkingFolder = _folder;
      // Called only after the new folder is set, so the call acts on the fresh folder rather than
      // on the previous one.
      SRSpyroWrapper.CopySpyroToWorkingFolder(null);
    }

    public void Dispose()
    {
      // The current directory is restored before the delete, because Windows will not delete a
      // folder that is a process's current directory.
      Environment.CurrentDirectory = _currentDirectory;
      SRSpyroWrapper.SpyroWorkingFolder = _previous;
      SRSpyroWrapper.CopySpyroToWorkingFolder(null);
      // The recursive delete also removes every exchange and result file the tests left in the
      // folder.
      Directory.Delete(_folder, true);
    }
  }

  /// <summary>
  /// Simulation cases run through the simulator stand-in, and their results read back. Each test
  /// has a furnace type taking a naphtha given by its PINA analysis and an ethane given in full.
  /// </summary>
  [Collection("Library")]
  public class SimulationTests : IClassFixture<SimulatorFolder>, IDisposable
  {
    /// <summary>
    /// All names start with "SimulationTests", which is how Dispose finds and removes these entries
    /// from the global lists.
    /// </summary>
    private readonly FurnaceType _furnaceType = new FurnaceType("SimulationTests furnace", 1);
    private readonly FeedstockType _naphthas = new FeedstockType("SimulationTests naphthas");
    private readonly FeedstockType _gases = new FeedstockType("SimulationTests gases");
    private readonly SRFeedstock _naphtha = DataTests.Naphtha("SimulationTests naphtha");
    private readonly SRFeedstock _ethane;
    private readonly SimulationCase _case;
    /// <summary>Each progress report as "step/steps failed skipped".</summary>
    private readonly List<string> _progress = new List<string>();

    public SimulationTests()
    {
      // xUnit creates a new instance for each test, so this registration runs again for every test
      // and is undone by Dispose.
      ECSupport.FurnaceTypeList.Add(_furnaceType);
      foreach (FeedstockType feedstockType in new[] { _naphthas, _gases })
      {
        ECSupport.FeedstockTypeList.Add(feedstockType);
        feedstockType.AddFurnaceType(_furnaceType);
      }
      _naphthas.AddFeedstock(_naphtha);
      // Gas adds the feedstock to _gases, so it must be called after the field initialisers have
      // created _gases.
      _ethane = Gas("SimulationTests ethane", "C2H6", 90, "C3H8", 10);
      _case = _furnaceType.NewSimulationCase();
      _case.Name = "SimulationTests case";
      // Two steps of the feed rate (4 and 16 kg/s), the rest at one point: two runs a feedstock.
      foreach (SimulationParam param in _case.SimulationParameters)
        param.NumberSteps = param.Key == "FLOWR" ? 1 : 0;
    }

    public void Dispose()
    {
      // ToList takes a snapshot of the matching entries, so items can be removed without changing
      // the list being enumerated.
      foreach (FurnaceType furnaceType in ECSupport.FurnaceTypeList.Where(t => t.Name.StartsWith("SimulationTests")).ToList())
        ECSupport.FurnaceTypeList.Remove(furnaceType);
      foreach (FeedstockType feedstockType in ECSupport.FeedstockTypeList.Where(t => t.Name.StartsWith("SimulationTests")).ToList())
        ECSupport.FeedstockTypeList.Remove(feedstockType);
    }

    private SRFeedstock Gas(string name, params object[] fractions)
    {
      SRFeedstock gas = new SRFeedstock();
      gas.Name = name;
      gas.CharacterisationType = CharacterisationType.Full;
      for (int i = 0; i < fractions.Length; i += 2)
        gas.FullAnalysis.GetComponentByName((string)fractions[i]).ComponentFraction = Convert.ToDouble(fractions[i + 1]);
      _gases.AddFeedstock(gas);
      return gas;
    }

    private SimulationParam Param(string key)
    {
      // First throws if the case has no parameter with this key, which makes a mistyped key fail
      // the test immediately.
      return _case.SimulationParameters.First(p => p.Key == key);
    }

    /// <summary>
    /// Runs the case into the writer, recording the progress; cancel says at which steps the
    /// callback asks to stop.
    /// </summary>
    private bool Simulate(XmlWriter writer, Func<int, bool> cancel = null)
    {
      // The progress callback returns true to cancel the run. With no cancel function, it always
      // returns false and the case runs to the end.
      return ECSupport.SpyroWrapper.DoSimulation(new MessageSink(), _case, writer,
        delegate(int step, int steps, string feedstock, int runCount, int runIndex, int failCount, int skipped, string lastResult)
        {
          // Only the step, the step count, the failure count and the skipped count are kept.
          // Entries look like "2/2 0 0".
          _progress.Add(string.Format(CultureInfo.InvariantCulture, "{0}/{1} {2} {3}", step, steps, failCount, skipped));
          return cancel != null && cancel(step);
        });
    }

    /// <summary>
    /// The assertion runs inside the using block, and the writer is closed before the text is
    /// parsed, so the XML is complete.
    /// </summary>
    private XPathNavigator Simulate(bool expected = true, Func<int, bool> cancel = null)
    {
      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        Assert.Equal(expected, Simulate(writer, cancel));
      return new XPathDocument(new StringReader(text.ToString())).CreateNavigator().SelectSingleNode("simulationResults");
    }

    private static string[] Values(XPathNavigator node, string path)
    {
      return node.Select(path).Cast<XPathNavigator>().Select(n => n.Value).ToArray();
    }

    private static double Value(XPathNavigator node, string path)
    {
      // Values in the result XML are written culture-free, so they are parsed with the invariant
      // culture.
      return double.Parse(node.SelectSingleNode(path).Value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void PinaAnalysisConvertsToFullThroughTheSimulator()
    {
      Assert.True(ECSupport.SpyroWrapper.RunPinaToFullConversion(new MessageSink(), _naphtha));
      Assert.Equal(CharacterisationType.Full, _naphtha.CharacterisationType);
      Assert.Equal(SpyroResult.Ok, ECSupport.SpyroWrapper.LastResult);
      Dictionary<ComponentType, double> groups = _naphtha.FullAnalysis.ComponentGroups;
      // The groups are rounded to six places before being compared with the PINA percentages given
      // for the naphtha.
      Assert.Equal(new[] { 32.0, 30.0, 26.0, 12.0 }, new[] { ComponentType.Paraffin, ComponentType.Isoparaffin, ComponentType.Naphthenic, ComponentType.Aromatic }.Select(g => Math.Round(groups[g], 6)));

      SRFeedstock unknown = new SRFeedstock();
      // A bare feedstock with these percentages reports an Invalid PINA type. Conversion then
      // returns false and leaves the characterisation as Pina.
      unknown.PinaAnalysis.SetComposition(32, 30, 26, 12);
      Assert.Equal(PinaType.Invalid, unknown.PinaAnalysis.Type);
      Assert.False(ECSupport.SpyroWrapper.RunPinaToFullConversion(new MessageSink(), unknown));
      Assert.Equal(CharacterisationType.Pina, unknown.CharacterisationType);
      // It is not sent to the simulator.
      Assert.Equal(SpyroResult.Ok, ECSupport.SpyroWrapper.LastResult);
    }

    [Fact]
    public void PinaAnalysisTheSimulatorRefusesStaysPina()
    {
      // An all-zero composition is sent to the simulator and refused with code -106. The refusal
      // is logged as exactly one error, and the feedstock stays Pina.
      _naphtha.PinaAnalysis.SetComposition(0, 0, 0, 0);
      MessageLogCollector log = new MessageLogCollector(null);
      Assert.False(ECSupport.SpyroWrapper.RunPinaToFullConversion(log, _naphtha));
      Assert.Equal(CharacterisationType.Pina, _naphtha.CharacterisationType);
      Assert.Equal(-106, ECSupport.SpyroWrapper.LastResultCode);
      Assert.Equal(SpyroResult.Error, ECSupport.SpyroWrapper.LastResult);
      Assert.Equal(1, log.Errors);

      // A case does not run it on the full analysis it had.
      _case.CaseType = CaseType.CurrentFeedstock;
      _case.CurrentFeedstock = _naphtha;
      // With conversion failing, the case writes no simulationResult and DoSimulation returns
      // false.
      Assert.Equal(0.0, Simulate(false).Evaluate("count(simulationResult)"));
    }

    [Fact]
    public void AllFeedsCaseWritesAResultPerFeedstockAndARunPerStep()
    {
      XPathNavigator results = Simulate();
      Assert.Equal("SimulationTests case", results.GetAttribute("simulationCase", ""));
      // The naphtha comes first because the naphtha feedstock type was registered and attached to
      // the furnace type before the gases.
      Assert.Equal(new[] { "SimulationTests naphtha", "SimulationTests ethane" }, Values(results, "simulationResult/@feedstockName"));
      Assert.Equal(new[] { "SimulationTests naphthas", "SimulationTests gases" }, Values(results, "simulationResult/@feedstockType"));
      Assert.Equal(new[] { "OK", "OK", "OK", "OK" }, Values(results, "simulationResult/spyroRun/@result"));
      Assert.Equal(new[] { "4", "16", "4", "16" }, Values(results, "simulationResult/spyroRun/inputs/operatingParameters/@FLOWR"));
      // The naphtha is converted from its PINA analysis before it is run.
      Assert.Equal(CharacterisationType.Full, _naphtha.CharacterisationType);
      Assert.True(Value(results, "simulationResult[1]/spyroRun[1]/inputs/fullAnalysis/@NC6H14") > 0);
      Assert.Equal("90", results.SelectSingleNode("simulationResult[2]/spyroRun[2]/inputs/fullAnalysis/@C2H6").Value);
      foreach (XPathNavigator run in results.Select("simulationResult/spyroRun"))
      {
        // The coil outlet temperature asked for, 800 degC, is met, and ethylene is made.
        Assert.Equal(1073.15, Value(run, "outputs/performanceParameters/@COTemp"), 4);
        Assert.Equal(1073.15, Value(run, "inputs/operatingParameters/@COTReached"), 4);
        Assert.True(Value(run, "outputs/fullAnalysis/@C2H4") > 0);
      }
      // Skip(1) drops the first report. Each feedstock then reports steps 1/2 and 2/2, a 0/2
      // report comes before the second feedstock, and -1/2 closes the case. Every report has zero
      // failures and zero skips.
      Assert.Equal(new[] { "1/2 0 0", "2/2 0 0", "0/2 0 0", "1/2 0 0", "2/2 0 0", "-1/2 0 0" }, _progress.Skip(1));
    }

    [Fact]
    public void CaseTypesRunTheirOwnFeedstocks()
    {
      // Without steps on FLOWR, each feedstock is simulated with a single run.
      Param("FLOWR").NumberSteps = 0;
      // Restricting the case to the gas type leaves only the ethane. A CurrentFeedstock case then
      // runs only the feedstock it names.
      _case.FeedstockType = _gases;
      Assert.Equal(new[] { "SimulationTests ethane" }, Values(Simulate(), "simulationResult/@feedstockName"));
      _case.CaseType = CaseType.CurrentFeedstock;
      _case.CurrentFeedstock = _naphtha;
      XPathNavigator results = Simulate();
      Assert.Equal(new[] { "SimulationTests naphtha" }, Values(results, "simulationResult/@feedstockName"));
      Assert.Equal(new[] { "OK" }, Values(results, "simulationResult/spyroRun/@result"));
    }

    [Fact]
    public void BlendsRunAsFeedstocksOfTheirOwn()
    {
      // Only gases remain on the furnace type. IgnorePrimaryFeedstocks leaves the blends as the
      // only things simulated.
      _furnaceType.RemoveFeedstockType(_naphthas);
      Gas("SimulationTests propane", "C3H8", 100);
      Param("FLOWR").NumberSteps = 0;
      _case.IgnorePrimaryFeedstocks = true;
      FeedstockBlends blends = _case.FeedstockBlends;
      blends.BlendModel = BlendModel.Absolute;
      // In an absolute blend, 40% ethane (90/10) and 60% propane give C2H6 = 0.4 × 90 = 36 and
      // C3H8 = 0.4 × 10 + 0.6 × 100 = 64.
      blends.SetBlendValue("SimulationTests ethane", 0, 40, BlendSource.User);
      blends.SetBlendValue("SimulationTests propane", 0, 60, BlendSource.User);
      XPathNavigator result = Simulate().SelectSingleNode("simulationResult");
      Assert.Equal("Blend 40:60 SimulationTests ethane : SimulationTests propane", result.GetAttribute("feedstockName", ""));
      Assert.Equal("Blend", result.GetAttribute("feedstockType", ""));
      Assert.Equal(36.0, Value(result, "spyroRun/inputs/fullAnalysis/@C2H6"), 4);
      Assert.Equal(64.0, Value(result, "spyroRun/inputs/fullAnalysis/@C3H8"), 4);

      // A relative blend adds the named feedstocks to each other feedstock, which makes up the rest.
      blends.Clear();
      blends.BlendModel = BlendModel.Individual;
      // Ethane at 25 is blended with each other gas, here only the propane, which makes up 75.
      // That gives C2H6 = 0.25 × 90 = 22.5 and C3H8 = 0.25 × 10 + 75 = 77.5.
      blends.SetBlendValue("SimulationTests ethane", 0, 25, BlendSource.User);
      XPathNavigator results = Simulate();
      Assert.Equal(new[] { "Blend 25:75 SimulationTests ethane : SimulationTests propane" }, Values(results, "simulationResult/@feedstockName"));
      Assert.Equal(22.5, Value(results, "simulationResult/spyroRun/inputs/fullAnalysis/@C2H6"), 4);
      Assert.Equal(77.5, Value(results, "simulationResult/spyroRun/inputs/fullAnalysis/@C3H8"), 4);
      Assert.Equal(new[] { "OK" }, Values(results, "simulationResult/spyroRun/@result"));
    }

    [Fact]
    public void TrueFromTheProgressCallbackCancels()
    {
      // Cancelling at the first progress report ends the case with code -6001 and writes no runs.
      // Only the 1/2 report and the closing -1/2 report follow.
      XPathNavigator results = Simulate(false, step => step == 1);
      Assert.Equal(-6001, ECSupport.SpyroWrapper.LastResultCode);
      Assert.Equal(0.0, results.Evaluate("count(simulationResult/spyroRun)"));
      Assert.Equal(new[] { "1/2 0 0", "-1/2 0 0" }, _progress.Skip(1));
    }

    [Fact]
    public void FeedstockOverTheIgnoredComponentsThresholdIsSkipped()
    {
      Param("FLOWR").NumberSteps = 0;
      _case.FeedstockType = _gases;
      // Methanol is a component the simulator ignores: 20 in 120 is over the 10% threshold.
      _ethane.FullAnalysis.GetComponentByName("MEOH").ComponentFraction = 20;
      XPathNavigator result = Simulate().SelectSingleNode("simulationResult");
      Assert.Equal("Error", result.GetAttribute("feedstockProcessed", ""));
      Assert.Equal(0.0, result.Evaluate("count(spyroRun)"));
      Assert.EndsWith(" 0 1", _progress.Last());

      // Under the threshold it runs, with the ignored components taken out of the feed.
      _case.SkipThreshold = 20;
      result = Simulate().SelectSingleNode("simulationResult");
      Assert.Equal("OK", result.GetAttribute("feedstockProcessed", ""));
      Assert.Equal("OK", result.SelectSingleNode("spyroRun/@result").Value);
      Assert.Equal(0.0, Value(result, "spyroRun/inputs/fullAnalysis/@MEOH"));
      Assert.Equal(90.0, Value(result, "spyroRun/inputs/fullAnalysis/@C2H6"), 4);
    }

    [Fact]
    public void UserFunctionOfAParameterIsEvaluated()
    {
      _case.FeedstockType = _gases;
      // In display units: bar from t/h (4 and 16 kg/s are 14.4 and 57.6 t/h) and the feed's H/C.
      Param("POUT").UserFunction = "1.7 + FLOWR / 100 + HCRatio / 10";
      // Normalising first makes the H/C ratio read here the one of the composition the run uses.
      _ethane.FullAnalysis.Normalise();
      double hydrogenCarbon = _ethane.FullAnalysis.HydrogenCarbonRatio;
      Assert.InRange(hydrogenCarbon, 2.9, 3.0);
      string[] outletPressures = Values(Simulate(), "simulationResult/spyroRun/inputs/operatingParameters/@POUT");
      Assert.Equal(2, outletPressures.Length);
      Assert.InRange(double.Parse(outletPressures[0], CultureInfo.InvariantCulture), 184400 + 1e4 * hydrogenCarbon - 1, 184400 + 1e4 * hydrogenCarbon + 1);
      Assert.InRange(double.Parse(outletPressures[1], CultureInfo.InvariantCulture), 227600 + 1e4 * hydrogenCarbon - 1, 227600 + 1e4 * hydrogenCarbon + 1);

      // A name that is not a parameter stops the case before anything is run.
      Param("POUT").UserFunction = "FLOWR * RATE";
      Assert.Equal(0.0, Simulate(false).Evaluate("count(simulationResult/spyroRun)"));
      Assert.Equal(-6002, ECSupport.SpyroWrapper.LastResultCode);
    }

    [Fact]
    public void EveryParameterWithAUserFunctionIsEvaluated()
    {
      _case.FeedstockType = _gases;
      // STEAM becomes 0.3 + 14.4/360 = 0.34 and 0.3 + 57.6/360 = 0.46. POUT becomes 1.844 and
      // 2.276 bar, which is 184400 and 227600 Pa.
      Param("STEAM").UserFunction = "0.3 + FLOWR / 360";
      Param("POUT").UserFunction = "1.7 + FLOWR / 100";
      XPathNavigator results = Simulate();
      Assert.Equal(new[] { "OK", "OK" }, Values(results, "simulationResult/spyroRun/@result"));
      Assert.Equal(new[] { "0.34", "0.46" }, Values(results, "simulationResult/spyroRun/inputs/operatingParameters/@STEAM").Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture), 5).ToString(CultureInfo.InvariantCulture)));
      Assert.Equal(new[] { "184400", "227600" }, Values(results, "simulationResult/spyroRun/inputs/operatingParameters/@POUT").Select(v => Math.Round(double.Parse(v, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture)));
    }

    [Fact]
    public void ABlendTakesTheFullAnalysisOfAFeedstockGivenByPina()
    {
      Param("FLOWR").NumberSteps = 0;
      _case.IgnorePrimaryFeedstocks = true;
      _case.FeedstockBlends.BlendModel = BlendModel.Absolute;
      // Half naphtha and half ethane give C2H6 = 0.5 × 90 = 45. The components other than C2H6 and
      // C3H8 must then sum to 50, which is the naphtha's full analysis scaled to half and used in
      // place of its PINA values.
      _case.FeedstockBlends.SetBlendValue("SimulationTests naphtha", 0, 50, BlendSource.User);
      _case.FeedstockBlends.SetBlendValue("SimulationTests ethane", 0, 50, BlendSource.User);
      XPathNavigator run = Simulate().SelectSingleNode("simulationResult/spyroRun");
      Assert.Equal(45.0, Value(run, "inputs/fullAnalysis/@C2H6"), 4);
      Assert.Equal(50.0, (double)run.Evaluate("sum(inputs/fullAnalysis/@*)") - Value(run, "inputs/fullAnalysis/@C2H6") - Value(run, "inputs/fullAnalysis/@C3H8"), 3);
    }

    [Fact]
    public void PerturbedComponentsOfAnEarlierCaseAreNotCarriedOver()
    {
      // Minor components are perturbed when the library's settings say so.
      string config = Support.RelativeFile(typeof(SRSpyroWrapper).Assembly, "ATEthyleneCommon.dll.config");
      // Every "false" in the library's config file is turned to "true" just while this wrapper is
      // constructed, and the finally block restores the file so later wrappers see the original
      // settings. The test relies on the wrapper taking its settings when it is constructed.
      string settings = File.ReadAllText(config);
      SRSpyroWrapper wrapper;
      try
      {
        File.WriteAllText(config, settings.Replace("\"false\"", "\"true\""));
        wrapper = new SRSpyroWrapper();
      }
      finally
      {
        File.WriteAllText(config, settings);
      }
      _case.CaseType = CaseType.CurrentFeedstock;
      _case.PerturbFeedstocks = true;
      // The butane case runs first with perturbation. The ethane runs that follow (two FLOWR steps
      // plus the perturbed pass, four in all) must show no butane in their feed.
      _case.CurrentFeedstock = Gas("SimulationTests butane", "NC4H10", 100);
      Assert.True(wrapper.DoSimulation(new MessageSink(), _case, XmlWriter.Create(new StringBuilder()), null));
      _case.CurrentFeedstock = _ethane;
      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        Assert.True(wrapper.DoSimulation(new MessageSink(), _case, writer, null));
      XPathNavigator results = new XPathDocument(new StringReader(text.ToString())).CreateNavigator();
      Assert.Equal(new[] { "0", "0", "0", "0" }, Values(results, "//spyroRun/inputs/fullAnalysis/@NC4H10"));
    }

    /// <summary>The simulator input of the key that the last call sent.</summary>
    private static double SentInput(string key)
    {
      // The exchange file holds one input a line, at the key's index plus one. Values are parsed
      // in the current culture because that is how this check expects them to be written.
      string[] lines = File.ReadAllLines(Path.Combine(SRSpyroWrapper.SpyroWorkingFolder, "SpyroInputs.Data"));
      return double.Parse(lines[ECSupport.GetIOValueByKey(ECSupport.SpyroInputs, key) + 1], CultureInfo.CurrentCulture);
    }

    [Fact]
    public void InputsOfTheOtherKindOfCallAreNotSent()
    {
      _case.CaseType = CaseType.CurrentFeedstock;
      _case.CurrentFeedstock = _naphtha;
      Simulate();
      // A case run leaves the PINA distillation inputs at zero, and a PINA conversion leaves the
      // case inputs FLOWR and GID at zero.
      Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { SentInput("IBP"), SentInput("FBP"), SentInput("NPAR") });
      Assert.True(SentInput("FLOWR") > 0);

      Assert.True(ECSupport.SpyroWrapper.RunPinaToFullConversion(new MessageSink(), DataTests.Naphtha("SimulationTests other naphtha")));
      Assert.Equal(0.0, SentInput("FLOWR"));
      Assert.Equal(0.0, SentInput("GID"));
    }

    [Fact]
    public void TheSimulatorLogIsEchoedOnce()
    {
      Gas("SimulationTests propane", "C3H8", 100);
      _case.FeedstockType = _gases;
      // A minimum feed rate of 0 makes each gas's first step a run the simulator refuses. The log
      // file written here is expected to be echoed once and then deleted.
      Param("FLOWR").MinValue = 0;
      File.WriteAllText(ECSupport.SpyroLogFile, "simulator log line");
      ArithAndLogTests.Recorder log = new ArithAndLogTests.Recorder();
      Assert.True(ECSupport.SpyroWrapper.DoSimulation(log, _case, XmlWriter.Create(new StringBuilder()), null));
      // Both feedstocks have a refused run, and the log is echoed with the first.
      Assert.Single(log.Logged, "simulator log line");
      Assert.False(File.Exists(ECSupport.SpyroLogFile));
    }

    [Fact]
    public void DisplayLimitsFollowTheUnitSystem()
    {
      // A parameter added to the list, as a grid's new row adds it, has no units to show.
      SimulationParam added = _case.SimulationParameters.AddNew();
      added.Description = "Added";
      Assert.Equal("Added", added.Description);

      SimulationParam outletPressure = Param("POUT");
      // 2.0e5 Pa is 29.0075 psi in English units. Setting a display minimum of 29 psi stores about
      // 199948 Pa.
      outletPressure.MaxValue = 2.0e5;
      try
      {
        Units.SelectSystem("English");
        Assert.Equal(29.0075, outletPressure.MaxDisplayValue, 3);
        outletPressure.MinDisplayValue = 29;
        Assert.Equal(199948, outletPressure.MinValue, 0);
      }
      finally
      {
        // The unit system is global, so it is reset to Metric in the finally block even if an
        // assertion fails.
        Units.SelectSystem("Metric");
      }
    }

    [Fact]
    public void PerturbFeedstocksAddsThePerturbedPass()
    {
      _case.CaseType = CaseType.CurrentFeedstock;
      _case.CurrentFeedstock = _naphtha;
      _case.PerturbFeedstocks = true;
      // The perturbed pass repeats both FLOWR steps, which makes four progress steps and four
      // runs, all OK.
      XPathNavigator[] runs = Simulate().Select("simulationResult/spyroRun").Cast<XPathNavigator>().ToArray();
      Assert.Equal(new[] { "1/4 0 0", "2/4 0 0", "3/4 0 0", "4/4 0 0", "-1/4 0 0" }, _progress.Skip(1));
      Assert.Equal(new[] { "4", "16", "4", "16" }, runs.Select(r => r.SelectSingleNode("inputs/operatingParameters/@FLOWR").Value));
      Assert.True(runs.All(r => r.GetAttribute("result", "") == "OK"));
      // The largest component goes up 15% and then down 15% on the perturbed pass.
      XPathNavigator largest = runs[0].Select("inputs/fullAnalysis/@*").Cast<XPathNavigator>().OrderBy(a => a.ValueAsDouble).Last();
      double[] fractions = runs.Select(r => Value(r, "inputs/fullAnalysis/@" + largest.Name)).ToArray();
      Assert.Equal(fractions[0], fractions[1]);
      Assert.True(fractions[2] > fractions[0] && fractions[3] < fractions[0]);
    }

    [Fact]
    public void RunsTheSimulatorRefusesAreWrittenAsErrors()
    {
      _case.FeedstockType = _gases;
      // The run at a feed rate of 0 is refused with code -111. It is written as Error with no
      // outputs and no COTReached, and the last progress report counts one failure.
      Param("FLOWR").MinValue = 0;
      XPathNavigator[] runs = Simulate().Select("simulationResult/spyroRun").Cast<XPathNavigator>().ToArray();
      Assert.Equal(new[] { "Error", "OK" }, runs.Select(r => r.GetAttribute("result", "")));
      Assert.EndsWith("[-111]", runs[0].GetAttribute("resultDescription", ""));
      Assert.Equal("0", runs[0].SelectSingleNode("inputs/operatingParameters/@FLOWR").Value);
      Assert.Null(runs[0].SelectSingleNode("outputs"));
      Assert.Null(runs[0].SelectSingleNode("inputs/operatingParameters/@COTReached"));
      Assert.NotNull(runs[1].SelectSingleNode("outputs/performanceParameters"));
      Assert.Equal("-1/2 1 0", _progress.Last());
    }

    [Fact]
    public void RunsMissingTheirConvergenceTargetAreErrors()
    {
      Param("FLOWR").NumberSteps = 0;
      // Severity: a propylene/ethylene ratio of 0.5, which the naphtha reaches and ethane does not.
      _case.Convergence = SpyroConvergence.Severity;
      Param("COTemp").MinValue = 0.5;
      XPathNavigator results = Simulate();
      Assert.Equal("OK", results.SelectSingleNode("simulationResult[1]/spyroRun/@result").Value);
      Assert.Equal(0.5, Value(results, "simulationResult[1]/spyroRun/outputs/performanceParameters/@PE"), 3);
      Assert.EndsWith("[-5002]", results.SelectSingleNode("simulationResult[2]/spyroRun/@resultDescription").Value);

      // Temperature: 500 degC, below the coil inlet temperature of 600 degC.
      _case.Convergence = SpyroConvergence.Temperature;
      _case.FeedstockType = _gases;
      // Under Temperature convergence, 500 is read as degC, and a target below the inlet
      // temperature gives code -5003.
      Param("COTemp").MinValue = 500;
      Assert.EndsWith("[-5003]", Simulate().SelectSingleNode("simulationResult/spyroRun/@resultDescription").Value);
    }

    /// <summary>
    /// Simulates the gases, one of them skipped, into a file in the working folder that also holds
    /// the furnace type: the ethane gets an Error run (no feed rate) and an OK run.
    /// </summary>
    private string SimulateToFile()
    {
      // Pure methanol is over the ignored-components threshold, so it is skipped. The file gets a
      // result for it with no runs.
      Gas("SimulationTests methanol", "MEOH", 100);
      _case.FeedstockType = _gases;
      Param("FLOWR").MinValue = 0;
      string file = Path.Combine(SRSpyroWrapper.SpyroWorkingFolder, "results.xml");
      using (XmlWriter writer = XmlWriter.Create(file))
      {
        writer.WriteStartElement("simulation");
        // The furnace type is written before the results so that reading the file can rebuild a
        // type that is not yet registered.
        _furnaceType.WriteToXml(writer);
        Simulate(writer);
        writer.WriteEndElement();
      }
      return file;
    }

    [Fact]
    public void ResultsReadBackFromAFileHoldingTheFurnaceType()
    {
      string file = SimulateToFile();
      // A furnace type not known yet is read from the file, with the case.
      ECSupport.FurnaceTypeList.Remove(_furnaceType);
      SimulationCase read = SimulatedFurnaceType.ReadSimulationSetFromFile(file);
      Assert.NotSame(_furnaceType, read.FurnaceType);
      Assert.Same(read.FurnaceType, ECSupport.GetFurnaceTypeByName("SimulationTests furnace"));
      Assert.Equal("SimulationTests case", read.Name);
      Assert.Equal(0.0, read.SimulationParameters.First(p => p.Key == "FLOWR").MinValue);
      Assert.True(read.IsValidSimulation);
      Assert.Equal(new[] { "SimulationTests ethane", "SimulationTests methanol" }, read.SimulationResults.Select(r => r.GetAttributeValue("feedstockName")));
      SimulationRunList runs = read.SimulationResults[0].Runs;
      Assert.Equal(new[] { "Error", "OK" }, runs.Select(r => r.Result));
      Assert.Equal(16.0, runs[1].GetOperatingParam("FLOWR"));
      Assert.Equal(1073.15, runs[1].GetPerformanceParam("COTemp"), 4);
      Assert.Equal(128, runs[1].OutputComposition.Length);
      Assert.Empty(runs[0].PerformanceParams);

      // Once known, the type's case of that name takes the results.
      Assert.Same(read, SimulatedFurnaceType.ReadSimulationSetFromFile(file));
      Assert.Equal(2, read.TotalRunCount);

      // Results the file marks as not valid are read so.
      File.WriteAllText(file, File.ReadAllText(file).Replace("<simulationResults ", "<simulationResults validSimulation=\"false\" "));
      Assert.False(SimulatedFurnaceType.ReadSimulationSetFromFile(file).IsValidSimulation);
    }

    [Fact]
    public void ReadingACaseTakesOnlyItsOwnResults()
    {
      SimulationCase other = _furnaceType.NewSimulationCase();
      other.Name = "SimulationTests other case";
      other.CaseType = CaseType.CurrentFeedstock;
      other.CurrentFeedstock = _ethane;
      foreach (SimulationParam param in other.SimulationParameters)
        param.NumberSteps = 0;
      string file = Path.Combine(SRSpyroWrapper.SpyroWorkingFolder, "results.xml");
      using (XmlWriter writer = XmlWriter.Create(file))
      {
        writer.WriteStartElement("simulation");
        _furnaceType.WriteToXml(writer);
        Simulate(writer);
        // The second case's results follow the first case's in the same file. Reading the file
        // still fills only _case, with its own two results.
        ECSupport.SpyroWrapper.DoSimulation(new MessageSink(), other, writer, null);
        writer.WriteEndElement();
      }
      SimulationCase read = SimulatedFurnaceType.ReadSimulationSetFromFile(file);
      Assert.Same(_case, read);
      Assert.Equal(new[] { "SimulationTests naphtha", "SimulationTests ethane" }, read.SimulationResults.Select(r => r.GetAttributeValue("feedstockName")));
    }

    [Fact]
    public void ACaseNamedWithADoubleQuoteIsReadBack()
    {
      // A double quote in the name must not break the lookup of the case when the file is read
      // back.
      _case.Name = "12\" coil";
      string file = SimulateToFile();
      // The furnace type knows no case of that name: it is read from the file.
      _case.Name = "SimulationTests case";
      SimulationCase read = SimulatedFurnaceType.ReadSimulationSetFromFile(file);
      Assert.NotSame(_case, read);
      Assert.Equal("12\" coil", read.Name);
      Assert.Equal(0.0, read.SimulationParameters.First(p => p.Key == "FLOWR").MinValue);
    }

    [Fact]
    public void ResultsGoThroughAStreamAndBack()
    {
      SimulationCase simulated = SimulatedFurnaceType.ReadSimulationSetFromFile(SimulateToFile());
      SimulationCase read = new FurnaceType("SimulationTests copy", 1).NewSimulationCase();
      // The methanol result has no runs, so it is dropped when read from the stream, which leaves
      // a single result.
      using (Stream stream = simulated.GetSimulationResultsXmlStream())
        read.ReadSimulationSetFromStream(stream);

      // A result without runs is left out.
      SimulationResult result = Assert.Single(read.SimulationResults);
      SimulationResult original = simulated.SimulationResults[0];
      Assert.Equal(original.Attributes.Select(original.GetAttributeValue), result.Attributes.Select(result.GetAttributeValue));
      Assert.Equal(original.Runs.Select(r => r.ResultTxt), result.Runs.Select(r => r.ResultTxt));
      for (int i = 0; i < 2; i++)
      {
        // Operating parameters are compared at seven significant digits, so small differences from
        // writing and reading the numbers do not fail the test.
        Assert.Equal(original.Runs[i].OperatingParams.Select(v => v.ToString("G7", CultureInfo.InvariantCulture)), result.Runs[i].OperatingParams.Select(v => v.ToString("G7", CultureInfo.InvariantCulture)));
        Assert.Equal(original.Runs[i].FeedComposition, result.Runs[i].FeedComposition);
        Assert.Equal(original.Runs[i].PerformanceParams, result.Runs[i].PerformanceParams);
        Assert.Equal(original.Runs[i].OutputComposition, result.Runs[i].OutputComposition);
      }
      Assert.Equal(original.OperatingParams, result.OperatingParams);
      Assert.Equal(original.OutputComponents, result.OutputComponents);
    }

    [Fact]
    public void SpyroRunSummarisesARunInDisplayUnits()
    {
      SimulationRun run = SimulatedFurnaceType.ReadSimulationSetFromFile(SimulateToFile()).SimulationResults[0].Runs[1];
      // The summary keys output components in lower case and performance values as written.
      // OpParams joins "key = value unit" pairs with "; " in the result's parameter order, in
      // display units.
      SpyroRun summary = new SpyroRun("ethane at 16 kg/s", run);
      Assert.Equal("ethane at 16 kg/s", summary.Name);
      Assert.Equal(run.OutputComposition.Length + run.PerformanceParams.Length, summary.ParamValues.Count);
      Assert.Equal(run.GetOutputComposition("C2H4"), summary.ParamValues["c2h4"]);
      Assert.Equal(run.GetPerformanceParam("PE"), summary.ParamValues["PE"]);
      string[] opParams = summary.OpParams.Split(new[] { "; " }, StringSplitOptions.None);
      Assert.Equal(run.SimulationResult.OperatingParams, opParams.Select(p => p.Substring(0, p.IndexOf(" = "))));
      // 16 kg/s is 57.6 t/h. The pressure is shown in bar absolute, and COTReached is formatted
      // with G5.
      Assert.Equal(string.Format(CultureInfo.CurrentCulture, "FLOWR = {0} t/h", 57.6), opParams[0]);
      Assert.Equal(string.Format(CultureInfo.CurrentCulture, "POUT = {0} bar a", 1.7), opParams[3]);
      Assert.Equal(string.Format(CultureInfo.CurrentCulture, "COTReached = {0:G5}", 1073.15), opParams[6]);
    }

    [Fact]
    public void IsValidAppliesTheScreeningLimits()
    {
      SimulationRunList runs = SimulatedFurnaceType.ReadSimulationSetFromFile(SimulateToFile()).SimulationResults[0].Runs;
      SimulationRun run = runs[1];
      // With no screening, an Error run is invalid and an OK run is valid.
      Assert.False(runs[0].IsValid(null));
      Assert.True(run.IsValid(null));

      ScreeningParameters screening = new ScreeningParameters();
      ScreeningParameter ethylene = new ScreeningParameter("C2H4");
      screening.Add(ethylene.ParameterName, ethylene);
      ScreeningParameter outletTemperature = new ScreeningParameter("COTemp");
      screening.Add(outletTemperature.ParameterName, outletTemperature);
      // A checked limit on a name the run does not have does not fail the run.
      screening.Add("Unknown", new ScreeningParameter("Unknown") { MinChecked = true, MinValue = 1 });
      Assert.True(run.IsValid(screening));

      // Limits hold at their value; a run outside one checked limit is not valid.
      ethylene.MinChecked = true;
      // Limits are inclusive: a minimum equal to the run's value passes, and 0.01 over it fails.
      ethylene.MinValue = run.GetOutputComposition("C2H4");
      outletTemperature.MaxChecked = true;
      outletTemperature.MaxValue = 1073.15;
      Assert.True(run.IsValid(screening));
      ethylene.MinValue += 0.01;
      Assert.False(run.IsValid(screening));
      ethylene.MinChecked = false;
      // 1073 is below the run's 1073.15, so this maximum fails the run even with the ethylene
      // limit unchecked.
      outletTemperature.MaxValue = 1073;
      Assert.False(run.IsValid(screening));

      // Runs of one result that list other names: the second lacks FLOWR and PE and adds
      // COTReached; the third has no outputs. A limit on a value a run lacks does not screen it.
      SimulationResult result = new SimulationResult();
      result.ReadFromXml(new XPathDocument(new StringReader("<simulationResult>" +
        "<spyroRun result='OK'><inputs><operatingParameters FLOWR='4' STEAM='0.5'/><fullAnalysis C2H6='100'/></inputs><outputs><performanceParameters COTemp='1100' PE='0.4'/><fullAnalysis C2H4='50'/></outputs></spyroRun>" +
        "<spyroRun result='OK'><inputs><operatingParameters STEAM='0.4' COTReached='1073'/><fullAnalysis C2H6='100'/></inputs><outputs><performanceParameters COTemp='1050'/><fullAnalysis C2H4='45'/></outputs></spyroRun>" +
        "<spyroRun result='OK'><inputs><operatingParameters FLOWR='8'/><fullAnalysis C2H6='100'/></inputs></spyroRun></simulationResult>")).CreateNavigator().SelectSingleNode("simulationResult"));
      Assert.Equal(1073.0, result.Runs[1].GetOperatingParam("COTReached"));
      Assert.Equal(0.4, result.Runs[1].GetOperatingParam("STEAM"));
      ScreeningParameters severity = new ScreeningParameters();
      severity.Add("PE", new ScreeningParameter("PE") { MaxChecked = true, MaxValue = 0.3 });
      // With a PE maximum of 0.3, the first run's 0.4 fails it. The second run, without PE, and
      // the third, without outputs, pass.
      Assert.Equal(new[] { false, true, true }, result.Runs.Select(r => r.IsValid(severity)));
    }
  }
}
