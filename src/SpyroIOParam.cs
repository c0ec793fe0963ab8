/*
 * Describes one Spyro input or output by its key, its index or pair of indices, a description, a
 * unit set id and optional low and high warning limits. ReadFromXML fills it from an input or
 * output element, and the index type decides how the index attribute is split. Unset limits remain
 * double.MinValue and double.MaxValue, which SimulationParam also treats as unset.
 */
namespace BelneLia.Ethylene.Common
{
  using System;
  using System.ComponentModel;
  using System.Globalization;
  using System.Xml;
  using System.Xml.XPath;
  using BelneLia.Common.Library;

  public class SpyroIOParam
  {
    #region constructors
    public SpyroIOParam()
    {
    }

    /// <summary>
    /// Single-index form; the longer constructor chains here, then replaces the index type and adds
    /// the end index.
    /// </summary>
    public SpyroIOParam(string key, int index, string desc, ParamType paramType)
    {
      _key = key;
      _spyroIndex = index;
      _desc = desc;
      _paramType = paramType;
      _indexType = IndexType.Single;
    }
    public SpyroIOParam(string key, int index, int endIndex, string desc, IndexType indexType, ParamType paramType)
      : this(key, index, desc, paramType)
    {
      _endSpyroIndex = endIndex;
      _indexType = indexType;
    }
    #endregion

    #region scalar properties
    private IndexType _indexType;
    public IndexType IndexType
    {
      get
      {
        return _indexType;
      }
    }
    private ParamType _paramType;
    public ParamType ParamType
    {
      get
      {
        return _paramType;
      }
      set
      {
        _paramType = value;
      }
    }
    private string _key;
    public string Key
    {
      get
      {
        return _key;
      }
    }
    private int _spyroIndex;
    public int SpyroIndex
    {
      get
      {
        return _spyroIndex;
      }
    }
    private int _endSpyroIndex;
    public int EndSpyroIndex
    {
      get
      {
        return _endSpyroIndex;
      }
      set
      {
        _endSpyroIndex = value;
      }
    }
    private string _desc = string.Empty;
    public string Description
    {
      get
      {
        return _desc;
      }
    }
    private string _unitId;
    /// <summary>
    /// Resolved from the stored id on each read.
    /// </summary>
    public UnitSet UnitSet
    {
      get
      {
        return Units.GetUnitSetById(_unitId);
      }
    }
    private double _lowWarning = double.MinValue;
    public double LowWarning
    {
      get
      {
        return _lowWarning;
      }
      set
      {
        _lowWarning = value;
      }
    }
    private double _highWarning = double.MaxValue;
    public double HighWarning
    {
      get
      {
        return _highWarning;
      }
      set
      {
        _highWarning = value;
      }
    }
    #endregion
    #region vector properties
    #endregion
    #region indexers
    #endregion
    #region overrides
    #endregion overrides
    #region calculated properties
    #endregion
    #region Class Methods

    internal void ReadFromXML(XmlReader reader)
    {
      if (reader == null)
        return;

      _key = reader.GetAttribute("key");
      _desc = reader.GetAttribute("description");
      string strIndex = "";
      // The element name sets the parameter type and picks which attribute holds the index.
      switch (reader.Name)
      {
        case "input":
          _paramType = ParamType.Input;
          strIndex = "inputIndex";
          break;
        case "output":
          _paramType = ParamType.Output;
          strIndex = "outputIndex";
          break;
      }

      _indexType = (IndexType)Support.ParseEnum(typeof(IndexType), reader.GetAttribute("indexType"), IndexType.Single);
      string[] toks;
      switch (_indexType)
      {
        // Range and Max indices are written as "start-end", so "12-20" gives 12 and 20.
        case IndexType.Range:
        case IndexType.Max:
          toks = reader.GetAttribute(strIndex).Split(new char[] { '-' });
          _spyroIndex = Convert.ToInt32(toks[0], CultureInfo.InvariantCulture);
          _endSpyroIndex = Convert.ToInt32(toks[1], CultureInfo.InvariantCulture);
          break;
        // Subtraction and Ratio indices are written as "first,second", so "3,7" gives 3 and 7.
        case IndexType.Subtraction:
        case IndexType.Ratio:
          toks = reader.GetAttribute(strIndex).Split(new char[] { ',' });
          _spyroIndex = Convert.ToInt32(toks[0], CultureInfo.InvariantCulture);
          _endSpyroIndex = Convert.ToInt32(toks[1], CultureInfo.InvariantCulture);
          break;
        default:
          // A single index; Convert.ToInt32 returns 0 when the attribute is missing.
          _spyroIndex = Convert.ToInt32(reader.GetAttribute(strIndex), CultureInfo.InvariantCulture);
          break;
      }
      _unitId = reader.GetAttribute("unitId");
      string strLowWarning = reader.GetAttribute("lowWarning");
      // A missing or empty limit keeps its sentinel; a present one is parsed in invariant culture.
      _lowWarning = string.IsNullOrEmpty(strLowWarning) ? double.MinValue : double.Parse(strLowWarning, CultureInfo.InvariantCulture);
      string strHighWarning = reader.GetAttribute("highWarning");
      _highWarning = string.IsNullOrEmpty(strHighWarning) ? double.MaxValue : double.Parse(strHighWarning, CultureInfo.InvariantCulture);
    }
    #endregion Class Methods
  }
}
