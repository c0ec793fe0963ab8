/*
 * Builds furnace banks in memory and checks that furnaces, feed headers, feed streams, the
 * furnace-header connections and the line-ups stay consistent as items are added, removed, renamed
 * or read back from XML. Bank gives each bank furnaces of one type, headers h1 and h2, and streams
 * naphtha and ethane routed by default to the header at the same position. Types and banks put
 * into the ECSupport lists are taken out in finally blocks. Write indents its output so that a
 * read copy can be compared with its source as text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Furnace banks as a program joins them: furnaces of a type, feed headers and streams, the
  /// furnace-header connections and the line-ups built from them.
  /// </summary>
  [Collection("Library")]
  public class PlantTests
  {
    private static FurnaceType AddType(string name)
    {
      // Registers a new furnace type; the caller must remove it from the list.
      FurnaceType type = new FurnaceType(name, 1);
      ECSupport.FurnaceTypeList.Add(type);
      return type;
    }

    private static FurnaceBank Bank(string name, FurnaceType type, params string[] furnaces)
    {
      FurnaceBank bank = new FurnaceBank();
      bank.Name = name;
      // With no names given, the furnaces are name + "f1" and name + "f2". Names read back
      // upper-case, so "PTA" gives PTAF1.
      foreach (string furnace in furnaces.Length > 0 ? furnaces : new[] { name + "f1", name + "f2" })
      {
        SRFurnace srFurnace = new SRFurnace();
        srFurnace.Name = furnace;
        srFurnace.Type = type;
        bank.AddFurnace(srFurnace);
      }
      foreach (string header in new[] { "h1", "h2" })
      {
        FeedHeader feedHeader = new FeedHeader();
        feedHeader.Name = header;
        bank.AddFeedHeader(feedHeader);
      }
      foreach (string stream in new[] { "naphtha", "ethane" })
      {
        FeedStream feedStream = new FeedStream();
        feedStream.Name = stream;
        // Counting streams before adding gives 0 and then 1, so naphtha defaults to h1 and ethane
        // to h2.
        feedStream.DefaultFeedHeader = bank.FeedHeaders[bank.FeedStreams.Count];
        bank.AddFeedStream(feedStream);
      }
      return bank;
    }

    private static string Write(FurnaceBank bank)
    {
      StringBuilder text = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
        bank.WriteToXml(writer, true);
      return text.ToString();
    }

    private static double Allocation(LineUp lineUp, SRFurnace furnace, FeedStream stream)
    {
      // Looks up the furnace's line-up by name, then the stream's allocation within it.
      return lineUp.GetFurnaceLineUp(furnace.Name).GetFeedStreamAllocObj(stream).Allocation;
    }

    [Fact]
    public void BankLinesUpItsFurnacesAndReadsBackWhatItWrote()
    {
      // Takes the furnace type of the regression tests' simulated case and adds sets R1 and R2
      // with empty correlations, so furnaces and line-ups can name them.
      FurnaceType type = RegressionTests.SimulatedCase("PlantTests type").FurnaceType;
      ECSupport.FurnaceTypeList.Add(type);
      foreach (string name in new[] { "R1", "R2" })
        type.NewRegressionSet(name).CorrelationsXml = new XPathDocument(new StringReader("<fit/>")).CreateNavigator();
      FurnaceBank bank = Bank("PTA", type);
      ECSupport.FurnaceBankList.Add(bank);
      try
      {
        SRFurnace f1 = bank.Furnaces[0], f2 = bank.Furnaces[1];
        f2.DefaultRegressionName = "R2";
        FeedHeader h1 = bank.FeedHeaders[0], h2 = bank.FeedHeaders[1];
        FeedStream naphtha = bank.FeedStreams[0], ethane = bank.FeedStreams[1];
        Assert.Equal("PTAF1", f1.Name);
        // With no allocation set, the connections are not valid.
        Assert.False(bank.FurnaceHeaderConnections.IsValid);
        bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f1.Name).SetFeedHeaderAllocationValue(h1, 30.0);
        bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f2.Name).SetFeedHeaderAllocationValue(h2, 12.5);
        bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f2.Name).Equivalence = 0.8;
        Assert.True(bank.FurnaceHeaderConnections.IsValid);

        // The default line-up follows the connections and each stream's default header. F1 has 30
        // on h1, where naphtha goes; F2 has 12.5 on h2, where ethane goes.
        LineUp byHeaders = bank.GenerateDefaultLineUp();
        Assert.Equal("L001", byHeaders.Name);
        Assert.Equal(30.0, Allocation(byHeaders, f1, naphtha));
        Assert.Equal(0.0, Allocation(byHeaders, f1, ethane));
        Assert.Equal(12.5, Allocation(byHeaders, f2, ethane));
        // Stream headers are looked up by the upper-case stream name.
        Assert.Same(h2, byHeaders.GetFeedStreamHeader("ETHANE").FeedHeader);
        Assert.True(byHeaders.IsValid());

        // A line-up added by hand takes the next number and is not valid until it has an
        // allocation.
        LineUp manual = bank.AddNewLineUp();
        Assert.Equal("L002", manual.Name);
        Assert.False(manual.IsValid());
        manual.GetFurnaceLineUp(f2.Name).SetFeedStreamAllocationValue(naphtha, 7.25);
        manual.GetFurnaceLineUp(f2.Name).GetFeedStreamAllocObj(naphtha).IsLocked = true;
        manual.AddFeedStreamHeader(naphtha, h2);
        manual.LineUpType = LineUpType.ByFeed;
        manual.LineUpPriority = LineUpPriority.HonourSplitValues;
        manual.Description = "spring";
        manual.GetFurnaceLineUp(f2.Name).RegressionSetName = "R1";
        // Changing the manual line-up's set leaves the default line-up with F2's default, R2.
        Assert.Equal("R2", byHeaders.GetFurnaceLineUp(f2.Name).RegressionSetName);
        Assert.True(manual.IsValid());
        bank.DBSeq = 42;

        string xml = Write(bank);
        FurnaceBank read = new FurnaceBank();
        read.ReadFromXml(XmlReader.Create(new StringReader(xml)));

        // Writing the read bank reproduces the same text, so everything written is also read.
        Assert.Equal(xml, Write(read));
        Assert.Equal(42, read.DBSeq);
        Assert.Equal(new[] { "PTAF1", "PTAF2" }, read.Furnaces.Select(f => f.Name));
        Assert.All(read.Furnaces, f => Assert.Same(type, f.Type));
        Assert.Same(read.FeedHeaders[1], read.GetFeedStreamByName("ethane").DefaultFeedHeader);
        LineUp readManual = read.LineUps[1];
        SRFurnace readF2 = read.GetFurnaceByName("PTAF2");
        FeedStream readNaphtha = read.GetFeedStreamByName("naphtha");
        Assert.Equal(7.25, Allocation(readManual, readF2, readNaphtha));
        Assert.True(readManual.GetFurnaceLineUp("PTAF2").GetFeedStreamAllocObj(readNaphtha).IsLocked);
        Assert.Equal(LineUpPriority.HonourSplitValues, readManual.LineUpPriority);
        Assert.Same(read.FeedHeaders[1], readManual.GetFeedStreamHeader("NAPHTHA").FeedHeader);
        Assert.Equal(30.0, Allocation(read.LineUps[0], read.Furnaces[0], readNaphtha));
        FurnaceHeaderInfo readInfo = read.FurnaceHeaderConnections.GetFurnaceHeaderInfo("PTAF2");
        Assert.Equal(12.5, readInfo.GetFeedHeaderAllocObj(read.FeedHeaders[1]).Allocation);
        Assert.Equal(0.8, readInfo.Equivalence);
        Assert.Equal("R2", readF2.DefaultRegressionName);
        Assert.Equal("R1", readManual.GetFurnaceLineUp("PTAF2").GetRegressionSet().Name);

        // A bank read over an existing one reuses it and drops what the file lacks.
        bank.RemoveFurnace(f2);
        bank.LineUps.RemoveAt(1);
        // Ethane is moved to h1 before h2 is removed, so no stream still points at the removed
        // header.
        ethane.DefaultFeedHeader = h1;
        bank.RemoveFeedHeader(h2);
        FeedHeader readH2 = read.FeedHeaders[1];
        xml = Write(bank);
        read.ReadFromXml(XmlReader.Create(new StringReader(xml)));
        Assert.Equal(xml, Write(read));
        // Reading over the same bank detaches the furnace and header the new file lacks from it,
        // while the read copies held from before remain usable.
        Assert.Null(readF2.FurnaceBank);
        Assert.Null(readH2.FurnaceBank);
      }
      finally
      {
        ECSupport.FurnaceBankList.Remove(bank);
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void RemovalsReachTheLineUpsAndConnections()
    {
      FurnaceType type = AddType("PlantTests removals");
      FurnaceBank bank = Bank("PTR", type);
      try
      {
        // Only F2 is connected, to h1.
        SRFurnace f1 = bank.Furnaces[0], f2 = bank.Furnaces[1];
        FeedHeader h1 = bank.FeedHeaders[0];
        FeedStream naphtha = bank.FeedStreams[0], ethane = bank.FeedStreams[1];
        bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f2.Name).SetFeedHeaderAllocationValue(h1, 5.0);
        LineUp lineUp = bank.GenerateDefaultLineUp();

        // Removing a furnace detaches it and deletes its entries in the line-ups and the
        // connections.
        bank.RemoveFurnace(f1);
        Assert.Null(f1.FurnaceBank);
        Assert.Null(lineUp.GetFurnaceLineUp(f1.Name));
        Assert.Null(bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f1.Name));

        // Removing a stream drops its allocations and its header routing, which leaves the line-up
        // invalid.
        bank.RemoveFeedStream(naphtha);
        Assert.Null(naphtha.FurnaceBank);
        Assert.False(lineUp.GetFurnaceLineUp(f2.Name).IsFeedstreamPresent(naphtha));
        Assert.Null(lineUp.GetFeedStreamHeader("NAPHTHA"));
        Assert.False(lineUp.IsValid());

        // Removing a header drops the connections to it, which leaves them invalid.
        bank.RemoveFeedHeader(h1);
        Assert.DoesNotContain(h1, bank.FeedHeaders);
        Assert.False(bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(f2.Name).IsFeedHeaderPresent(h1));
        Assert.False(bank.FurnaceHeaderConnections.IsValid);

        // A furnace left without a type leaves its bank the same way.
        FeedStream added = new FeedStream();
        added.Name = "propane";
        // A stream added later appears in every existing furnace line-up.
        bank.AddFeedStream(added);
        Assert.True(lineUp.GetFurnaceLineUp(f2.Name).IsFeedstreamPresent(added));
        // F2 is the last furnace, so clearing its type empties the bank's furnaces, line-ups and
        // connections.
        f2.Type = null;
        Assert.Empty(bank.Furnaces);
        Assert.Empty(lineUp.FurnaceLineUps);
        Assert.Empty(bank.FurnaceHeaderConnections.FurnaceHeaderInfos);
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void StreamAddedLaterIsRoutedToItsDefaultHeader()
    {
      FurnaceType type = AddType("PlantTests added stream");
      try
      {
        FurnaceBank bank = Bank("PTS", type);
        // The line-up exists before the stream, so adding the stream must route it to its default
        // header, h2, in that line-up.
        LineUp lineUp = bank.AddNewLineUp();
        FeedStream propane = new FeedStream();
        propane.Name = "propane";
        propane.DefaultFeedHeader = bank.FeedHeaders[1];
        bank.AddFeedStream(propane);
        Assert.Same(bank.FeedHeaders[1], lineUp.GetFeedStreamHeader("PROPANE").FeedHeader);
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void DefaultLineUpGivesAStreamWithoutHeaderNoFlow()
    {
      FurnaceType type = AddType("PlantTests recycle");
      try
      {
        FurnaceBank bank = Bank("PTE", type);
        FeedStream recycle = new FeedStream();
        recycle.Name = "recycle";
        recycle.StreamTypeText = "Ethane recycle";
        bank.AddFeedStream(recycle);
        // A stream with no default header gets no flow in the default line-up, and the bank can
        // still be written.
        Assert.Equal(0.0, Allocation(bank.GenerateDefaultLineUp(), bank.Furnaces[0], recycle));
        Assert.Contains("PTEF1", Write(bank));
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void ReadingSkipsFurnacesTheBankLacks()
    {
      FurnaceType type = AddType("PlantTests skipped");
      try
      {
        // The source bank has G0, G1 and G2; the target has only G1 and G2.
        FurnaceBank from = Bank("PTG", type, "G0", "G1", "G2"), to = Bank("PTH", type, "G1", "G2");
        LineUp lineUp = from.AddNewLineUp();
        lineUp.GetFurnaceLineUp("G1").SetFeedStreamAllocationValue(from.FeedStreams[0], 11.0);
        lineUp.GetFurnaceLineUp("G2").SetFeedStreamAllocationValue(from.FeedStreams[1], 22.0);
        from.FurnaceHeaderConnections.GetFurnaceHeaderInfo("G2").SetFeedHeaderAllocationValue(from.FeedHeaders[0], 5.0);
        string xml = Write(from);
        LineUp read = to.AddNewLineUp();
        // Entries for G0 are skipped. G1 and G2 are matched by name, so they land on the target's
        // first and second furnaces.
        read.ReadFromXml(XmlReader.Create(new StringReader(xml)));
        to.FurnaceHeaderConnections.ReadFromXml(XmlReader.Create(new StringReader(xml)));
        Assert.Equal(11.0, Allocation(read, to.Furnaces[0], to.FeedStreams[0]));
        Assert.Equal(22.0, Allocation(read, to.Furnaces[1], to.FeedStreams[1]));
        Assert.Equal(5.0, to.FurnaceHeaderConnections.GetFurnaceHeaderInfo("G2").GetFeedHeaderAllocObj(to.FeedHeaders[0]).Allocation);
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void CloneKeepsLocksAndNeedsNoStreams()
    {
      FurnaceType type = AddType("PlantTests clone");
      try
      {
        FurnaceBank bank = Bank("PTC", type);
        LineUp lineUp = bank.AddNewLineUp();
        FeedStream naphtha = bank.FeedStreams[0];
        lineUp.GetFurnaceLineUp("PTCF1").SetFeedStreamAllocationValue(naphtha, 4.0);
        lineUp.GetFurnaceLineUp("PTCF1").GetFeedStreamAllocObj(naphtha).IsLocked = true;
        // The clone keeps the lock on the copied allocation.
        Assert.True(lineUp.Clone().GetFurnaceLineUp("PTCF1").GetFeedStreamAllocObj(naphtha).IsLocked);
        while (bank.FeedStreams.Count > 0)
          bank.RemoveFeedStream(bank.FeedStreams[0]);
        // Clone still works with no streams. Its description is "Copy of " followed by the
        // source's, here empty.
        Assert.Equal("Copy of ", bank.AddNewLineUp().Clone().Description);
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void CloneNeedsNoFurnaces()
    {
      // A bank with no furnaces and no type, only a header and a stream.
      FurnaceBank bank = new FurnaceBank();
      FeedHeader header = new FeedHeader();
      header.Name = "h1";
      bank.AddFeedHeader(header);
      FeedStream gas = new FeedStream();
      gas.Name = "gas";
      gas.DefaultFeedHeader = header;
      bank.AddFeedStream(gas);
      LineUp lineUp = bank.AddNewLineUp();
      lineUp.Description = "base";
      LineUp copy = lineUp.Clone();
      // The clone takes the next free name and routes the stream to the same header object.
      Assert.Equal("L002", copy.Name);
      Assert.Equal("Copy of base", copy.Description);
      Assert.Same(header, copy.FeedStreamHeaders[0].FeedHeader);
    }

    [Fact]
    public void HeadersAndFurnacesAreFoundInAnyCase()
    {
      FurnaceType type = AddType("PlantTests case");
      try
      {
        FurnaceBank bank = Bank("PTK", type);
        FeedHeader header = new FeedHeader();
        header.Name = "hdr-gas";
        bank.AddFeedHeader(header);
        // Header and furnace lookups ignore case, and a default header can be set by name.
        Assert.Same(header, bank.GetFeedHeaderByName("hdr-gas"));
        bank.FeedStreams[0].DefaultFeedHeaderByName = "hdr-gas";
        Assert.Same(header, bank.FeedStreams[0].DefaultFeedHeader);
        Assert.Same(bank.Furnaces[0], bank.GetFurnaceByName("ptkf1"));
      }
      finally
      {
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }

    [Fact]
    public void NamesMustBeFilledPlainAndUnique()
    {
      FurnaceType type = AddType("PlantTests names");
      // Both banks are registered, so clashes with the other bank's names can be checked.
      FurnaceBank bank = Bank("PTN", type), other = Bank("PTO", type);
      ECSupport.FurnaceBankList.Add(bank);
      ECSupport.FurnaceBankList.Add(other);
      try
      {
        // Rejects null, empty, and any name holding a space or one of , . : ; ' " * ? < > !.
        foreach (string bad in new[] { null, "", "a b", "a,b", "a.b", "a:b", "a;b", "a'b", "a\"b", "a*b", "a?b", "a<b", "a>b", "a!b" })
        {
          Assert.False(bank.IsValidName(bad));
          Assert.False(bank.Furnaces[0].IsValidName(bad));
          Assert.False(bank.FeedStreams[0].IsValidName(bad, bank));
          Assert.False(bank.FeedHeaders[0].IsValidName(bad, bank));
        }
        Assert.True(bank.HasValidName());
        // "pto" clashes with the other registered bank, PTO, whatever the case.
        Assert.False(bank.IsValidName("pto"));
        Assert.True(bank.Furnaces[0].HasValidName());
        // A furnace name clashes with a furnace in another registered bank.
        Assert.False(bank.Furnaces[0].IsValidName("ptof2"));
        Assert.True(bank.FeedStreams[0].HasValidName());
        // Stream names clash only within the given bank; with null, the clash check is skipped.
        Assert.False(bank.FeedStreams[0].IsValidName("Ethane", bank));
        Assert.True(bank.FeedStreams[0].IsValidName("Ethane", null));
        Assert.False(bank.FeedHeaders[0].IsValidName("h2", bank));

        LineUp first = bank.AddNewLineUp();
        // Renaming the first line-up to L002 makes the next one L003, and names clash whatever
        // their case.
        first.Name = "L002";
        Assert.Equal("L003", bank.AddNewLineUp().Name);
        Assert.False(first.IsValidName("l003", bank));
        Assert.False(first.IsValidName("L 9", bank));
        Assert.True(first.HasValidName());

        bank.FeedStreams[0].StreamTypeText = "Ethane recycle";
        Assert.Equal(FeedStreamType.EthaneRecycle, bank.FeedStreams[0].StreamType);
        // Only one stream in the bank may be an ethane recycle. The stream already holding that
        // type may keep it.
        Assert.False(bank.FeedStreams[1].IsValidType("Ethane recycle", bank));
        Assert.True(bank.FeedStreams[0].IsValidType("Ethane recycle", bank));
        Assert.True(bank.FeedStreams[1].IsValidType("Propane recycle", bank));
        Assert.False(bank.FeedStreams[1].IsValidType("Feed", null));
      }
      finally
      {
        ECSupport.FurnaceBankList.Remove(bank);
        ECSupport.FurnaceBankList.Remove(other);
        ECSupport.FurnaceTypeList.Remove(type);
      }
    }
  }
}
