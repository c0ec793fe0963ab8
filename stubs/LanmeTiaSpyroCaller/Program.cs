// LanmeTiaSpyroCaller: a plain stand-in for the cracking simulator and its caller program.
// It is not the simulator and holds none of its models; its numbers are rough, made up from the
// inputs by the simple rules below, good enough to drive the library end to end.
//
// Started as: LanmeTiaSpyroCaller.exe "<inputsFile>" "<outputsFile>" entry "double|single" "dll" "geometry"
// (only the two files are used). The inputs file holds the timeout in seconds, then the 300
// simulator inputs, one a line, in the current culture. SpyroSpecification.xml, read from this
// program's folder, gives the slot of each input key, each component's input and output slot and
// type, and the outputs to fill. The outputs file gets the return code, a message line, then the
// 300 outputs in the invariant culture.
//
// - CalcMode -1 (PINA characterisation): NPAR, IPAR, NAFT and AROM (normalised to 100) are spread
//   over the Paraffin, Isoparaffin, Naphthenic and Aromatic components; within a group each
//   component takes the share of the ASTM curve (IBP..FBP) nearest its estimated boiling point.
//   Outputs are fractions summing to 1.
// - CalcMode 1 (cracking): the feed (wt% at the input slots) cracks into H2, CH4, C2H4, C3H6 and so
//   on by a severity set by the coil outlet temperature (COT). CONOP -1: COT is CONVAL (degC);
//   CONOP -2: COT is searched so that C3H6/C2H4 equals CONVAL; CONVAL <= 0: COT follows the wall
//   temperature. Component outputs are wt% summing to 100; the other outputs are estimates.
// - Refused input: -111 flow <= 0 (or infinite), -112 steam < 0, -113 pressure <= 0, -114 wall
//   temperature <= 0, -115 inlet temperature <= 0, -117 wall temperature <= inlet, -101 geometry
//   id < 1, -102 no feed, -106 unusable PINA or boiling data. Warnings: 101 negative component, 103 feed sum not 100,
//   1004 convergence target out of reach, 1006 outlet pressure at its lower limit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace LanmeTiaSpyroCaller
{
  /// <summary>
  /// A component of the specification with what the models need from its formula.
  /// </summary>
  internal class Component
  {
    public string Key;
    public string Formula;
    public string Type;
    public int InputIndex;
    public int OutputIndex;
    public int Carbon;
    public int Hydrogen;
    public double MolecularWeight;
    public double BoilingPoint;
  }

  internal static class Program
  {
    /// <summary>
    /// Cracked products, found in the specification by formula; the slates below follow this order.
    /// </summary>
    private static readonly string[] ProductFormulas = { "H2", "CH4", "C2H2", "C2H4", "C2H6", "C3H4", "C3H6", "C3H8", "C4H6", "C4H8", "C6H6", "C7H8", "C10H8" };

    /// <summary>
    /// Normal boiling points (degC) of the n-paraffins C1 to C20.
    /// </summary>
    private static readonly double[] ParaffinBoilingPoints = { -162, -89, -42, -0.5, 36, 69, 98, 126, 151, 174, 196, 216, 235, 254, 271, 287, 302, 316, 330, 343 };

    private static double[] _input = new double[300];
    private static double[] _output = new double[300];
    private static XmlElement _root;
    private static List<Component> _components = new List<Component>();
    private static Dictionary<string, int> _inputSlots = new Dictionary<string, int>();
    private static int[] _products;
    private static double _flow, _steam, _pressure, _inlet, _wall, _rateFactor;

    private static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.WriteLine("Usage: LanmeTiaSpyroCaller <inputsFile> <outputsFile> [entry precision dll geometry]");
        return 2;
      }
      try
      {
        ReadInputs(args[0]);
        string spec = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpyroSpecification.xml");
        if (!File.Exists(spec))
          spec = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), "SpyroSpecification.xml");
        ReadSpecification(spec);
        int mode = (int)Math.Round(In("CalcMode", 1));
        int code = mode == -1 ? Characterise() : Crack();
        using (StreamWriter writer = new StreamWriter(args[1]))
        {
          writer.WriteLine(code.ToString(CultureInfo.InvariantCulture));
          writer.WriteLine(Message(code));
          for (int i = 0; i < 300; i++)
            writer.WriteLine(_output[i].ToString("R", CultureInfo.InvariantCulture));
        }
        Console.WriteLine("Simulator stand-in: CalcMode " + mode + ", return code " + code + " (" + Message(code) + ")");
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine("Simulator stand-in failed: " + ex.Message);
        return 1;
      }
    }

    private static string Message(int code)
    {
      switch (code)
      {
        case 0: return "OK";
        case 101: return "Negative component set to zero";
        case 103: return "Feed composition does not sum to 100; normalised";
        case 1004: return "Convergence target out of reach; nearest solution given";
        case 1006: return "Outlet pressure held at its lower limit";
        case -101: return "Geometry id is not valid";
        case -102: return "No feed";
        case -106: return "Feed characterisation not possible from the given data";
        case -111: return "Hydrocarbon flow rate less than or equal to zero";
        case -112: return "Steam ratio less than zero";
        case -113: return "Pressure less than or equal to zero";
        case -114: return "Radiant wall temperature less than or equal to zero";
        case -115: return "Coil inlet temperature less than or equal to zero";
        case -117: return "Radiant wall temperature not above coil inlet temperature";
        default: return "Return code " + code.ToString(CultureInfo.InvariantCulture);
      }
    }

    private static void ReadInputs(string path)
    {
      // Line one is the timeout, which this stand-in does not need: it answers at once.
      string[] lines = File.ReadAllLines(path);
      for (int i = 0; i < 300; i++)
      {
        double value = 0;
        if (i + 1 < lines.Length && !double.TryParse(lines[i + 1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
          double.TryParse(lines[i + 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        _input[i] = value;
      }
    }

    private static int ToInt(string text)
    {
      int value;
      return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    private static void ReadSpecification(string path)
    {
      XmlDocument document = new XmlDocument();
      document.Load(path);
      _root = document.DocumentElement;
      Dictionary<string, double> weights = new Dictionary<string, double> { { "H", 1.008 }, { "C", 12.011 }, { "N", 14.007 }, { "O", 15.999 }, { "S", 32.06 } };
      foreach (XmlElement element in _root.SelectNodes("molecularWeights/molecularWeight"))
      {
        double weight;
        if (double.TryParse(element.GetAttribute("weight"), NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
          weights[element.GetAttribute("element")] = weight;
      }
      foreach (XmlElement element in _root.SelectNodes("component"))
      {
        Component c = new Component();
        c.Key = element.GetAttribute("key");
        c.Formula = element.GetAttribute("formula");
        c.Type = element.GetAttribute("componentType");
        c.InputIndex = ToInt(element.GetAttribute("inputIndex"));
        c.OutputIndex = ToInt(element.GetAttribute("outputIndex"));
        foreach (Match m in Regex.Matches(c.Formula, "([A-Z][a-z]?)([0-9]*)"))
        {
          int count = m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 1;
          if (m.Groups[1].Value == "C")
            c.Carbon += count;
          if (m.Groups[1].Value == "H")
            c.Hydrogen += count;
          double weight;
          if (weights.TryGetValue(m.Groups[1].Value, out weight))
            c.MolecularWeight += count * weight;
        }
        c.BoilingPoint = BoilingPoint(c);
        _components.Add(c);
      }
      foreach (XmlElement element in _root.SelectNodes("input"))
        _inputSlots[element.GetAttribute("key")] = ToInt(element.GetAttribute("inputIndex"));
      _products = new int[ProductFormulas.Length];
      for (int p = 0; p < ProductFormulas.Length; p++)
        _products[p] = _components.FindIndex(c => c.Formula == ProductFormulas[p]);
    }

    /// <summary>
    /// The input of that key, or the fallback when the specification has no such input.
    /// </summary>
    private static double In(string key, double fallback)
    {
      int slot;
      if (_inputSlots.TryGetValue(key, out slot) && slot >= 1 && slot <= 300)
        return _input[slot - 1];
      return fallback;
    }

    private static void SetOut(int slot, double value)
    {
      if (slot >= 1 && slot <= 300)
        _output[slot - 1] = value;
    }

    /// <summary>
    /// Rough normal boiling point (degC): the n-paraffin of the same carbon number, shifted by type.
    /// </summary>
    private static double BoilingPoint(Component c)
    {
      int n = Math.Max(1, c.Carbon);
      double bp = n <= 20 ? ParaffinBoilingPoints[n - 1] : 343 + 11 * (n - 20);
      switch (c.Type)
      {
        case "Isoparaffin": return bp - 8;
        case "Naphthenic": return bp + 10;
        case "Aromatic": return bp + 12;
        case "Olefin": return bp - 3;
        default: return bp;
      }
    }

    /// <summary>
    /// Volume percent distilled at the temperature, by straight lines between the curve's points.
    /// </summary>
    private static double Distilled(List<double> temperatures, List<double> percents, double t)
    {
      if (t <= temperatures[0])
        return 0;
      for (int i = 1; i < temperatures.Count; i++)
      {
        if (t < temperatures[i])
          return percents[i - 1] + (percents[i] - percents[i - 1]) * (t - temperatures[i - 1]) / (temperatures[i] - temperatures[i - 1]);
      }
      return 100;
    }

    private static int Characterise()
    {
      string[] types = { "Paraffin", "Isoparaffin", "Naphthenic", "Aromatic" };
      double[] pina = { In("NPAR", 0), In("IPAR", 0), In("NAFT", 0), In("AROM", 0) };
      double sum = 0;
      foreach (double p in pina)
      {
        if (!(p >= 0))
          return -106;
        sum += p;
      }
      double ibp = In("IBP", 0);
      double fbp = In("FBP", 0);
      if (!(sum > 0) || ibp == 0 || fbp == 0 || !(fbp > ibp))
        return -106;

      // The ASTM curve; middle points left unset (0) or out of order are skipped.
      List<double> temperatures = new List<double> { ibp };
      List<double> percents = new List<double> { 0 };
      string[] keys = { "BP10", "BP30", "BP50", "BP70", "BP90" };
      double[] at = { 10, 30, 50, 70, 90 };
      for (int i = 0; i < keys.Length; i++)
      {
        double t = In(keys[i], 0);
        if (t != 0 && t > temperatures[temperatures.Count - 1] && t < fbp)
        {
          temperatures.Add(t);
          percents.Add(at[i]);
        }
      }
      temperatures.Add(fbp);
      percents.Add(100);

      for (int g = 0; g < types.Length; g++)
      {
        List<Component> group = _components.FindAll(c => c.Type == types[g] && c.OutputIndex > 0);
        group.Sort((a, b) => a.BoilingPoint.CompareTo(b.BoilingPoint));
        // Each boiling point takes the part of the curve between the midpoints to its neighbours
        // (the end ones as far again outwards); components with the same estimated boiling point
        // share it equally.
        double[] weight = new double[group.Count];
        double total = 0;
        for (int i = 0; i < group.Count; )
        {
          int j = i;
          while (j < group.Count && group[j].BoilingPoint == group[i].BoilingPoint)
            j++;
          double bp = group[i].BoilingPoint;
          double below = i > 0 ? (bp - group[i - 1].BoilingPoint) / 2 : j < group.Count ? (group[j].BoilingPoint - bp) / 2 : 15;
          double above = j < group.Count ? (group[j].BoilingPoint - bp) / 2 : below;
          double share = (Distilled(temperatures, percents, bp + above) - Distilled(temperatures, percents, bp - below)) / (j - i);
          for (int k = i; k < j; k++)
            weight[k] = share;
          total += share * (j - i);
          i = j;
        }
        // A group with nothing in the curve goes to its component nearest the middle of the curve.
        if (total <= 0 && group.Count > 0)
        {
          double middle = (ibp + fbp) / 2;
          int nearest = 0;
          for (int k = 1; k < group.Count; k++)
            if (Math.Abs(group[k].BoilingPoint - middle) < Math.Abs(group[nearest].BoilingPoint - middle))
              nearest = k;
          weight[nearest] = total = 1;
        }
        for (int k = 0; k < group.Count; k++)
          SetOut(group[k].OutputIndex, pina[g] / sum * weight[k] / total);
      }
      return 0;
    }

    /// <summary>
    /// Fraction of a component cracked at the coil outlet temperature: an S-curve whose midpoint
    /// falls with carbon number and rises with throughput.
    /// </summary>
    private static double Reactivity(Component c, double cot)
    {
      if (c.Carbon < 2 || c.Type == "Miscellaneous" || (c.Type == "Aromatic" && c.Carbon <= 6))
        return 0;
      double mid = c.Carbon == 2 ? 835 : c.Carbon == 3 ? 830 : Math.Max(760, 815 - 4 * (c.Carbon - 4));
      double share = 1;
      if (c.Type == "Gas" && c.Hydrogen <= 2 * c.Carbon)
        mid += 40;
      else if (c.Type == "Isoparaffin")
        mid -= 5;
      else if (c.Type == "Naphthenic")
        mid += 5;
      else if (c.Type == "Olefin")
        mid -= 10;
      else if (c.Type == "Aromatic")
      {
        mid += 20;
        share = 0.5;
      }
      mid += 12 * Math.Log(Math.Max(0.05, _flow * (1 + _steam) / 6000)) - 20 * Math.Log(_rateFactor);
      return share / (1 + Math.Exp(-(cot - mid) / 18));
    }

    /// <summary>
    /// Relative mass yields of the products (ProductFormulas order) from one cracked component.
    /// </summary>
    private static double[] Slate(Component c, double s)
    {
      double[] w;
      if (c.Type == "Aromatic")
        w = new double[] { 0.5, 30, 0, 8, 2, 0, 1, 0, 0, 0, 30, 18, 10 + 5 * s };
      else if (c.Carbon == 2)
        w = new double[] { 6, 4 + 4 * s, 0.5 + 1.5 * s, 80 - 5 * s, 0, 0.2, 1.5, 0.2, 2, 0.3, 1 + 2 * s, 0.2, 0.3 + s };
      else if (c.Carbon == 3)
        w = new double[] { 1.5, 24 + 4 * s, 0.5 + s, 40 + 8 * s, 3, 1, 22 - 10 * s, 0, 3, 1.5, 2 + 3 * s, 1, 0.5 + 1.5 * s };
      else
      {
        w = new double[] { 1 + 0.5 * s, 13 + 6 * s, 0.3 + 0.8 * s, 27 + 9 * s, 4, 0.8, 19 - 6 * s, 0.6, 5, 7 - 4 * s, 5 + 4 * s, 3 + 2 * s, 1 + 3 * s };
        if (c.Type == "Isoparaffin")
        {
          w[1] *= 1.4; w[3] *= 0.75; w[6] *= 1.3; w[9] *= 1.5;
        }
        else if (c.Type == "Naphthenic")
        {
          w[0] *= 1.5; w[3] *= 0.8; w[8] *= 2; w[10] *= 1.8; w[11] *= 1.6;
        }
        else if (c.Type == "Olefin")
        {
          w[6] *= 1.1; w[8] *= 1.5;
        }
      }
      // More steam and lower pressure favour ethylene.
      w[3] *= Math.Max(0.5, (1 + 0.1 * (_steam - 0.5)) * (1 - 0.04 * (_pressure - 2)));
      return w;
    }

    /// <summary>
    /// Product wt% by component at the coil outlet temperature; converted is the wt% of feed cracked.
    /// </summary>
    private static double[] Yields(double[] feed, double cot, out double converted)
    {
      double[] yields = new double[_components.Count];
      double severity = Math.Max(0, Math.Min(1.3, (cot - 760) / 120));
      converted = 0;
      for (int i = 0; i < _components.Count; i++)
      {
        double cracked = feed[i] * Reactivity(_components[i], cot);
        yields[i] += feed[i] - cracked;
        if (cracked <= 0)
          continue;
        double[] slate = Slate(_components[i], severity);
        double sum = 0;
        for (int p = 0; p < slate.Length; p++)
          if (_products[p] >= 0 && _products[p] != i)
            sum += slate[p];
        if (sum <= 0)
        {
          yields[i] += cracked;
          continue;
        }
        for (int p = 0; p < slate.Length; p++)
          if (_products[p] >= 0 && _products[p] != i)
            yields[_products[p]] += cracked * slate[p] / sum;
        converted += cracked;
      }
      return yields;
    }

    private static double PropyleneToEthylene(double[] feed, double cot)
    {
      double converted;
      double[] yields = Yields(feed, cot, out converted);
      int ethylene = _products[3], propylene = _products[6];
      if (ethylene < 0 || propylene < 0 || yields[ethylene] <= 0)
        return 0;
      return yields[propylene] / yields[ethylene];
    }

    /// <summary>
    /// Tube metal temperature at the fraction x along the coil, with fouling adding to the film drop.
    /// </summary>
    private static double MetalTemperature(double cot, double x)
    {
      double gas = _inlet + (cot - _inlet) * (1 - Math.Exp(-2.5 * x)) / (1 - Math.Exp(-2.5));
      return gas + 45 + 55 * x + Math.Max(0, In("FOUL", 0)) * 80000;
    }

    private static int Crack()
    {
      int code = 0;
      _flow = In("FLOWR", 0);
      _steam = In("STEAM", 0.5);
      _pressure = In("POUT", 2);
      _inlet = In("TEMPI", 600);
      _wall = In("RadWTemp", 1050);
      _rateFactor = In("KFACT", 1) > 0 ? In("KFACT", 1) : 1;
      if (!(_flow > 0) || double.IsInfinity(_flow))
        return -111;
      if (!(_steam >= 0))
        return -112;
      if (!(_pressure > 0))
        return -113;
      if (!(_wall > 0))
        return -114;
      if (!(_inlet > 0))
        return -115;
      if (_wall <= _inlet)
        return -117;
      if (_root.GetAttribute("type") != "SPSL" && _inputSlots.ContainsKey("GID") && In("GID", 1) < 1)
        return -101;

      double[] feed = new double[_components.Count];
      double total = 0;
      for (int i = 0; i < _components.Count; i++)
      {
        int slot = _components[i].InputIndex;
        double value = slot >= 1 && slot <= 300 ? _input[slot - 1] : 0;
        if (!(value >= 0))
        {
          code = 101;
          value = 0;
        }
        feed[i] = value;
        total += value;
      }
      if (!(total > 0))
        return -102;
      if (code == 0 && Math.Abs(total - 100) > 0.5)
        code = 103;
      for (int i = 0; i < feed.Length; i++)
        feed[i] *= 100 / total;

      // The coil outlet temperature that meets the target.
      double target = In("CONVAL", 0);
      double conop = Math.Round(In("CONOP", -1));
      double cot;
      if (target > 0 && conop == -2)
      {
        // C3H6/C2H4 falls as the temperature rises; out of reach, the nearest end is given.
        double low = Math.Max(_inlet + 1, 650), high = Math.Max(low, 950);
        for (int i = 0; i < 60; i++)
        {
          if (PropyleneToEthylene(feed, (low + high) / 2) > target)
            low = (low + high) / 2;
          else
            high = (low + high) / 2;
        }
        cot = (low + high) / 2;
        if (Math.Abs(PropyleneToEthylene(feed, cot) - target) > 1e-4 * target)
          code = code == 0 ? 1004 : code;
      }
      else if (target > 0)
      {
        cot = target;
        if (cot <= _inlet)
        {
          cot = _inlet + 1;
          code = code == 0 ? 1004 : code;
        }
      }
      else
      {
        // No target: the gas approaches the wall temperature, less so at high throughput.
        double transfer = 0.9 * Math.Sqrt(6000 / (_flow * (1 + _steam)));
        cot = _inlet + (_wall - _inlet) * (1 - Math.Exp(-transfer));
      }

      double converted;
      double[] yields = Yields(feed, cot, out converted);
      for (int i = 0; i < _components.Count; i++)
        SetOut(_components[i].OutputIndex, yields[i]);

      // Performance estimates in simulator units (degC, bar, MW, days, mm, mm/d, %, kg/kmol).
      double drop = 0.35 * Math.Pow(_flow * (1 + _steam) / 6000, 1.8);
      double inletPressure = _pressure + drop, outletPressure = _pressure;
      if (In("PConvType", 1) == 0)
      {
        inletPressure = _pressure;
        outletPressure = _pressure - drop;
        if (outletPressure < 0.5)
        {
          outletPressure = 0.5;
          code = code == 0 ? 1006 : code;
        }
      }
      double aromatics = 0, moles = 0, mass = 0;
      for (int i = 0; i < _components.Count; i++)
      {
        if (_components[i].Type == "Aromatic")
          aromatics += feed[i];
        if (_components[i].MolecularWeight > 0)
        {
          moles += yields[i] / _components[i].MolecularWeight;
          mass += yields[i];
        }
      }
      double maxMetal = MetalTemperature(cot, 1);
      double cokeRate = 0.04 * Math.Exp((maxMetal - 950) / 60) * (1 + aromatics / 50) / (0.5 + _steam);
      double runLength = Math.Min(365, 6 / cokeRate);
      Dictionary<string, double> byKey = new Dictionary<string, double>
      {
        { "COTemp", cot }, { "CIP", inletPressure }, { "COP", outletPressure }, { "TMTMax", maxMetal }
      };
      Dictionary<string, double> byUnit = new Dictionary<string, double>
      {
        { "temperature", cot }, { "pressure", outletPressure }, { "pressureDrop", inletPressure - outletPressure },
        { "duty", (_flow * (1 + _steam) * 2.6 * (cot - _inlet) + converted / 100 * _flow * 1800) / 3.6e6 },
        { "decokeTime", runLength }, { "cokeRate", cokeRate }, { "cokeThickness", cokeRate * runLength },
        { "fractionPercent", converted }, { "molecularWeight", moles > 0 ? mass / moles : 0 }, { "massFlowrate", _flow }
      };
      foreach (XmlElement element in _root.SelectNodes("output"))
      {
        // "a,b" outputs (ratios, differences) are made by the library from other slots.
        string index = element.GetAttribute("outputIndex");
        if (index.Contains(","))
          continue;
        string key = element.GetAttribute("key"), unit = element.GetAttribute("unitId");
        double value = 0;
        if (!byKey.TryGetValue(key, out value) && !byUnit.TryGetValue(unit, out value))
          value = 0;
        string[] range = index.Split('-');
        int first = ToInt(range[0]), last = range.Length > 1 ? ToInt(range[1]) : first;
        for (int slot = first; slot <= last; slot++)
        {
          // A range of temperatures is the metal temperature profile along the coil.
          if (last > first && unit == "temperature")
            SetOut(slot, MetalTemperature(cot, (slot - first + 1) / (double)(last - first + 1)));
          else
            SetOut(slot, value);
        }
      }
      return code;
    }
  }
}
