/*
 * Checks blend sets and feedstock blends of a simulation case, with the feed-type limits held in
 * each set. Case builds a furnace type with three feedstock types, two holding one feedstock each
 * and one left empty, and starts a case from it. Write turns a case into indented XML text and
 * ReadBack loads that text into a fresh case of the same furnace type. Comparing values and
 * rewritten XML before and after shows what survives a round trip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Blend sets of a simulation case, with their feed-type limits, and the case's feedstock
  /// blends.
  /// </summary>
  [Collection("Library")]
  public class BlendTests
  {
    /// <summary>
    /// A case of a type that takes naphthas, gases and an empty feedstock type.
    /// </summary>
    private static SimulationCase Case(string name)
    {
      FurnaceType type = new FurnaceType(name, 1);
      foreach (string feedType in new[] { "naphthas", "gases", "empty" })
      {
        FeedstockType feedstockType = new FeedstockType(name + " " + feedType);
        type.AddFeedstockType(feedstockType);
        // The empty type gets no feedstock, and the set below lists only the naphthas and gases
        // types.
        if (feedType != "empty")
        {
          SRFeedstock feedstock = new SRFeedstock();
          feedstock.Name = name + " " + feedType + " 1";
          feedstockType.AddFeedstock(feedstock);
        }
      }
      return type.NewSimulationCase();
    }

    private static string Write(SimulationCase simulationCase)
    {
      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
        simulationCase.WriteToXml(writer);
      return text.ToString();
    }

    private static SimulationCase ReadBack(SimulationCase simulationCase)
    {
      // A fresh case from the same furnace type gives the read XML the same feedstock types to
      // attach to.
      SimulationCase read = simulationCase.FurnaceType.NewSimulationCase();
      read.ReadFromXml(XmlReader.Create(new StringReader(Write(simulationCase))));
      return read;
    }

    [Fact]
    public void BlendSetsKeepTheirFeedTypeLimitsThroughTheCase()
    {
      SimulationCase simulationCase = Case("BlendTests sets");
      // Passing true creates the missing set; a later lookup returns the same object, and names
      // match only with the same case.
      BlendSet set = simulationCase.GetBlendSetByName("Winter", true);
      Assert.Same(set, simulationCase.GetBlendSetByName("Winter", false));
      Assert.Null(simulationCase.GetBlendSetByName("winter", false));
      Assert.Equal(4.0, set.MinFlow);
      Assert.Equal(16.0, set.MaxFlow);
      Assert.Equal(new[] { "BlendTests sets naphthas", "BlendTests sets gases" }, set.BlendSetFeedTypes.Select(t => t.TypeName));
      set.NumberOfFurnaces = 2;
      BlendSetFeedType naphthas = set.BlendSetFeedTypes[0], gases = set.BlendSetFeedTypes[1];
      naphthas.MinFlow = 8;
      naphthas.MaxPercent = 60;
      gases.MinPercent = 10;
      gases.MaxFlow = 4;
      // The numbers fit 8 over 2 furnaces times the 16 maximum flow for 0.25, and 4 over 2
      // furnaces times the 4 minimum flow for 0.5.
      Assert.Equal(0.25, naphthas.MinEffectiveFraction);
      Assert.Equal(0.5, gases.MaxEffectiveFraction);
      // The set reports no blends until a blend value is set in it, then turns OK.
      Assert.Equal(BlendSet.BlendSetStatus.NoBlendsGenerated, set.Status);
      set.Blends.SetBlendValue("BlendTests sets naphthas 1", 0, 70, BlendSource.MidPoint);
      Assert.Equal(BlendSet.BlendSetStatus.OK, set.Status);
      simulationCase.AddBlendSet().Name = "Summer";

      SimulationCase read = ReadBack(simulationCase);
      Assert.Equal(new[] { "Winter", "Summer" }, read.BlendSets.Select(s => s.Name));
      BlendSet readSet = read.BlendSets[0];
      Assert.Same(read, readSet.SimulationCase);
      Assert.Equal(2, readSet.NumberOfFurnaces);
      // Limits are read in the order MinFlow, MaxFlow, MinPercent, MaxPercent; limits never set
      // read back as -1.
      Assert.Equal(new[] { 8.0, -1, -1, 60 }, new[] { readSet.BlendSetFeedTypes[0].MinFlow, readSet.BlendSetFeedTypes[0].MaxFlow, readSet.BlendSetFeedTypes[0].MinPercent, readSet.BlendSetFeedTypes[0].MaxPercent });
      Assert.Equal(new[] { -1, 4.0, 10, -1 }, new[] { readSet.BlendSetFeedTypes[1].MinFlow, readSet.BlendSetFeedTypes[1].MaxFlow, readSet.BlendSetFeedTypes[1].MinPercent, readSet.BlendSetFeedTypes[1].MaxPercent });
      Assert.Equal(Write(simulationCase), Write(read));
    }

    [Fact]
    public void FeedTypeLimitsStayConsistent()
    {
      SimulationCase simulationCase = Case("BlendTests limits");
      BlendSet set = simulationCase.AddBlendSet();
      set.NumberOfFurnaces = 2;
      BlendSetFeedType limits = set.BlendSetFeedTypes[0];
      // A limit that cannot hold beside the others is refused and stays -1: 40 exceeds 2 furnaces
      // times 16, a 20% maximum is below the 25% that 8 of flow already forces, and a maximum flow
      // of 6 is below the minimum of 8.
      limits.MinFlow = 40;
      Assert.Equal(-1, limits.MinFlow);
      limits.MinFlow = 8;
      limits.MaxPercent = 20;
      Assert.Equal(-1, limits.MaxPercent);
      limits.MaxFlow = 6;
      Assert.Equal(-1, limits.MaxFlow);
      limits.MinFlow = -1;
      limits.MinPercent = 30;
      // Flow 2 over 2 furnaces times 4 is 25%, below the 30% minimum, so it is refused; 3.2 gives
      // 40% and is kept.
      limits.MaxFlow = 2;
      Assert.Equal(-1, limits.MaxFlow);
      limits.MaxFlow = 3.2;
      Assert.Equal(0.3, limits.MinEffectiveFraction);
      Assert.Equal(0.4, limits.MaxEffectiveFraction);
      Assert.Equal(BlendSet.BlendSetStatus.InvalidName, set.Status);
      set.Name = "Only";
      BlendSetFeedType gases = set.BlendSetFeedTypes[1];
      // A 40% naphtha maximum plus a 50% gas maximum cannot reach 100%, and below a 30% naphtha
      // minimum plus an 80% gas minimum exceeds it.
      gases.MaxPercent = 50;
      Assert.Equal(BlendSet.BlendSetStatus.MaxSumError, set.Status);
      gases.MaxPercent = -1;
      gases.MinPercent = 80;
      Assert.Equal(BlendSet.BlendSetStatus.MinSumError, set.Status);

      // Feedstock types follow the furnace type: an emptied type drops out of the set.
      simulationCase.FurnaceType.FeedstockTypes[1].Clear();
      simulationCase.FurnaceType.RemoveFeedstockType(simulationCase.FurnaceType.FeedstockTypes[2]);
      Assert.Single(set.BlendSetFeedTypes);
    }

    [Fact]
    public void BlendsSortByFeedAndReadBack()
    {
      SimulationCase simulationCase = Case("BlendTests blends");
      FeedstockBlends blends = simulationCase.FeedstockBlends;
      blends.BlendModel = BlendModel.Global;
      blends.SetBlendValue("naphtha", 0, 60, BlendSource.User);
      blends.SetBlendValue("ethane", 0, 40, BlendSource.User);
      blends.SetBlendValue("Butane", 1, 100, BlendSource.FillIn);
      simulationCase.IsValidSimulation = true;
      // Changing a blend value marks the case as no longer a valid simulation.
      blends.SetBlendValue("naphtha", 1, 5, BlendSource.Bounding);
      Assert.False(simulationCase.IsValidSimulation);
      // Blend index 3 lies past the end while only blends 0 and 1 exist, so it is refused.
      Assert.Throws<System.ArgumentOutOfRangeException>(() => blends.SetBlendValue("naphtha", 3, 1, BlendSource.User));

      // Sorting moves each feedstock's values with its name, so Butane's unset first value reads
      // as 0.
      blends.SortByFeedName();
      Assert.Equal(new[] { "Butane", "ethane", "naphtha" }, blends.FeedstockNames);
      Assert.Equal(new[] { 0, 40, 60.0 }, blends.Blends[0]);
      Assert.Equal(new[] { 100, 0, 5.0 }, blends.Blends[1]);

      // A blend without values is written empty and read as none.
      blends.Blends.Insert(1, new List<double>());
      blends.BlendSources.Insert(1, BlendSource.User);
      simulationCase.AddBlendSet().Name = "Set";
      FeedstockBlends read = ReadBack(simulationCase).FeedstockBlends;
      Assert.Equal(BlendModel.Global, read.BlendModel);
      Assert.Equal(blends.FeedstockNames, read.FeedstockNames);
      Assert.Equal(blends.Blends.Where(b => b.Count > 0), read.Blends);
      // The inserted empty blend and its source are gone after reading; blend 1 shows Bounding,
      // the source of its latest value.
      Assert.Equal(new[] { BlendSource.User, BlendSource.Bounding }, read.BlendSources.ToArray());

      // A case whose blends are still empty keeps its blend sets too.
      blends.Clear();
      Assert.Equal("Set", Assert.Single(ReadBack(simulationCase).BlendSets).Name);
    }
  }
}
