/*
 * Registers one furnace type and one feedstock type in ECSupport's shared lists and links them, so
 * that later calls find the feedstocks through those lists. The order of steps matters: the
 * feedstocks are attached before the dialog or the conversions run. The simulation case is made
 * from the registered furnace type. The furnace type is taken back out of FurnaceTypeList before
 * the results file is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common.Example
{
  /// <summary>
  /// Runs the library: a furnace type with a naphtha given by its PINA analysis and an ethane
  /// given by its full analysis, the naphtha converted to a full analysis, a simulation case run
  /// through the simulator (here its stand-in) and its results read back. With --dialog it opens
  /// the feedstock dialog on the naphtha instead.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// Prints only Warn, Error and Fatal messages. Warning and FatalError share those values, so
    /// they print too. Debug, Info, StartTask, FinishTask and SuccessfulMessage are dropped.
    /// </summary>
    private class ConsoleLog : IMessage
    {
      public void Log(MessageType messageType, string message)
      {
        if (messageType == MessageType.Warn || messageType == MessageType.Error || messageType == MessageType.Fatal)
          Console.WriteLine("  {0}: {1}", messageType, message);
      }
    }

    /// <summary>
    /// Builds a new feedstock on each call, so the two conversions below work on separate objects
    /// that start from the same PINA input.
    /// </summary>
    private static SRFeedstock Naphtha(string name)
    {
      SRFeedstock naphtha = new SRFeedstock();
      naphtha.Name = name;
      naphtha.CharacterisationType = CharacterisationType.Pina;
      // Boiling points in kelvin: initial, 10, 30, 50, 70, 90, 95 % and final.
      naphtha.PinaAnalysis.SetBoilingPoints(308.15, 323.15, 343.15, 363.15, 388.15, 413.15, 423.15, 433.15);
      // The four composition values add up to 100.
      naphtha.PinaAnalysis.SetComposition(32, 30, 26, 12);
      naphtha.PinaAnalysis.Density = 700;
      return naphtha;
    }

    /// <summary>
    /// Walks every component group of the full analysis but prints only those above zero, so groups
    /// the conversion left empty do not show; the name is left-aligned in 12 characters and the
    /// value takes 8 characters with two decimals.
    /// </summary>
    private static void PrintGroups(string title, SRFeedstock feedstock)
    {
      Console.WriteLine(title);
      foreach (KeyValuePair<ComponentType, double> group in feedstock.FullAnalysis.ComponentGroups)
        if (group.Value > 0)
          Console.WriteLine("  {0,-12} {1,8:F2} wt%", group.Key, group.Value);
    }

    [STAThread]
    private static int Main(string[] args)
    {
      IMessage log = new ConsoleLog();
      FurnaceType furnaceType = new FurnaceType("Example furnace", 1);
      ECSupport.FurnaceTypeList.Add(furnaceType);
      FeedstockType feedType = new FeedstockType("Light feeds");
      ECSupport.FeedstockTypeList.Add(feedType);
      feedType.AddFurnaceType(furnaceType);
      SRFeedstock naphtha = Naphtha("Light naphtha");
      feedType.AddFeedstock(naphtha);
      SRFeedstock ethane = new SRFeedstock();
      ethane.Name = "Ethane";
      // Ethane is set component by component in its full analysis (98 + 2 = 100), so it needs no
      // conversion.
      ethane.FullAnalysis.GetComponentByName("C2H6").ComponentFraction = 98;
      ethane.FullAnalysis.GetComponentByName("C3H8").ComponentFraction = 2;
      feedType.AddFeedstock(ethane);

      // The flag may appear anywhere in args; the dialog opens with no owner, and the program
      // exits before any conversion or simulation.
      if (Array.IndexOf(args, "--dialog") >= 0)
      {
        Console.WriteLine(naphtha.EditFeedstock(null, log) ? "Dialog accepted: " + naphtha.Name : "Dialog cancelled");
        return 0;
      }

      SRFeedstock copy = Naphtha("Light naphtha (simulator)");
      // The || stops early: if the naphtha conversion fails, the copy is not converted. The last
      // argument, false or true, matches the two headings printed below. Either failure exits with
      // code 1.
      if (!SRFeedstock.ConvertPinaToFull(log, naphtha, false) || !SRFeedstock.ConvertPinaToFull(log, copy, true))
        return 1;
      PrintGroups("Naphtha converted by correlations:", naphtha);
      PrintGroups("Naphtha converted by the simulator:", copy);

      SimulationCase simulationCase = furnaceType.NewSimulationCase();
      simulationCase.Name = "Example case";
      // Three coil outlet temperatures; the other parameters stay at their lowest value.
      foreach (SimulationParam param in simulationCase.SimulationParameters)
        param.NumberSteps = param.Key == "COTemp" ? 2 : 0;
      string resultsFile = Path.Combine(Path.GetTempPath(), "example.results.xml");
      // The using block closes the writer even on the early return below, so whatever was written
      // reaches the file.
      using (XmlWriter writer = XmlWriter.Create(resultsFile, new XmlWriterSettings { Indent = true }))
      {
        writer.WriteStartElement("simulationSet");
        // The callback prints progress only once simIndex is above zero, and it returns false on
        // every call.
        bool done = ECSupport.SpyroWrapper.DoSimulation(log, simulationCase, writer,
          delegate(int simIndex, int simCount, string feedstock, int runCount, int runIndex, int failCount, int skippedCount, string lastResult)
          {
            if (simIndex > 0)
              Console.WriteLine("  {0}: run {1} of {2} {3}", feedstock, simIndex, simCount, lastResult);
            return false;
          });
        // The furnace type goes into the same simulationSet element after the results, so the file
        // holds both.
        furnaceType.WriteToXml(writer);
        writer.WriteEndElement();
        // Checked after the end element is written, so a failed run still leaves a closed
        // document.
        if (!done)
          return 1;
      }
      Console.WriteLine("Simulation results written to " + resultsFile);

      ECSupport.FurnaceTypeList.Remove(furnaceType);
      SimulationCase read = SimulatedFurnaceType.ReadSimulationSetFromFile(resultsFile);
      Console.WriteLine("Read back case '{0}' of '{1}':", read.Name, read.FurnaceType.Name);
      // Each result holds one run per step, so the three coil outlet temperatures give three lines
      // per feedstock.
      foreach (SimulationResult result in read.SimulationResults)
        foreach (SimulationRun run in result.Runs)
          Console.WriteLine("  {0,-14} COT {1,6:F1} C  C2H4 {2,5:F2}  C3H6 {3,5:F2} wt%  {4}", result.GetAttributeValue("feedstockName"),
            Units.Temperature.Display.External(run.GetPerformanceParam("COTemp")), run.GetOutputComposition("C2H4"), run.GetOutputComposition("C3H6"), run.Result);
      return 0;
    }
  }
}
