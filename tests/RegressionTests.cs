/*
 * Checks how a regression data set built on a simulation case selects, weights and writes the
 * case's runs, and how its settings are exported, imported and copied. SimulatedCase serialises
 * hand-made run XML into results text and reads it into a new case of a new furnace type. Each
 * test then creates a set through FurnaceType.NewRegressionSet, changes weights, screening or
 * options, and queries the written XML with XPath. Inputs and Weights parse a set's regression
 * inputs and reduce them to a "name:weight" list in document order.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Regression sets of a furnace type on a case simulated by reading back a results file.
  /// </summary>
  [Collection("Library")]
  public class RegressionTests
  {
    /// <summary>
    /// Builds one spyroRun with the given result text and coil outlet temperature. The temperature
    /// appears both as an input and as a performance value, so screening on COTemp sees it.
    /// Invariant culture keeps the number culture-free, so Run("OK", 1100) writes COTemp='1100'.
    /// </summary>
    private static string Run(string result, double cot)
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "<spyroRun result='{0}' resultDescription='{0} run'><inputs>" +
        "<operatingParameters FLOWR='10' STEAM='0.5' COTemp='{1}' POUT='200000'/><fullAnalysis C2H6='90' C3H8='10'/></inputs>" +
        "<outputs><fullAnalysis C2H4='30' C3H6='15'/><performanceParameters COTemp='{1}' PE='0.5'/></outputs></spyroRun>",
        result, cot);
    }

    /// <summary>
    /// A case of a new type, simulated with naphthas N1 (three runs, one hot, one failed) and N2,
    /// a feedstock E1 of no type and a gas G1 without runs.
    /// </summary>
    internal static SimulationCase SimulatedCase(string typeName)
    {
      // N1 has OK runs at 1100 and 1200 and an Error run, N2 has one OK run, and E1 has no
      // feedstockType attribute. As the first test's assertions show, the set files E1 under an
      // "Unknown" type weighting, and G1, with no runs, gets no weighting at all.
      string results = "<simulationResults>" +
        "<simulationResult feedstockType='Naphtha' feedstockName='N1'>" + Run("OK", 1100) + Run("OK", 1200) + Run("Error", 1100) + "</simulationResult>" +
        "<simulationResult feedstockType='Naphtha' feedstockName='N2'>" + Run("OK", 1120) + "</simulationResult>" +
        "<simulationResult feedstockName='E1'>" + Run("OK", 1100) + "</simulationResult>" +
        "<simulationResult feedstockType='Gas' feedstockName='G1'/></simulationResults>";
      SimulationCase simulationCase = new FurnaceType(typeName, 1).NewSimulationCase();
      // The case must hold results before NewRegressionSet is called, because the set builds its
      // feedstock weightings from the case's results.
      simulationCase.ReadSimulationSetFromStream(new MemoryStream(Encoding.UTF8.GetBytes(results)));
      return simulationCase;
    }

    /// <summary>
    /// Writes the set's regression inputs into a string and returns the simulationResults root
    /// element for XPath queries.
    /// </summary>
    private static XPathNavigator Inputs(RegressionDataSet set)
    {
      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        set.WriteRegressionInputsToXml(writer);
      return new XPathDocument(new StringReader(text.ToString())).CreateNavigator().SelectSingleNode("simulationResults");
    }

    /// <summary>
    /// Joins feedstockName and weight of each written simulationResult in document order. Two
    /// naphthas left at their defaults give "N1:1,N2:1".
    /// </summary>
    private static string Weights(RegressionDataSet set)
    {
      return string.Join(",", Inputs(set).Select("simulationResult").Cast<XPathNavigator>()
        .Select(n => n.GetAttribute("feedstockName", "") + ":" + n.GetAttribute("weight", "")));
    }

    [Fact]
    public void RegressionSetWritesWeightedScreenedRuns()
    {
      SimulationCase simulationCase = SimulatedCase("RegressionTests inputs");
      // The derived input written at 79 is named STEAM, so this user function makes that parameter
      // a derived input.
      simulationCase.SimulationParameters[1].UserFunction = "FLOWR/20";
      RegressionDataSet set = simulationCase.FurnaceType.NewRegressionSet("R1");
      Assert.Same(simulationCase, set.SimulationCase);
      Assert.Equal(new[] { "Naphtha", "Unknown" }, set.FeedstockTypeWeights.Select(w => w.Name));
      Assert.Equal(new[] { "N1", "N2" }, set.GetFeedstockTypeWeight("Naphtha").FeedstockWeights.Select(w => w.Name));
      // The written weight is the type weight times the feedstock weight. N2 gets 2.0 × 0.25 =
      // 0.5, and N1, left at feedstock weight 1, gets 2 × 1 = 2.
      set.SetWeights("Naphtha", "N2", 2.0, 0.25);
      // A type weight of zero keeps every result of that type out of the inputs, so E1 is not
      // written at 82.
      set.GetFeedstockTypeWeight("Unknown").Weight = 0;
      // A checked maximum of 1150 screens out N1's run at 1200. With the Error run also left out,
      // only N1's 1100 run remains, as counted at 85.
      ScreeningParameter hot = set.AddScreeningParameter("COTemp");
      hot.MaxChecked = true;
      hot.MaxValue = 1150;
      set.RegressionOptimization = RegressionDataSet.RegressionOptimisation.Sequenced;

      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        set.WriteRegressionInputsToXml(writer);
      XPathNavigator root = new XPathDocument(new StringReader(text.ToString())).CreateNavigator().SelectSingleNode("simulationResults");
      Assert.Equal("R1", root.GetAttribute("regressionSet", ""));
      Assert.Equal("RegressionTests inputs", root.GetAttribute("furnaceType", ""));
      Assert.Equal("sequenced", root.GetAttribute("optimization", ""));
      Assert.Equal("STEAM", root.SelectSingleNode("derivedInputs/derivedInput/@name").Value);
      Assert.Equal("Control,FLOWR,RadWTemp", string.Join(",", root.Select("functions/function/@name").Cast<XPathNavigator>().Select(n => n.Value)));
      Assert.Equal("temperature", root.SelectSingleNode("functions/function[@name='Control']/@unitId").Value);
      Assert.Equal("N1:2,N2:0.5", string.Join(",", root.Select("simulationResult").Cast<XPathNavigator>()
        .Select(n => n.GetAttribute("feedstockName", "") + ":" + n.GetAttribute("weight", ""))));
      // The first run of N1 is the one that passed screening. Its input and output values are
      // copied through as they were read.
      XPathNavigator run = root.SelectSingleNode("simulationResult/spyroRun");
      Assert.Equal(1.0, root.Evaluate("count(simulationResult[1]/spyroRun)"));
      Assert.Equal("1100", run.SelectSingleNode("inputs/operatingParameters/@COTemp").Value);
      Assert.Equal("90", run.SelectSingleNode("inputs/fullAnalysis/@C2H6").Value);
      Assert.Equal("15", run.SelectSingleNode("outputs/fullAnalysis/@C3H6").Value);
      Assert.Equal("0.5", run.SelectSingleNode("outputs/performanceParameters/@PE").Value);

      // New results refresh the set: weights of feedstocks no longer simulated go, the rest stay.
      simulationCase.ReadSimulationSetFromStream(new MemoryStream(Encoding.UTF8.GetBytes(
        "<simulationResults><simulationResult feedstockType='Naphtha' feedstockName='N2'>" + Run("OK", 1100) + "</simulationResult></simulationResults>")));
      FeedTypeInputWeight naphtha = Assert.Single(set.FeedstockTypeWeights);
      Assert.Equal(0.25, Assert.Single(naphtha.FeedstockWeights).Weight);
    }

    [Fact]
    public void WeightsExportImportAndCopy()
    {
      SimulationCase simulationCase = SimulatedCase("RegressionTests weights");
      RegressionDataSet set = simulationCase.FurnaceType.NewRegressionSet("W1");
      set.Description = "light";
      set.SetWeights("Naphtha", "N1", 3.0, 0.5);
      // Extra/X1 is not in the simulated results. Its weighting is still kept and exported: a type
      // weight of 0 gives a TotalWeight of 0 × 4 = 0, while the feedstock weight 4 is preserved.
      set.SetWeights("Extra", "X1", 0.0, 4.0);
      set.DefaultSteamHCRatio = 0.45;
      set.RegressionOptimization = RegressionDataSet.RegressionOptimisation.Accuracy;
      set.ControlMax = 1200;
      set.ControlMin = 1000;
      set.DefaultControlValue = 1050;
      ScreeningParameter screen = set.AddScreeningParameter("PE");
      screen.MinChecked = true;
      screen.MinValue = 0.25;

      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
        set.ExportWeightsToXml(writer);
      RegressionDataSet imported = simulationCase.FurnaceType.NewRegressionSet("W2");
      // The import overwrites the name and the other settings of set W2 with those of W1, as the
      // next assertions show.
      imported.ImportWeightsFromXml(XmlReader.Create(new StringReader(text.ToString())));

      Assert.Equal("W1", imported.Name);
      Assert.Equal("light", imported.Description);
      Assert.Equal(0.45, imported.DefaultSteamHCRatio);
      Assert.Equal(RegressionDataSet.RegressionOptimisation.Accuracy, imported.RegressionOptimization);
      // After import, the set refers to the same control-function object as the source set, not to
      // a copy of it.
      Assert.Same(set.ControlFunction, imported.ControlFunction);
      Assert.Equal(new[] { 1000.0, 1200.0, 1050.0 }, new[] { imported.ControlMin, imported.ControlMax, imported.DefaultControlValue });
      // TotalWeight is the type weight times the feedstock weight: 3.0 × 0.5 = 1.5.
      Assert.Equal(1.5, imported.GetFeedstockTypeWeight("Naphtha").GetFeedstockWeight("N1").TotalWeight);
      Assert.Equal(0.0, imported.GetFeedstockTypeWeight("Extra").GetFeedstockWeight("X1").TotalWeight);
      Assert.Equal(4.0, imported.GetFeedstockTypeWeight("Extra").GetFeedstockWeight("X1").Weight);
      ScreeningParameter read = imported.GetScreeningParameter("PE");
      Assert.True(read.MinChecked);
      Assert.False(read.MaxChecked);
      Assert.Equal(0.25, read.MinValue);

      RegressionDataSet copy = new RegressionDataSet();
      // CopyFrom prefixes "Copy of " to the name and the description. It shares the simulation
      // case but creates new weighting objects, so later edits to the copy leave the source set
      // unchanged.
      copy.CopyFrom(set);
      Assert.Equal("Copy of W1", copy.Name);
      Assert.Equal("Copy of light", copy.Description);
      Assert.Same(simulationCase, copy.SimulationCase);
      Assert.NotSame(set.GetFeedstockTypeWeight("Naphtha"), copy.GetFeedstockTypeWeight("Naphtha"));
      Assert.Equal(1.5, copy.GetFeedstockTypeWeight("Naphtha").GetFeedstockWeight("N1").TotalWeight);
      Assert.True(copy.GetScreeningParameter("PE").MinChecked);
    }

    [Fact]
    public void ResultWithoutWeightingIsLeftOut()
    {
      SimulationCase simulationCase = new FurnaceType("RegressionTests unweighted", 1).NewSimulationCase();
      simulationCase.ReadSimulationSetFromStream(new MemoryStream(Encoding.UTF8.GetBytes("<simulationResults>" +
        "<simulationResult feedstockType='Propane' feedstockName='Propane-B'>" + Run("OK", 1100) + "</simulationResult>" +
        "<simulationResult feedstockType='Naphtha' feedstockName='Naphtha-C'>" + Run("OK", 1100) + "</simulationResult></simulationResults>")));
      RegressionDataSet set = simulationCase.FurnaceType.NewRegressionSet("U1");
      set.SetWeights("Propane", "Propane-B", 1.0, 0.5);
      // Removing the Naphtha weighting leaves Naphtha-C without a weighting, so its result is not
      // written. Propane-B is written with 1.0 × 0.5 = 0.5.
      set.FeedstockTypeWeights.Remove(set.GetFeedstockTypeWeight("Naphtha"));
      Assert.Equal("Propane-B:0.5", Weights(set));
    }

    [Fact]
    public void DerivedInputIsWrittenWithItsUserFunction()
    {
      SimulationCase simulationCase = SimulatedCase("RegressionTests derived");
      simulationCase.SimulationParameters[1].UserFunction = "FLOWR/20";
      // The derived input carries the parameter's user function as its equation attribute.
      XPathNavigator input = Inputs(simulationCase.FurnaceType.NewRegressionSet("D1")).SelectSingleNode("derivedInputs/derivedInput");
      Assert.Equal("STEAM=FLOWR/20", input.GetAttribute("name", "") + "=" + input.GetAttribute("equation", ""));
    }

    [Fact]
    public void CustomSequenceSurvivesACopy()
    {
      RegressionDataSet set = SimulatedCase("RegressionTests sequence").FurnaceType.NewRegressionSet("S1");
      set.StandardSequence = false;
      RegressionDataSet copy = new RegressionDataSet();
      copy.CopyFrom(set);
      // A non-standard sequence setting must survive CopyFrom.
      Assert.False(copy.StandardSequence);
    }

    [Fact]
    public void WeightOfNoFeedTypeSetsTheUnknownWeighting()
    {
      RegressionDataSet set = SimulatedCase("RegressionTests unknown").FurnaceType.NewRegressionSet("K1");
      // A null feedstock type addresses the Unknown weighting that holds E1. Setting its type
      // weight to 0 drops E1 from the output and leaves the naphthas at their default weight of 1.
      set.SetWeights(null, "E1", 0.0, 1.0);
      Assert.Equal("N1:1,N2:1", Weights(set));
    }
  }
}
