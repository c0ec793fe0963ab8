/*
 * Checks the library's run-time data and the objects built from it: unit-system conversions, the
 * component list of a full characterisation, the parameters a new simulation case receives, XML
 * round trips of furnace types with their feedstocks, and the PINA-to-full correlations with their
 * input checks. These tests share the static ECSupport lists and the selected unit system. Any
 * test that adds to a list or switches the system undoes it in a finally block. The "Library"
 * collection keeps test classes that share this state from running in parallel under xUnit.
 * Several tests start from the Naphtha helper's PINA feed and then alter it.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// The jobs that open the run-time data files shipped beside the library.
  /// </summary>
  [Collection("Library")]
  public class DataTests
  {
    /// <summary>
    /// Builds a PINA-characterised feed whose composition sums to 100, so each test can change only
    /// the part it checks.
    /// </summary>
    internal static SRFeedstock Naphtha(string name)
    {
      SRFeedstock naphtha = new SRFeedstock();
      naphtha.Name = name;
      naphtha.CharacterisationType = CharacterisationType.Pina;
      // Eight points in kelvin: initial, then 10, 30, 50, 70, 90 and 95 per cent, then final
      // boiling point, as the readback in the dialog tests confirms.
      naphtha.PinaAnalysis.SetBoilingPoints(308.15, 323.15, 343.15, 363.15, 388.15, 413.15, 423.15, 433.15);
      // Order is normal paraffins, isoparaffins, naphthenics, aromatics; 32 + 30 + 26 + 12 = 100.
      naphtha.PinaAnalysis.SetComposition(32, 30, 26, 12);
      naphtha.PinaAnalysis.Density = 700;
      return naphtha;
    }

    [Fact]
    public void UnitSystemsShowTemperaturePressureAndDerivedSets()
    {
      try
      {
        Units.SelectSystem("English");
        // English display: 373.15 K shows as 212 °F, 2.0e5 Pa as 29.0075 psi, and 10 kg/s as 10 ×
        // 3600 × 2.20462 ≈ 79366 lb/h.
        Assert.Equal(212.0, Units.Temperature.Display.External(373.15), 6);
        Assert.Equal(29.0075, Units.Pressure.Display.External(2.0e5), 3);
        Assert.Equal(79366.0, Units.GetUnitSetById("massFlowrate").Display.External(10.0), 0);
        Units.SelectSystem("Metric");
        // Metric display: 373.15 K shows as 100 °C, and the mass flow set's other converter turns
        // 10 kg/s into 36000 kg/h.
        Assert.Equal(100.0, Units.Temperature.Display.External(373.15), 6);
        Assert.Equal(36000.0, Units.GetUnitSetById("massFlowrate").Spyro.External(10.0), 6);
      }
      finally
      {
        // Restores metric even when an assertion fails, because every test in the collection sees
        // the selected system.
        Units.SelectSystem("Metric");
      }
    }

    [Fact]
    public void RelativeSetExportsInItsExportUnit()
    {
      // The relative pressure-drop set has its own export converter: 50000 Pa leaves as 0.5 bar.
      UnitConverter export = Units.PressureDrop.Relative().Export;
      Assert.Equal(0.5, export.External(50000), 9);
      Assert.Equal("bar", export.ExternalUnit);
    }

    [Fact]
    public void ComponentsComeFromTheSpecification()
    {
      FullCharacterisation full = new FullCharacterisation();
      // A new full characterisation holds 128 components, indexed 1 to 128 in order, and IsValid
      // fails for three of them.
      Assert.Equal(128, full.Composition.Count);
      Assert.Equal(Enumerable.Range(1, 128), full.Composition.Select(c => c.CompositionIndex));
      Assert.Equal(3, full.Composition.Count(c => !c.IsValid()));

      foreach (ComponentEntry entry in full.Composition)
        entry.ComponentFraction = 1.0;
      // With every fraction at 1, Normalise scales the total to 100, so each component ends at
      // 100/128.
      full.Normalise();
      Assert.Equal(100.0, full.Composition.Sum(c => c.ComponentFraction), 9);
      Assert.InRange(full.HydrogenCarbonRatio, 1.0, 3.0);
      // The ignored share equals the three invalid components' part: 3 × 100/128 = 300/128 ≈ 2.34.
      Assert.Equal(300.0 / 128.0, full.PercentIgnored, 9);

      Assert.Equal(28.054, MWSupport.MolecularWeight("C2H4"), 2);
      // An unknown element symbol gives a molecular weight of 0, not an exception.
      Assert.Equal(0.0, MWSupport.MolecularWeight("C2Xx4"));
    }

    [Fact]
    public void NewSimulationCaseTakesTheSpecificationParameters()
    {
      FurnaceType furnaceType = new FurnaceType("DataTests furnace", 1);
      SimulationCase simulationCase = furnaceType.NewSimulationCase();
      // A new case copies its parameter keys from the specification, and only the fourth
      // simulation parameter is not full-factorial.
      Assert.Equal(new[] { "FLOWR", "STEAM", "COTemp", "POUT" }, simulationCase.SimulationParameters.Select(p => p.Key));
      Assert.Equal(new[] { true, true, true, false }, simulationCase.SimulationParameters.Select(p => p.FullFactorial));
      Assert.Equal(new[] { "TEMPI", "KFACT", "FOUL" }, simulationCase.AdjustmentParameters.Select(p => p.Key));
      // The first adjustment parameter has a minimum of 873.15 K, which is 600 °C.
      Assert.Equal(873.15, simulationCase.AdjustmentParameters[0].MinValue);
      Assert.Equal(3, simulationCase.MinFullFactorialCount);
    }

    [Fact]
    public void FurnaceTypeWritesAndReadsItsFeedstocksAndCases()
    {
      FurnaceType furnaceType = new FurnaceType("DataTests round trip", 2);
      FeedstockType feedType = new FeedstockType("DataTests naphthas");
      // The feedstock type is in the global list while the furnace type is written. It is taken
      // out before reading, so the reader must build a new one, which the NotSame checks confirm.
      ECSupport.FeedstockTypeList.Add(feedType);
      feedType.AddFurnaceType(furnaceType);
      feedType.AddFeedstock(Naphtha("DataTests light"));
      SRFeedstock full = new SRFeedstock();
      full.Name = "DataTests ethane";
      // A second feed is given only as a full analysis: pure ethane.
      full.FullAnalysis.GetComponentByName("C2H6").ComponentFraction = 100;
      feedType.AddFeedstock(full);
      furnaceType.NewSimulationCase().Name = "DataTests case";

      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        furnaceType.WriteToXml(writer);
      ECSupport.FeedstockTypeList.Remove(feedType);

      // Reading registers the new furnace type and feedstock type in the global lists, so the
      // finally block removes both, the feedstock type by its name.
      FurnaceType read = FurnaceType.ReadFromXml(XmlReader.Create(new StringReader(text.ToString())));
      try
      {
        Assert.NotSame(furnaceType, read);
        FeedstockType readType = Assert.Single(read.FeedstockTypes);
        Assert.NotSame(feedType, readType);
        Assert.Equal(new[] { "DataTests light", "DataTests ethane" }, readType.Feedstocks.Select(f => f.Name));
        // A feed written from the Pina helper reads back with its PINA analysis typed as naphtha.
        Assert.Equal(PinaType.Naphtha, readType.Feedstocks[0].PinaAnalysis.Type);
        Assert.Equal(30.0, readType.Feedstocks[0].PinaAnalysis.PinaIsoParaffins);
        Assert.Equal(100.0, readType.Feedstocks[1].FullAnalysis.GetComponentByName("C2H6").ComponentFraction);
        Assert.Equal("DataTests case", Assert.Single(read.SimulationCases).Name);
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(read);
        ECSupport.FeedstockTypeList.Remove(ECSupport.GetFeedstockTypeByName("DataTests naphthas"));
      }
    }

    [Fact]
    public void UnsetEndOfLifeFlowrateTakesItsDefault()
    {
      FurnaceType set = new FurnaceType("DataTests flow limits", 1) { MaxFlowrate = 14, MinFlowrate = 5 };
      // No end-of-life flowrate was set, yet it reads 8 here and again after the round trip with
      // limits 12 and 6. In neither case is it the midpoint, which would be 9.5 and 9.
      Assert.Equal(8.0, set.EndOfLifeFlowrate, 9);

      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text))
        new FurnaceType("DataTests saved limits", 1) { MaxFlowrate = 12, MinFlowrate = 6 }.WriteToXml(writer);
      FurnaceType read = FurnaceType.ReadFromXml(XmlReader.Create(new StringReader(text.ToString())));
      // Removed before the assertion so a failure cannot leave the read type in the list.
      ECSupport.FurnaceTypeList.Remove(read);
      Assert.Equal(new[] { 12.0, 6.0, 8.0 }, new[] { read.MaxFlowrate, read.MinFlowrate, read.EndOfLifeFlowrate });
    }

    [Fact]
    public void NaphthaConvertsToFullByCorrelations()
    {
      SRFeedstock naphtha = Naphtha("DataTests correlated");
      // Conversion succeeds and switches the feed to Full. The component groups then give back the
      // input PINA percentages to six places.
      Assert.True(SRFeedstock.ConvertPinaToFull(new MessageSink(), naphtha, false));
      Assert.Equal(CharacterisationType.Full, naphtha.CharacterisationType);
      var groups = naphtha.FullAnalysis.ComponentGroups;
      Assert.Equal(32.0, groups[ComponentType.Paraffin], 6);
      Assert.Equal(30.0, groups[ComponentType.Isoparaffin], 6);
      Assert.Equal(26.0, groups[ComponentType.Naphthenic], 6);
      Assert.Equal(12.0, groups[ComponentType.Aromatic], 6);
    }

    [Fact]
    public void CorrelationsTakeTheNaphthas95PointForAMissingFinalPoint()
    {
      SRFeedstock naphtha = Naphtha("DataTests 95 point");
      // A final boiling point of 0 counts as missing, and the correlations fall back on the 95 %
      // point.
      naphtha.PinaAnalysis.SetBoilingPoints(300.15, 315.15, 330.15, 345.15, 362.15, 385.15, 395.15, 0);
      naphtha.PinaAnalysis.SetComposition(40, 30, 20, 10);
      naphtha.PinaAnalysis.Density = 665;
      Assert.True(SRFeedstock.ConvertPinaToFull(new MessageSink(), naphtha, false));
      // As the same feed given with final point 395.15 K converts.
      Assert.Equal(12.70, naphtha.FullAnalysis.GetComponentByName("NC6H14").ComponentFraction, 2);
      Assert.Equal(3.28, naphtha.FullAnalysis.GetComponentByName("NC4H10").ComponentFraction, 2);
    }

    [Fact]
    public void PinaChecksRefuseBadAnalyses()
    {
      SRFeedstock naphtha = Naphtha("DataTests checked");
      PINAConversion conversion = new PINAConversion();
      // A null sink is accepted here. 70/10/10/10 sums to 100 yet is refused, so the check looks
      // at more than the total.
      Assert.True(conversion.CheckPINA(null, naphtha));
      naphtha.PinaAnalysis.SetComposition(70, 10, 10, 10);
      Assert.False(conversion.CheckPINA(null, naphtha));

      // 40 + 30 + 30 + 20 = 120. Conversion fails with exactly one warning and leaves the feed as
      // PINA.
      naphtha.PinaAnalysis.SetComposition(40, 30, 30, 20);
      MessageLogCollector log = new MessageLogCollector(null);
      Assert.False(SRFeedstock.ConvertPinaToFull(log, naphtha, false));
      Assert.Equal(1, log.Warnings);
      Assert.Equal(CharacterisationType.Pina, naphtha.CharacterisationType);
    }
  }
}
