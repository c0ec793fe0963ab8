/*
 * Holds the unit sets for the currently selected unit system in static fields that the whole
 * application shares. The static constructor selects Metric. SelectSystem reads UnitConversion.xml
 * beside the executing assembly and fills the system list once. When the system changes, it
 * rebuilds every set and the list that enumerates them. Derived sets such as mass flowrate are
 * composed from sets built earlier in the same rebuild, and the two name helpers produce the
 * combined unit names.
 */
using System;
using System.Xml.XPath;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    static public class Units
    {
        /// <summary>
        /// Starts empty so that the first SelectSystem call always differs from it and builds the
        /// sets.
        /// </summary>
        static private string              _system;
        static private UnitSet             _mass;
        static private UnitSet             _massFlowrate;
        static private UnitSet             _perMass;
        static private UnitSet             _rate;
        static private UnitSet             _temperature;
        static private UnitSet             _pressure;
        static private UnitSet             _pressureDrop;
        static private UnitSet             _cokeThickness;
        static private UnitSet             _cokeRate;
        static private UnitSet             _density;
        static private UnitSet             _duty;
        static private UnitSet             _ratePerDuty;
        static private UnitSet             _unity;
        static private UnitSet             _decokeTime;
        static private UnitSet             _fractionPercent;
        static private UnitSet             _molecularWeight;
        static private UnitSet             _foulingCoeff;
        /// <summary>
        /// A new list replaces this one on each system change. Sets fetched earlier keep the
        /// previous system's converters.
        /// </summary>
        static private List<UnitSet>       _unitsList;
        /// <summary>
        /// Maps system id to description. It is read only on the first SelectSystem call and is
        /// never rebuilt.
        /// </summary>
        static private Dictionary<string, string> _systems;

        static public List<UnitSet> UnitSets
        {
            get { return _unitsList; }
        }

        static public string System
        {
            get { return _system; }
        }

        static public UnitSet Mass
        {
            get { return _mass; }
        }

        static public UnitSet MassFlowrate
        {
            get { return _massFlowrate; }
        }

        static public UnitSet PerMass
        {
            get { return _perMass; }
        }

        static public UnitSet Rate
        {
            get { return _rate; }
        }

        static public UnitSet CokingRate
        {
            get { return _cokeRate; }
        }

        static public UnitSet CokeThickness
        {
            get { return _cokeThickness; }
        }

        static public UnitSet Density
        {
            get { return _density; }
        }

        static public UnitSet Duty
        {
            get { return _duty; }
        }

        static public UnitSet RatePerDuty
        {
            get { return _ratePerDuty; }
        }

        static public UnitSet Pressure
        {
            get { return _pressure; }
        }

        static public UnitSet PressureDrop
        {
            get { return _pressureDrop; }
        }

        static public UnitSet Temperature
        {
            get { return _temperature; }
        }

        static public UnitSet Unity
        {
            get { return _unity; }
        }

        static public UnitSet DecokeTime
        {
            get { return _decokeTime; }
        }

        static public UnitSet FractionPercent
        {
            get { return _fractionPercent; }
        }

        static public UnitSet MolecularWeight
        {
            get { return _molecularWeight; }
        }

        static public UnitSet FoulingCoeff
        {
            get { return _foulingCoeff; }
        }

        /// <summary>
        /// Returns the same list as UnitSets.
        /// </summary>
        static public List<UnitSet> UnitsList
        {
            get { return _unitsList; }
        }

        /// <summary>
        /// Ids are compared without regard to case in the invariant culture. A null, empty or
        /// unknown id falls back to the Unity identity set rather than null.
        /// </summary>
        static public UnitSet GetUnitSetById(string unitID)
        {
            if (string.IsNullOrEmpty(unitID))
                return _unity;
            foreach (UnitSet unitSet in _unitsList)
            {
                if (string.Compare(unitSet.Id, unitID, true, CultureInfo.InvariantCulture) == 0)
                    return unitSet;
            }
            return _unity;
        }

        static public Dictionary<string, string> Systems
        {
            get { return _systems; }
        }

        static Units()
        {
            _system = string.Empty;
            SelectSystem("Metric");
        }

        static public void SelectSystem(string system)
        {
            string location = Support.RelativeFile(Assembly.GetExecutingAssembly(), "UnitConversion.xml");
            // The file is read on every call, even when the system is unchanged and nothing is
            // rebuilt.
            XPathNavigator navigator = new XPathDocument(location).CreateNavigator();
            if (_systems == null)
            {
                _systems = new Dictionary<string, string>();
                XPathNodeIterator iterator = navigator.Select("//units/systems/system");
                // Dictionary.Add throws if two system elements share an id.
                while (iterator.MoveNext())
                    _systems.Add(iterator.Current.GetAttribute("id", string.Empty), iterator.Current.GetAttribute("description", string.Empty));
            }

            if (system != _system)
            {
                XPathNavigator units = navigator.SelectSingleNode("//units");
                _unitsList = new List<UnitSet>();
                // Must be assigned before the sets are built, because each UnitSet passes
                // Units.System to its converters to choose the convert child for that system.
                _system = system;
                // Order matters: Mass and Rate must exist before MassFlowrate, Unity before
                // PerMass, and Rate and Duty before RatePerDuty, since those read sets already
                // assigned.
                _unitsList.Add(_unity            = new UnitSet(string.Empty));
                _unitsList.Add(_mass             = new UnitSet(units, "mass"));
                _unitsList.Add(_rate             = new UnitSet(units, "rate"));
                _unitsList.Add(_massFlowrate     = UnitSet.FromExistingProduct(Mass, Rate, "massFlowrate"));
                _unitsList.Add(_perMass          = UnitSet.FromExistingInverse(Unity, Mass, "perMass"));
                _unitsList.Add(_temperature      = new UnitSet(units, "temperature"));
                _unitsList.Add(_duty             = new UnitSet(units, "duty"));
                _unitsList.Add(_ratePerDuty      = UnitSet.FromExistingInverse(Rate, Duty, "perDuty"));
                _unitsList.Add(_cokeThickness    = new UnitSet(units, "cokeThickness"));
                _unitsList.Add(_cokeRate         = new UnitSet(units, "cokeRate"));
                _unitsList.Add(_pressure         = new UnitSet(units, "pressure"));
                _unitsList.Add(_pressureDrop     = new UnitSet(units, "pressureDrop"));
                _unitsList.Add(_density          = new UnitSet(units, "density"));
                _unitsList.Add(_decokeTime       = new UnitSet(units, "decokeTime"));
                _unitsList.Add(_fractionPercent  = new UnitSet(units, "fractionPercent"));
                _unitsList.Add(_molecularWeight  = new UnitSet(units, "molecularWeight"));
                _unitsList.Add(_foulingCoeff     = new UnitSet(units, "foulingCoeff"));
            }
        }

        static internal string CombineInverseNames(string name1, string name2)
        {
            // Two inverse names merge under one slash, so /kg and /h give /(kg.h). A second name
            // containing a slash is bracketed, so kg and m/s give kg/(m/s). Otherwise kg and h
            // give kg/h.
            if (name1.StartsWith("/", StringComparison.InvariantCulture) && name2.StartsWith("/", StringComparison.InvariantCulture))
                return "/(" + name1.Substring(1) + "." + name2.Substring(1) + ")";
            if (name2.IndexOf('/') >= 0)
                return name1 + "/(" + name2 + ")";
            return name1 + "/" + name2;
        }

        static internal string CombineInverseSquaredNames(string name1, string name2)
        {
            // A compound second name is bracketed before squaring: W and m.K give W/(m.K)^2, while
            // W and m give W/m^2.
            if ((name2.IndexOf('/') >= 0) || (name2.IndexOf('.') >= 0))
                return name1 + "/(" + name2 + ")^2";
            return name1 + "/" + name2 + "^2";
        }
    }
}
