/*
 * Describes a function used in data fitting by its name, description, equation and unit set id,
 * with an IsDirty flag that edits made through the setters raise. Setting a new equation also
 * registers it through RegressionDataSet.AddFunction. ReadFromXML assigns the fields directly from
 * attributes, so loading registers nothing and does not consult UnitsCanBeChanged.
 */
namespace BelneLia.Ethylene.Common
{
  using System.Xml;
  using System.Xml.Serialization;

  /// <summary>
  /// Class to represent a function that may be used in one or more functions used during a data fitting session
  /// </summary>
  public class FunctionParam
  {
    #region constructors
    public FunctionParam()
    {
    }
    public FunctionParam(string name, string description, string equation, UnitSet unitSet)
    {
      _name = name;
      _description = description;
      _equation = equation;
      // A null unit set is stored as an empty id.
      _unitSetId = unitSet  == null ? string.Empty : unitSet.Id;
    }
    #endregion

    #region class methods
    #endregion

    #region scalar properties

    /// <summary>
    /// Starts true so that a newly made object counts as changed.
    /// </summary>
    bool _isDirty = true;
    public bool IsDirty
    {
      get { return _isDirty; }
      set { _isDirty = value; }
    }

    string _name;
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
        _isDirty = true;
      }
    }

    string _description = string.Empty;
    public string Description
    {
      get
      {
        return _description;
      }
    }

    bool _unitsCanBeChanged;
    public bool UnitsCanBeChanged
    {
      get { return _unitsCanBeChanged; }
      set { _unitsCanBeChanged = value; }
    }

    string _unitSetId;

    /// <summary>
    /// Only the id is stored, and the unit set is looked up on each read; XmlIgnore keeps the
    /// object itself out of XML serialization. The setter ignores null and does nothing unless
    /// UnitsCanBeChanged is true, which is false by default.
    /// </summary>
    [XmlIgnore]
    public UnitSet UnitSet
    {
      get
      {
        return Units.GetUnitSetById(_unitSetId);
      }
      set
      {
        if (value != null && _unitsCanBeChanged)
        {
          _unitSetId = value.Id;
          _isDirty = true;
        }
      }
    }

    string _equation;
    public string Equation
    {
      get
      {
        return _equation;
      }
      set
      {
        // Null, empty or unchanged text is ignored, so an equation is registered only when it
        // actually changes.
        if (!string.IsNullOrEmpty(value) && value != _equation)
        {
          _equation = value;
          _isDirty = true;
          RegressionDataSet.AddFunction(_equation);
        }
      }
    }

    public SpyroIOParam SpyroParam
    {
      get
      {
        // Without a name no lookup is made; otherwise the name serves as the key among the Spyro
        // inputs.
        if (string.IsNullOrEmpty(_name))
          return null;
        return ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, _name);
      }
    }

    #endregion

    #region vector properties
    #endregion

    #region overrides
    #endregion overrides

    #region Method Overrides
    /// <summary>
    /// Read an XML document
    /// </summary>
    internal void ReadFromXML(XmlReader reader)
    {
      if (reader == null)
        return;

      _name = reader.GetAttribute("name");
      _description = reader.GetAttribute("description");
      _equation = reader.GetAttribute("equation");
      _unitSetId = reader.GetAttribute("unitId");
      _isDirty = true;
    }
    #endregion Method Overrides

  }
}
