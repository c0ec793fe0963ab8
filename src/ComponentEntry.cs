namespace BelneLia.Ethylene.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Schema;
    using System.Xml;
    using System.Globalization;

    using BelneLia.Common.Library;
    #region ComponentEntry
    /// <summary>
    ///  Represents a single component in the composition
    /// </summary>
    public class ComponentEntry
    {
        #region Fields
        private string _component;
        private int _inputIndex;
        private int _outputIndex;
        private int _compositionIndex;
        private double _componentFraction;
        private bool _isDirty = true;
        private string _description = string.Empty;
        private string _shortName;
        private bool _isALump = false;
        private bool _isLumped = false;
        private string _formula = string.Empty;
        private double _carbonContent;
        private double _hydrogenContent;
        private double _oxygenContent;
        private double _molecularWeight;
        private bool _allowLumping = true;
        private BindingList<ComponentEntry> _childComponents;
        private ComponentType _componentType;
        /// <summary>
        /// The default is replaced by ReadFromXml when the attribute is there and kept when it is
        /// missing.
        /// </summary>
        private string _reqdSpyroVer = "AGO";
        #endregion

        #region Public Properties
        /// <summary>
        /// Determines if the component entry has changed since it was last saved or edited
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// The Key, or identifying & immutable name of the component as used to identify the Spyro perturbation (eg, 'C2H6')
        /// </summary>
        public string Component { get { return _component; } set { _component = value; _isDirty = true; } }

        /// <summary>
        /// The Index of the feed for the component in the correct Spyro input array
        /// </summary>
        public int InputIndex { get { return _inputIndex; } }

        /// <summary>
        /// The Index of the output for the component in the correct Spyro output array
        /// </summary>
        public int OutputIndex { get { return _outputIndex; } }

        /// <summary>
        /// The Index of the component in the composition file itself
        /// </summary>
        public int CompositionIndex { get { return _compositionIndex; } }

        /// <summary>
        /// The Weight Fraction for the component
        /// </summary>
        public double ComponentFraction { get { return _componentFraction; } set { _componentFraction = value; _isDirty = true; } }

        /// <summary>
        /// The chemical name of the component (eg, 'Ethane')
        /// </summary>
        public string Description { get { return _description; } set { _description = value; _isDirty = true; } }

        /// <summary>
        /// The short name of the component (eg, 'C2' for C2H6)
        /// </summary>
        public string ShortName
        {
            get
            {
                // Without a short name, the first four characters of the key are used; for
                // example, a key of "C2H6" gives "C2H6". A null key throws here.
                if (String.IsNullOrEmpty(_shortName))
                    return _component.Substring(0, Math.Min(_component.Length, 4));
                return _shortName;
            }
        }

        /// <summary>
        /// Get a string representation of the Component Entry
        /// </summary>
        /// <returns>The string describing the component name and formula</returns>
        public override string ToString()
        {
            return _description + " " + _formula;
        }

        /// <summary>
        /// Does this component allow lumping?
        /// </summary>
        public bool AllowLumping { get { return _allowLumping; } }

        /// <summary>
        /// The Spyro version required for this component to be allowed in any Model
        /// </summary>
        public string RequiredSpyroVersion
        {
            get { return _reqdSpyroVer; }
        }

        /// <summary>
        /// Determine if the component is valid for a given version of Spyro
        /// </summary>
        /// <param name="spyroVersion">The version of Spyro to use as a filter</param>
        /// <returns>Is the component valid for the given Spyro version</returns>
        public bool IsValid(string spyroVersion)
        {
            // A lump is valid for a Spyro version if any one of its children is valid; its own
            // version list is not checked. A lump with no children is not valid.
            if (_isALump)
            {
                foreach (ComponentEntry entry in ChildComponents)
                {
                    if (entry.IsValid(spyroVersion))
                        return true;
                }
                return false;
            }

            // The required version is a comma-separated list matched without regard to case.
            // Spaces are not trimmed, so in "A, B" the second entry would be " B".
            foreach (string s in _reqdSpyroVer.Split(','))
            {
                if (String.Compare(s, spyroVersion, true, CultureInfo.InvariantCulture) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if this component is valid for the application-wide Spyro version
        /// </summary>
        /// <returns>Is the component valid for the current version of Spyro</returns>
        public bool IsValid()
        {
            return IsValid(ECSupport.SpyroVersion);
        }

        /// <summary>
        /// Is this entry made up of a lump of other entries (that is defined in another component entry).
        /// </summary>
        public bool IsALump { get { return _isALump; } set { _isALump = value; if (!value) _childComponents = null; _isDirty = true; } }

        /// <summary>
        /// Is this entry part of a lump (that is defined in another component entry)
        /// </summary>
        public bool IsLumped { get { return _isLumped; } set { _isLumped = value; if (value) IsALump = false; _isDirty = true; } }

        /// <summary>
        /// The chemical formula for the component
        /// </summary>
        public string Formula
        {
            get { return _formula; }
            set
            {
                _formula = value;
                _isDirty = true;
                // All derived contents are recomputed from the formula.
                _hydrogenContent = MWSupport.HydrogenContent(_formula);
                _carbonContent = MWSupport.CarbonContent(_formula);
                _oxygenContent = MWSupport.OxygenContent(_formula);
                _molecularWeight = MWSupport.MolecularWeight(_formula);
            }
        }

        /// <summary>
        /// The number of carbons in the molecule
        /// </summary>
        public double CarbonContent { get { return _carbonContent; } }

        /// <summary>
        /// The number of hydrogens in the molecule
        /// </summary>
        public double HydrogenContent { get { return _hydrogenContent; } }

        /// <summary>
        /// The number of oxygens in the molecule
        /// </summary>
        public double OxygenContent { get { return _oxygenContent; } }

        /// <summary>
        /// The molecular weight of the molecule
        /// </summary>
        public double MolecularWeight { get { return _molecularWeight; } }

        /// <summary>
        /// The collection of components that make up the lump (if any). Returns null if this entry is not a lump.
        /// </summary>
        public BindingList<ComponentEntry> ChildComponents
        {
            get
            {
                // The getter keeps the list in step with IsALump: it is null for a non-lump and
                // created when first needed for a lump.
                if (!_isALump)
                    _childComponents = null;
                else if (_childComponents == null)
                    _childComponents = new BindingList<ComponentEntry>();
                return _childComponents;
            }
        }

        /// <summary>
        /// Removes a component entry from the lumped components
        /// </summary>
        /// <param name="comp"></param>
        public void RemoveChild(ComponentEntry comp)
        {
            if (_isALump)
            {
                ChildComponents.Remove(comp);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Adds a component entry to the lumped components, based on CompositionIndex
        /// </summary>
        /// <param name="comp"></param>
        public void AddChild(ComponentEntry comp)
        {
            if (_isALump)
            {
                // The child is inserted after every child whose CompositionIndex is not greater
                // than its own, so the list stays ordered by composition index and equal indices
                // keep their order of adding. Adding to an entry that is not a lump does nothing.
                int index = 0;
                foreach (ComponentEntry entry in ChildComponents)
                {
                    if (entry.CompositionIndex > comp.CompositionIndex)
                        break;
                    index++;
                }
                ChildComponents.Insert(index, comp);
                _isDirty = true;
            }
        }

        #endregion

        #region IO
        internal void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
                return;

            _component = reader.GetAttribute("key");
            _shortName = reader.GetAttribute("shortName");
            _description = reader.GetAttribute("description");
            _reqdSpyroVer = reader.GetAttribute("reqdSpyroVer") ?? _reqdSpyroVer;
            // Convert.ToInt32 turns a missing attribute (null) into 0 instead of throwing.
            _inputIndex = Convert.ToInt32(reader.GetAttribute("inputIndex"), CultureInfo.InvariantCulture);
            _outputIndex = Convert.ToInt32(reader.GetAttribute("outputIndex"), CultureInfo.InvariantCulture);
            _compositionIndex = Convert.ToInt32(reader.GetAttribute("value"), CultureInfo.InvariantCulture);
            _allowLumping = Convert.ToBoolean(reader.GetAttribute("allowLumping") ?? "false", CultureInfo.InvariantCulture);
            _componentType = (ComponentType)Support.ParseEnum(typeof(ComponentType), reader.GetAttribute("componentType"), ComponentType.Miscellaneous);
            // Formula is set last through the property, so the carbon, hydrogen, oxygen and
            // molecular weight values are derived from it.
            Formula = reader.GetAttribute("formula");
        }

        /// <summary>
        /// Get's the component type
        /// </summary>
        public ComponentType ComponentType
        {
            get
            {
                return _componentType;
            }
        }
        #endregion
    }
    #endregion
}
