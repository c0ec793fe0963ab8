/*
 * Holds the ranges over which Spyro inputs are varied. Each SimulationParam keeps a minimum, a
 * maximum and a step count in internal units, and its setters keep them consistent, collapsing the
 * range to one point whenever the step count drops to zero. Each effective change raises IsDirty
 * and marks the owning simulation case invalid. Display values pass through the parameter's unit
 * set, which is re-resolved when the global unit system changes. The two bindable collections
 * report dirty when any member is, and they push an assigned flag to every member.
 */
namespace BelneLia.Ethylene.Common
{
  using System.ComponentModel;

  /// <summary>
  /// Represents a collection of simulation parameters
  /// </summary>
  public class SimulationParameters : BindingList<SimulationParam>
  {
    public bool IsDirty
    {
      get
      {
        // Stops at the first dirty member; an empty list reports false.
        foreach (SimulationParam sp in this)
        { if (sp.IsDirty)
            return true;
        }
        return false;
      }
      set
      {
        foreach (SimulationParam sp in this)
          sp.IsDirty = value;
      }
    }
  }

  /// <summary>
  /// Represents a collection of adjustment parameters
  /// </summary>
  public class AdjustmentParameters : BindingList<SimulationParam>
  {
    public bool IsDirty
    {
      get
      {
        foreach (SimulationParam sp in this)
        {
          if (sp.IsDirty)
            return true;
        }
        return false;
      }
      set
      {
        foreach (SimulationParam sp in this)
          sp.IsDirty = value;
      }
    }
  }

  /// <summary>
  /// Represents a simulation parameter
  /// </summary>
  public class SimulationParam
  {
    #region constructors

    public SimulationParam()
    {
    }
    public SimulationParam(SimulationCase simulationCase, string key, int index,
      string description, string unitId, bool canDerive)
    {
      this._key = key;
      this._spyroIndex = index;
      this._description = description;
      this._unitSet = Units.GetUnitSetById(unitId);
      this._unitSystem = Units.System;
      this._canDerive = canDerive;
      // These pass through the display setters before _simulationCase is assigned, so they
      // invalidate nothing. MinValue becomes the internal equivalent of display 0, and because
      // there are no steps, MaxValue is set equal to it.
      MinDisplayValue = 0.0;
      MaxDisplayValue = 0.0;
      _simulationCase = simulationCase;
    }

    public SimulationParam(SimulationCase simulationCase, string key, int index, int endIndex,
      string description, string unitId, bool canDerive)
      : this(simulationCase, key, index, description, unitId, canDerive)
    {
      // Chains to the single-index constructor, then marks the parameter as ranged and records the
      // end index.
      this._isRanged = true;
      this._endSpyroIndex = endIndex;
    }
    #endregion

    #region Class Methods
    private void InvalidateSimulationData()
    {
      if (_simulationCase != null)
        _simulationCase.IsValidSimulation = false;
    }
    #endregion

    #region Scalar Properties

    private SimulationCase _simulationCase;
    private bool _isDirty = true;
    public bool IsDirty
    {
      get { return _isDirty; }
      set { _isDirty = value; }
    }

    private string _key;
    public string Key
    {
      get
      {
        return _key;
      }
      set
      {
        _key = value;
      }
    }

    /// <summary>
    /// Spyro parameter definition for extended details
    /// </summary>
    public SpyroIOParam SpyroParam
    {
      get
      {
        return ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, _key);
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
    }
    string _description = string.Empty;
    public string Description
    {
      get
      {
        // Appends the display unit, so description X with unit u reads "X, u", unless there is no
        // external unit or the unit set id is "unity".
        if (string.IsNullOrEmpty(this.UnitSet.Display.ExternalUnit) || this.UnitSet.Id == "unity")
          return _description;
        else
          return _description + ", " + this.UnitSet.Display.ExternalUnit;
      }
      set
      {
        _description = value;
      }
    }

    private bool _isRanged;
    public bool IsRanged
    {
      get
      {
        return _isRanged;
      }
    }

    private bool _isInput = true;
    public bool IsInput
    {
      get { return _isInput; }
      set { _isInput = value; }
    }

    private string _unitSystem;
    private UnitSet _unitSet;
    public UnitSet UnitSet
    {
      get
      {
        // Re-resolves the unit set by id whenever the global unit system has changed since the
        // last read, so displayed units follow the current system. A parameter made without a
        // unit set gets the unitless one.
        if (_unitSystem != Units.System)
        {
          _unitSet = Units.GetUnitSetById(_unitSet == null ? null : _unitSet.Id);
          _unitSystem = Units.System;
        }
        return _unitSet;
      }
    }

    private bool _fullFactorial;
    public bool FullFactorial
    {
      get
      {
        return _fullFactorial;
      }
      set
      {
        // When the parameter cannot vary, the flag stays false, yet the change still marks dirty
        // and invalidates the case.
        if (_fullFactorial != value)
        {
          if (this.CanVary)
            _fullFactorial = value;
          else
            _fullFactorial = false;
          _isDirty = true;
          InvalidateSimulationData();
        }
      }
    }

    private double _minValue = double.MinValue;
    public double MinValue
    {
      get
      {
        // double.MinValue marks an unset minimum, and the first read adopts the input's low
        // warning. That warning is itself double.MinValue when no limit was given.
        if (_minValue == double.MinValue)
          _minValue = SpyroParam.LowWarning;
        return _minValue;
      }
      set
      {
        if (_minValue != value)
        {
          _minValue = value;
          // A minimum above the maximum, or a step count of zero, collapses the range. Example:
          // with min 10, max 20 and 4 steps, setting min 25 gives max 25 and 0 steps, while
          // setting min 12 keeps max 20 and 4 steps.
          if (_minValue > _maxValue || _numberSteps == 0)
          {
            _maxValue = _minValue;
            _numberSteps = 0;
          }
          _isDirty = true;
          InvalidateSimulationData();
        }
      }
    }
    public double MinDisplayValue
    {
      get
      {
        // Without a unit set the internal value is shown as it is; otherwise it is converted to
        // display units, and the setter converts back.
        if (_unitSet == null)
          return MinValue;
        else
          return UnitSet.Display.External(MinValue);
      }
      set
      {
        if (_unitSet == null)
          MinValue = value;
        else
          MinValue = UnitSet.Display.Internal(value);
      }
    }
    private double _maxValue = double.MaxValue;
    public double MaxValue
    {
      get
      {
        if (_maxValue == double.MaxValue)
          _maxValue = SpyroParam.HighWarning;
        return _maxValue;
      }
      set
      {
        // Ignored when the parameter cannot vary. A maximum below the minimum pulls the minimum
        // down and clears the steps. Raising the maximum above the minimum when there were no
        // steps gives one step: min 10, max 10 and 0 steps, then max 20, gives 1 step.
        if (_maxValue != value && this.CanVary)
        {
          _maxValue = value;
          if (_minValue > _maxValue)
          {
            _minValue = _maxValue;
            _numberSteps = 0;
          }
          else if (_maxValue > _minValue && _numberSteps == 0)
            _numberSteps = 1;
          _isDirty = true;
          InvalidateSimulationData();
        }
      }
    }
    public double MaxDisplayValue
    {
      get
      {
        if (_unitSet == null)
          return MaxValue;
        else
          return UnitSet.Display.External(MaxValue);
      }
      set
      {
        if (_unitSet == null)
          MaxValue = value;
        else
          MaxValue = UnitSet.Display.Internal(value);
      }
    }

    int _numberSteps;
    public int NumberSteps
    {
      set
      {
        if (_numberSteps != value)
        {
          // The step count is forced to zero when the parameter cannot vary, and zero steps set
          // the maximum equal to the minimum.
          if (CanVary)
            _numberSteps = value;
          else
            _numberSteps = 0;
          if (_numberSteps == 0)
            _maxValue = _minValue;
          _isDirty = true;
          InvalidateSimulationData();
        }
      }
      get
      {
        return _numberSteps;
      }
    }

    private bool _canDerive;
    public bool CanDerive
    {
      get
      {
        return _canDerive;
      }
    }

    private bool _canVary = true;
    public bool CanVary
    {
      get
      {
        return _canVary;
      }
      set
      {
        if (_canVary != value)
        {
          _canVary = value;
          // Moves the minimum to the midpoint, then the NumberSteps setter sets the maximum to it
          // when the step count was nonzero. Example: min 10, max 20 and 4 steps give min 15 and
          // max 15.
          if (!_canVary)
          {
            _minValue = (_minValue + _maxValue) / 2;
            NumberSteps = 0;
            FullFactorial = false;
          }
        }
      }
    }

    private string _userFunction = "";
    public string UserFunction
    {
      get
      {
        return _userFunction;
      }
      set
      {
        if (_userFunction != value)
        {
          _userFunction = value;
          // A non-empty function sets the step count to zero, which collapses the range to its
          // minimum.
          if (!string.IsNullOrEmpty(_userFunction))
            this.NumberSteps = 0;
          _isDirty = true;
          this.InvalidateSimulationData();
        }
      }
    }
    #endregion
    #region calculated properties

    /// <summary>
    /// Converts an internal value to Spyro's units through the stored unit set rather than the
    /// re-resolving UnitSet getter; without a unit set the value is returned unchanged.
    /// </summary>
    public double ConvertToSpyro(double value)
    {
      if (_unitSet == null)
        return value;
      else
        return _unitSet.Spyro.External(value);
    }

    #endregion
  }
}
