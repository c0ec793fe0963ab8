/*
 * Captures one simulation run for display: its name, a text summary of the operating parameters,
 * and a dictionary of output composition and performance values keyed by name. Given a null run,
 * only the name is kept.
 */
namespace BelneLia.Ethylene.Common
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Text;
  using BelneLia.Common.Library;

  /// <summary>
  /// Represents Spyro run information
  /// </summary>
  public class SpyroRun
  {
    #region fields

    private string _name;
    /// <summary>
    /// Keys ignore case, so two names that differ only in case count as the same key.
    /// </summary>
    private Dictionary<string, double> _paramValues = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);

    private string _opParams = "";

    #endregion

    #region constructors

    public SpyroRun(string name)
    {
      _name = name;
    }

    /// <summary>
    /// Creates a new instance
    /// </summary>
    /// <param name="name">The name of the simulation</param>
    /// <param name="run">The run data (may be null)</param>
    public SpyroRun(string name, SimulationRun run)
    {
      _name = name;

      if (run == null)
        return;

      // Store the operating params
      List<string> operatingParams = run.SimulationResult.OperatingParams;
      if (operatingParams != null)
      {
        // Builds "key = value" pairs joined by "; ". Each value is in G5 format in the current
        // culture and, for an input with a unit set, is converted to display units with the unit
        // appended. Example: "A = 1.2346 u; B = 7".
        StringBuilder sb = new StringBuilder();
        foreach (string key in operatingParams)
        {
          if (sb.Length > 0)
            sb.Append("; ");
          SpyroIOParam param = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, key);
          UnitSet unitSet = null;
          if (param != null)
            unitSet = param.UnitSet;
          string value;
          if (unitSet != null)
            value = string.Format(CultureInfo.CurrentCulture, "{0:G5} {1}", unitSet.Display.External(run.GetOperatingParam(key)), unitSet.Display.ExternalUnit);
          else
            value = string.Format(CultureInfo.CurrentCulture, "{0:G5}", run.GetOperatingParam(key));
          sb.Append(string.Format(CultureInfo.CurrentCulture, "{0} = {1}", key, value));
        }
        _opParams = sb.ToString();
      }

      // Values are paired with names by position, and Add throws if a name is already present.
      for (int i = 0; i < run.OutputComposition.Length; i++)
      {
        _paramValues.Add(run.SimulationResult.OutputComponents[i], run.OutputComposition[i]);
      }

      for (int i = 0; i < run.PerformanceParams.Length; i++)
      {
        _paramValues.Add(run.SimulationResult.PerformanceParams[i], run.PerformanceParams[i]);
      }
    }

    #endregion

    #region properties

    public string Name
    {
      get
      {
        return _name;
      }
    }
    public Dictionary<string, double> ParamValues
    {
      get
      {
        return _paramValues;
      }
    }
    public string OpParams
    {
      get
      {
        return _opParams;
      }
    }
    #endregion
  }
}
