using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Value type containing the furnace details of a simulation recipe.
    /// </summary>
    public class SRFurnace
    {
        private int? _dbSeq = null;
        private string _name = null;
        private FurnaceType _type = null;
        private RegressionDataSet _defaultRegression = null;
        private double _equivalence = 0;
        private FurnaceBank _furnaceBank = null;
        private bool _isRecycleFurnace = false;
        /// <summary>
        /// A new furnace starts dirty and stays dirty until the flag is cleared after a save.
        /// </summary>
        private bool _isDirty = true;

        private string _description = string.Empty;
        private int _numberOfCoils = 1;
        /// <summary>
        /// The default maximum tube metal temperature is 1000 °C in Kelvin: 1000 + 273.15 = 1273.15
        /// K.
        /// </summary>
        private double _maxTmt = 1000.0 + Constants.C102_ZEROCELSIUSINKELVIN;
        /// <summary>
        /// The default fired duty limits are in Watts: 5e6 W is 5 MW and 50e6 W is 50 MW.
        /// </summary>
        private double _minFiredDuty = 5e6;
        private double _maxFiredDuty = 50e6;
        /// <summary>
        /// Firing efficiency is a fraction in (0, 1], not a percentage.
        /// </summary>
        private double _firingEfficiency = 0.7;

        /// <summary>
        /// Constructs a new furnace.
        /// </summary>
        public SRFurnace()
        {            
        }

        /// <summary>
        /// Constructs a new furnace.
        /// </summary>
        /// <remarks>
        /// This constructor takes the furnace type name.
        /// </remarks>
        public SRFurnace(string name, string typeName)
        {
            _name = name;            
            // The type is looked up by name through ECSupport, so a name with no matching furnace
            // type leaves Type null.
            TypeName = typeName;            
        }

        /// <summary>
        /// Gets or sets whether the furnace has been modified since last saved.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// Database sequence number.
        /// </summary>
        public int? DBSeq
        {
            get
            {
                return _dbSeq;
            }

            set
            {
                _dbSeq = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Furnace name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                // Names are stored in upper case under the invariant culture, so "f1" is kept as
                // "F1"; a null value throws here.
                _name = value.ToUpper(CultureInfo.InvariantCulture);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Checks if the name is valid for a furnace.
        /// </summary>
        /// <remarks>
        /// <para>Valid names are not null, empty or white space and
        /// do not exist in the <see cref="ECSupport.FurnaceBankList"/>
        /// or contain invalid characters.
        /// </para>
        /// </remarks>
        /// <param name="name">Name of furnace to check.</param>
        /// <returns>True if the name of the furnace is valid; False otherwise.</returns>
        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // A name with a space, punctuation or wildcard character is rejected before the
            // duplicate check runs.
            if (name.IndexOfAny(new char[] { ' ', ',', '.', ':', ';', '\'', '"', '*', '?', '<', '>', '!' }) >= 0)
            {
                return false;
            }

            // Names must be unique across all furnaces in all banks, ignoring case; this furnace
            // itself is skipped so it may keep its own name.
            foreach (FurnaceBank furnaceBank in ECSupport.FurnaceBankList)
            {
                foreach (SRFurnace furnace in furnaceBank.Furnaces)
                {
                    if (!furnace.Equals(this))
                    {
                        if (string.Compare(furnace.Name, name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the name of the furnace is valid.
        /// </summary>
        /// <returns>True if the name of the furnace is valid; False otherwise.</returns>
        public bool HasValidName()
        {
            return IsValidName(_name);
        }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set 
            { 
                _description = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Sets the <see cref="Type"/> to null without checking the <see cref="FurnaceType"/>."
        /// </summary>
        public void SetFurnaceTypeToNull()
        {
            _type = null;
            _isDirty = true;
        }

        /// <summary>
        /// Number of coils.
        /// </summary>
        public int NumberOfCoils
        {
            get
            {
                return _numberOfCoils;
            }
            set
            {
                // Zero or negative coil counts are ignored without an error, and the old value and
                // dirty flag stay as they were.
                if (value > 0)
                {
                    _numberOfCoils = value;
                    _isDirty = true;
                }
            }
        }

        private void SetFurnaceType(FurnaceType type)
        {
            // Assigning the same instance again does nothing, so the regression and bank are left
            // alone.
            if (!object.ReferenceEquals(type, _type))
            {
                _type = type;

                // no longer on the same furnace so can't have default regression selected, and need to change availability based on new furnace type.
                SetDefaultRegression(null);
                if ( _type == null)
                {
                    // A furnace without a type is also taken out of its bank, together with its
                    // line-up and header links.
                    SetFurnaceBank(null);
                }
                else
                {
                    if ( _furnaceBank != null )
                    {
                        foreach (LineUp lineUp in _furnaceBank.LineUps)
                        {
                            foreach (FurnaceLineUp furnaceLineUp in lineUp.FurnaceLineUps)
                            {
                                // With a new type the bank membership is kept, but every line-up
                                // in the bank refreshes its regression set for the new type.
                                furnaceLineUp.RefreshRegressionSet();
                            }
                        }
                    }
                }

                _isDirty = true;
            }
        }

        /// <summary>
        /// The furnace type.
        /// </summary>
        public FurnaceType Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetFurnaceType(value);
            }
        }

        /// <summary>
        /// Furnace type name.
        /// </summary>
        public string TypeName
        {
            get
            {
                if (_type != null)
                {
                    return _type.Name;
                }

                return null;
            }
            set
            {
                // An unknown name gives a null type, which in turn removes the furnace from its
                // bank.
                FurnaceType type = ECSupport.GetFurnaceTypeByName(value);
                SetFurnaceType(type);
            }
        }

        private void SetDefaultRegression(RegressionDataSet regression)
        {
            if (!object.ReferenceEquals(_defaultRegression, regression))
            {
                // Every change of default regression refreshes all line-ups in the owning bank so
                // they pick up the new set.
                _defaultRegression = regression;

                if (_furnaceBank != null)
                {
                    foreach (LineUp lineUp in _furnaceBank.LineUps)
                    {
                        foreach (FurnaceLineUp furnaceLineUp in lineUp.FurnaceLineUps)
                        {
                            furnaceLineUp.RefreshRegressionSet();
                        }
                    }
                }

                _isDirty = true;
            }
        }

        /// <summary>
        /// The default regression dataset.
        /// </summary>
        public RegressionDataSet DefaultRegression
        {
            get
            {
                return _defaultRegression;
            }
            set
            {
                SetDefaultRegression(value);
            }
        }

        /// <summary>
        /// Default regression dataset name.
        /// </summary>
        public string DefaultRegressionName
        {
            get
            {
                if (_defaultRegression != null)
                {
                    return _defaultRegression.Name;
                }

                return null;
            }
            set
            {
                // This needs a furnace type first; with _type null the setter throws a
                // NullReferenceException.
                RegressionDataSet regression = _type.GetRegressionSetByName(value);
                SetDefaultRegression(regression);
            }
        }

        /// <summary>
        /// Feedstock equivalence factor.
        /// </summary>
        public double Equivalence
        {
            get
            {
                return _equivalence;
            }
            set
            {
                // A value equal to the current one leaves the dirty flag untouched.
                if (value != _equivalence)
                {
                    _equivalence = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Sets the <see cref="FurnaceBank"/> to null without checking the <see cref="BelneLia.Ethylene.Common.FurnaceBank"/>."
        /// </summary>
        public void SetFurnaceBankToNull()
        {
            _furnaceBank = null;
            _isDirty = true;
        }

        /// <summary>
        /// Assigning the same bank again does nothing, so the furnace is never removed from and
        /// re-added to the same bank.
        /// </summary>
        private void SetFurnaceBank(FurnaceBank bank)
        {
            if ( !object.ReferenceEquals(_furnaceBank, bank))
            {
                if ( _furnaceBank != null )
                {
                    // The furnace is taken out of the old bank's line-ups and header connections
                    // before leaving its furnace list, so no references to it are left behind.
                    _furnaceBank.RemoveFurnaceFromLineUp(this);
                    _furnaceBank.RemoveFurnaceFromFurnaceHeaderConnection(this);
                    _furnaceBank.Furnaces.Remove(this);
                }

                _furnaceBank = bank;

                if (_furnaceBank != null)
                {
                    // The back reference is set before AddFurnace runs, so the bank sees a furnace
                    // already pointing at it.
                    _furnaceBank.AddFurnace(this);
                }         

                _isDirty = true;
            }
        }

        /// <summary>
        /// Furnace bank that the furnace belongs to.
        /// </summary>
        public FurnaceBank FurnaceBank
        {
            get
            {
                return _furnaceBank;
            }
            set
            {
                SetFurnaceBank(value);
            }
        }

        /// <summary>
        /// Whether the furnace is a recycle furnace.
        /// </summary>
        public bool IsRecycleFurnace
        {
            get
            {
                return _isRecycleFurnace;
            }
            set
            {
                _isRecycleFurnace = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Maximum tube metal temperature in Kelvin.
        /// </summary>
        /// <remarks>
        /// MaxTMT cannot be set to a negative or &lt;= 0.
        /// </remarks>
        public double MaxTmt
        {
            get
            {
                return _maxTmt;
            }
            set
            {
                // Zero or negative values are ignored without an error; MinFiredDuty and
                // MaxFiredDuty below follow the same rule, and nothing checks that min is not
                // above max.
                if (value > 0)
                {
                    _maxTmt = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Minimum Fired Duty Limitation in Watts.
        /// </summary>
        /// <remarks>
        /// MinFiredDuty cannot be set to a negative or &lt;= 0.
        /// </remarks>
        public double MinFiredDuty
        {
            get
            {
                return _minFiredDuty;
            }
            set
            {
                if (value > 0)
                {
                    _minFiredDuty = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Maximum fired duty of the heater in Watts.
        /// </summary>
        /// <remarks>
        /// MaxFiredDuty cannot be set to a negative or &lt;= 0.
        /// </remarks>
        public double MaxFiredDuty
        {
            get
            {
                return _maxFiredDuty;
            }
            set
            {
                if (value > 0)
                {
                    _maxFiredDuty = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Heater efficiency fraction; used to convert between fuel (i.e. fired heat) 
        /// and radiant heat.
        /// </summary>
        /// <remarks>
        /// FiringEfficiency cannot be set to a negative or &lt;= 0 or &gt; 100%.
        /// </remarks>
        public double FiringEfficiency
        {
            get
            {
                return _firingEfficiency;
            }
            set
            {
                // Values outside (0, 1] are ignored, so 70 is rejected while 0.7 is kept.
                if ((value > 0) && (value <= 1))
                {
                    _firingEfficiency = value;
                    _isDirty = true;
                }
            }
        }

        internal void WriteToXML(XmlWriter writer, bool writeDbSeq)
        {            
            if (writer == null)
            {                
                return;
            }

            // The try/finally closes the furnace element even if writing an attribute throws.
            writer.WriteStartElement("furnace");

            try
            {
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("description", _description);
                // The exe needs to write DBSeq for import/export, but when writing for any other use the attribute shouldn't be written.
                if (_dbSeq.HasValue && writeDbSeq)
                {
                    // DBSeq is written only when the caller asks for it and a value exists.
                    writer.WriteAttributeString("dbSeq", _dbSeq.ToString());
                }
                writer.WriteAttributeString("furnaceType", TypeName);
                writer.WriteAttributeString("numberOfCoils", _numberOfCoils.ToString(CultureInfo.InvariantCulture));
                // Numbers are written with the invariant culture so that ReadFromXml can parse
                // them back on any machine locale.
                writer.WriteAttributeString("maxTMT", _maxTmt.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("minFiredDuty", _minFiredDuty.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("maxFiredDuty", _maxFiredDuty.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("firingEfficiency", _firingEfficiency.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("isRecycleFurnace", _isRecycleFurnace.ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        internal void ReadFromXml(XmlReader reader)
        {           
            if (reader == null)
            {                
                return;
            }

            // When the reader is not already on a furnace element, it moves forward to the next
            // one, and nothing is read if there is none.
            if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element || reader.Name != "furnace")
            {
                if (!reader.ReadToFollowing("furnace"))                
                {
                    return;                
                }
            }

            // Values go through the property setters, so the name is upper-cased and the dirty
            // flag is set; out-of-range limits are ignored and the defaults stay.
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            string attribute = reader.GetAttribute("dbSeq");
            if (string.IsNullOrEmpty(attribute))
            {
                _dbSeq = null;
            }
            else
            {
                _dbSeq = int.Parse(attribute, CultureInfo.InvariantCulture);
            }
            // TypeName is set before the other fields, so an unknown type removes the furnace from
            // its bank before its limits are read.
            TypeName = reader.GetAttribute("furnaceType");
            // A missing numeric or boolean attribute makes the parse throw; only dbSeq is
            // optional.
            NumberOfCoils = int.Parse(reader.GetAttribute("numberOfCoils"), CultureInfo.InvariantCulture);
            MaxTmt = double.Parse(reader.GetAttribute("maxTMT"), CultureInfo.InvariantCulture);
            MinFiredDuty = double.Parse(reader.GetAttribute("minFiredDuty"), CultureInfo.InvariantCulture);
            MaxFiredDuty = double.Parse(reader.GetAttribute("maxFiredDuty"), CultureInfo.InvariantCulture);
            FiringEfficiency = double.Parse(reader.GetAttribute("firingEfficiency"), CultureInfo.InvariantCulture);
            IsRecycleFurnace = bool.Parse(reader.GetAttribute("isRecycleFurnace"));
        }
    }
}
