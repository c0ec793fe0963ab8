/*
 * Keeps a PINA analysis (normal paraffins, iso-paraffins, naphthenics, aromatics) together with up
 * to eight ASTM distillation points and bulk properties such as density, total C4, H/C ratio and
 * sulphur. A boiling point at or below Constants.C102_ZEROCELSIUSINKELVIN counts as not given, and
 * setters clamp lower values to that constant. Type classifies the feed from its initial, 95 % and
 * final boiling points and then checks the distillation curve for that type, giving Invalid on
 * failure; IsValid adds density and the PINA sum on top. Setters raise the dirty flag, and
 * ReadFromXml and WriteToXml map the same fields to a PINAAnalysis element with boilingPoints and
 * composition children.
 */
namespace BelneLia.Ethylene.Common
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using System.Globalization;
    using BelneLia.Common.Library;
    /// <summary>
    /// Stores a PINA characterisation
    /// </summary>
    public class PinaCharacterisation
    {
        #region Fields

        private double _totalC4;
        private double _hcRatio;
        private double _sulphurContent;
        private bool _isDirty = true;
        /// <summary>
        /// Starts at 1000 so a new instance already passes the density test in IsValid.
        /// </summary>
        private double _density = 1000;
        private PinaBasis _basis;

        #region parmaffins
        private double _pinaNormalParaffins = 0.0;
        private double _pinaIsoParaffins = 0.0;
        private double _pinaNaphthenics = 0.0;
        private double _pinaAromatics = 0.0;
        #endregion

        #region boilinpoints
        /// <summary>
        /// Every boiling point starts at the "not given" value, so a new instance has Type Invalid
        /// until at least the initial and 50 % points are set.
        /// </summary>
        private double _astmInitBP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm10BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm30BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm50BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm70BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm90BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astm95BP = Constants.C102_ZEROCELSIUSINKELVIN;	
		private double _astmFinalBP = Constants.C102_ZEROCELSIUSINKELVIN;
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new PINA characterisation
        /// </summary>
        public PinaCharacterisation() { }
        #endregion

        #region Public Properties

        /// <summary>
        /// Determines if the PINA characterisation has changed since it was last saved or edited
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Total C4: C4's as a fraction of the total naphtha
        /// </summary>
        public double TotalC4
        {
            // Negative values are ignored silently, and setting the current value again does not
            // mark the object dirty; HCRatio and SulphurContent behave the same way.
            set
            {
                if ((value >= 0.0) && (value != _totalC4))
                {
                    _totalC4 = value;
                    _isDirty = true;
                }
            }
            get { return _totalC4; }
        }

        /// <summary>
        /// Hydrogen to carbon ratio
        /// </summary>
        public double HCRatio
        {
            set
            {
                if ((value >= 0) && (value != _hcRatio))
                {
                    _hcRatio = value;
                    _isDirty = true;
                }
            }
            get { return _hcRatio; }
        }

        /// <summary>
        /// Sulphur content
        /// </summary>
        public double SulphurContent
        {
            set
            {
                if ((value >= 0) && (value != _sulphurContent))
                {
                    _sulphurContent = value;
                    _isDirty = true;
                }
            }
            get { return _sulphurContent; }
        }

        /// <summary>
        /// Specific gravity of the raw material, kg/m3
        /// </summary>
        public double Density
        {
            // Zero and negative values are rejected, so density always stays positive through this
            // setter.
            set
            {
                if ((value > 0) && (value != _density))
                {
                    _density = value;
                    _isDirty = true;
                }
            }
            get { return _density; }
        }

        /// <summary>
        /// Basis of the component analysis - %w/w or %n/n of the feed
        /// </summary>
        public PinaBasis Basis
        {
            set
            {
                if (_basis != value)
                {
                    _basis = value;
                    _isDirty = true;
                }
            }
            // Reading Basis when Type is not Naphtha (including Invalid) forces Mass through the
            // setter, so a getter call can change the stored basis and raise the dirty flag.
            get
            {
                if (this.Type != PinaType.Naphtha)
                    Basis = PinaBasis.Mass;
                return _basis;
            }
        }

        /// <summary>
        /// Type (based on ASTM characterisation)
        /// </summary>
        public PinaType Type
        {
            // The type is recomputed from the current boiling points on every read; nothing is
            // cached.
            get
            {
                #region Indentify the type
                PinaType type;
                // An initial boiling point of 403.15 or more makes it GasOil whatever the other
                // points are.
                if (_astmInitBP >= 403.15)
                    type = PinaType.GasOil;
                else
                {
                    // Otherwise it is Naphtha when the 95 % or the final point is given and below
                    // 453.15, else WideBoiling; e.g. initial 310 and final 440 gives Naphtha,
                    // while initial 310 with neither 95 % nor final given gives WideBoiling.
                    if (((_astm95BP != Constants.C102_ZEROCELSIUSINKELVIN) && (_astm95BP < 453.15)) ||
                        ((_astmFinalBP != Constants.C102_ZEROCELSIUSINKELVIN) && (_astmFinalBP < 453.15)))
                        type = PinaType.Naphtha;
                    else
                        type = PinaType.WideBoiling;
                }
                #endregion

                #region Check the boiling points
                // The chosen type decides which points may be left out, so a curve that passes for
                // Naphtha can fail for WideBoiling and come back as Invalid.
                if (HasValidBoilingPoints(type))
                    return type;
                #endregion

                return PinaType.Invalid;
            }
        }

        /// <summary>
        /// PINA Normal Paraffins value
        /// </summary>
        public double PinaNormalParaffins { set { _pinaNormalParaffins = value; _isDirty = true; } get { return _pinaNormalParaffins; } }

        /// <summary>
        /// PINA Iso Parafins value
        /// </summary>
        public double PinaIsoParaffins { set { _pinaIsoParaffins = value; _isDirty = true; } get { return _pinaIsoParaffins; } }

        /// <summary>
        /// PINA Naphthenics value
        /// </summary>
        public double PinaNaphthenics { set { _pinaNaphthenics = value; _isDirty = true; } get { return _pinaNaphthenics; } }

        /// <summary>
        /// PINA Aromatics value
        /// </summary>
        public double PinaAromatics { set { _pinaAromatics = value; _isDirty = true; } get { return _pinaAromatics; } }

        /// <summary>
        /// Test for validity
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Type is read twice here; since it is pure calculation both reads give the same
                // result.
                return ((Type != PinaType.Invalid) && (_density > 0.0) && HasValidPinaValues(Type));
            }
        }

        /// <summary>
        /// Test validity of PINA values
        /// </summary>
        /// <returns>true if values are valid</returns>
        public bool HasValidPinaValues()
        {
            return HasValidPinaValues(Type);
        }

        /// <summary>
        /// A GasOil with none of the four values positive is valid, meaning no PINA was supplied.
        /// Any other case needs all four non-negative, summing to 100 within 1e-5, e.g. 30 + 25 +
        /// 30 + 15 passes and 30 + 25 + 30 + 14.9 fails, and a non-Naphtha also needs a Mass basis.
        /// </summary>
        private bool HasValidPinaValues(PinaType type)
        {
                return ((type == PinaType.GasOil) && (!(_pinaNormalParaffins > 0.0) && !(_pinaIsoParaffins > 0.0) && !(_pinaNaphthenics > 0.0) && !(_pinaAromatics > 0.0))) ||
                        ((Math.Abs(100d - (_pinaNormalParaffins + _pinaIsoParaffins + _pinaNaphthenics + _pinaAromatics)) <= 1e-5) &&
                         (_pinaNormalParaffins >= 0) && (_pinaIsoParaffins >= 0) && (_pinaNaphthenics >= 0) && (_pinaAromatics >= 0) &&
                         ((type == PinaType.Naphtha) || (_basis == PinaBasis.Mass)));
        }

        /// <summary>
        /// Check for completeness and validity of boiling point data
        /// </summary>
        /// <returns>true if data is ok</returns>
        public bool HasValidBoilingPoints()
        {
            // Type already runs the curve check, so Invalid here means the boiling points failed
            // for the type they suggest.
            return Type != PinaType.Invalid;
        }

        /// <summary>
        /// Walks the points from initial to final in order. The initial and 50 % points are always
        /// required; the 10, 30, 70 and 90 % points may be missing only for Naphtha; each given
        /// point may equal but not fall below the last given one.
        /// </summary>
        private bool HasValidBoilingPoints(PinaType type)
        {
            // Holds the last given point, so a missing optional point is skipped and the next one
            // is compared with the point before the gap.
            double prevTemp = 0;
            for (int i = 0; i < 8; i++)
            {
                switch (i)
                {
                    // Without an initial point the check fails at once, and the initial point
                    // seeds the ascending comparison.
                    case 0:
                        if (_astmInitBP <= Constants.C102_ZEROCELSIUSINKELVIN)
                            return false;
                        prevTemp = this._astmInitBP;
                        break;

                    // Example: initial 300, 10 % missing, 30 % at 320, 50 % at 315 passes for
                    // Naphtha through the 30 % point and then fails at 50 % because 315 < 320.
                    case 1:
                        if (_astm10BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if (type != PinaType.Naphtha)
                                return false;
                        }
                        else
                        {
                            if (_astm10BP < prevTemp)
                                return false;
                            prevTemp = this._astm10BP;
                        }
                        break;

                    case 2:
                        if (_astm30BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if (type != PinaType.Naphtha)
                                return false;
                        }
                        else
                        {
                            if (_astm30BP < prevTemp)
                                return false;
                            prevTemp = this._astm30BP;
                        }
                        break;

                    // The 50 % point is required for every type, unlike the neighbouring points.
                    case 3:
                        if (_astm50BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                            return false;
                        if (_astm50BP < prevTemp)
                            return false;
                        prevTemp = this._astm50BP;
                        break;

                    case 4:
                        if (_astm70BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if (type != PinaType.Naphtha)
                                return false;
                        }
                        else
                        {
                            if (_astm70BP < prevTemp)
                                return false;
                            prevTemp = this._astm70BP;
                        }
                        break;

                    case 5:
                        if (_astm90BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if (type != PinaType.Naphtha)
                                return false;
                        }
                        else
                        {
                            if (_astm90BP < prevTemp)
                                return false;
                            prevTemp = this._astm90BP;
                        }
                        break;

                    // A missing 95 % point fails only for a Naphtha that also lacks a final point;
                    // other types may omit it.
                    case 6:
                        if (_astm95BP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if ((type == PinaType.Naphtha) && (_astmFinalBP <= Constants.C102_ZEROCELSIUSINKELVIN))
                                return false;
                        }
                        else
                        {
                            if (_astm95BP < prevTemp)
                                return false;
                            prevTemp = this._astm95BP;
                        }
                        break;

                    // A missing final point is allowed only for a Naphtha with a given 95 % point,
                    // so every non-Naphtha needs a final point. The inner test against the
                    // constant repeats the outer one, leaving only the ascending check in effect.
                    case 7:
                        if (_astmFinalBP <= Constants.C102_ZEROCELSIUSINKELVIN)
                        {
                            if ((type != PinaType.Naphtha) || (!(_astm95BP > Constants.C102_ZEROCELSIUSINKELVIN)))
                                return false;
                        }
                        else
                            if (_astmFinalBP <= Constants.C102_ZEROCELSIUSINKELVIN || _astmFinalBP < prevTemp)
                                return false;
                        break;
                }
            }
            return true;
        }

        #endregion

        #region Public Methods

       /// <summary>
       /// Assigns all four values directly, with no range or sum checks, and always marks the
       /// object dirty; validity is judged later by HasValidPinaValues.
       /// </summary>
       public void SetComposition( double normalParaffins, double isoParaffins, double naphthenics,
                                    double aromatics)
        {
            _pinaNormalParaffins = normalParaffins;
            _pinaIsoParaffins = isoParaffins;
            _pinaNaphthenics = naphthenics;
            _pinaAromatics = aromatics;
            _isDirty = true;
        }

        /// <summary>
        /// The seven other boiling point properties work the same way: a changed value below the
        /// "not given" constant is stored as the constant, so any such value clears the point.
        /// </summary>
        public double AstmInitBP
        {
            set
            {
                if (value != _astmInitBP)
                {
                    // Example: setting -5 stores Constants.C102_ZEROCELSIUSINKELVIN, which the
                    // curve check then treats as a missing point.
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astmInitBP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astmInitBP = value;
                    _isDirty = true;
                }
            }
            get { return _astmInitBP; }
        }

        public double Astm10BP
        {
            set
            {
                if (value != _astm10BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm10BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm10BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm10BP; }
        }

        public double Astm30BP
        {
            set
            {
                if (value != _astm30BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm30BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm30BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm30BP; }
        }

        public double Astm50BP
        {
            set
            {
                if (value != _astm50BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm50BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm50BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm50BP; }
        }

        public double Astm70BP
        {
            set
            {
                if (value != _astm70BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm70BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm70BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm70BP; }
        }

        public double Astm90BP
        {
            set
            {
                if (value != _astm90BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm90BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm90BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm90BP; }
        }

        public double Astm95BP
        {
            set
            {
                if (value != _astm95BP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astm95BP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astm95BP = value;
                    _isDirty = true;
                }
            }
            get { return _astm95BP; }
        }

        public double AstmFinalBP
        {
            set
            {
                if (value != _astmFinalBP)
                {
                    if (value < Constants.C102_ZEROCELSIUSINKELVIN)
                        _astmFinalBP = Constants.C102_ZEROCELSIUSINKELVIN;
                    else
                        _astmFinalBP = value;
                    _isDirty = true;
                }
            }
            get { return _astmFinalBP; }
        }

        /// <summary>
        /// Goes through the property setters so clamping and dirty tracking apply to each point.
        /// </summary>
        public void SetBoilingPoints(double initBP, double a10BP, double a30BP, double a50BP, double a70BP,
                                    double a90BP, double a95BP, double finalBP)
        {
            AstmInitBP = initBP;
            Astm10BP = a10BP;
            Astm30BP = a30BP;
            Astm50BP = a50BP;
            Astm70BP = a70BP;
            Astm90BP = a90BP;
            Astm95BP = a95BP;
            AstmFinalBP = finalBP;
        }
        #endregion

        #region IO Methods

        /// <summary>
        /// Writes PINAAnalysis with a boilingPoints child followed by a composition child, the
        /// order ReadFromXml expects; each element is closed in a finally block even if an
        /// attribute write throws.
        /// </summary>
        internal void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartElement("PINAAnalysis");
            try
            {
                #region Boiling points
                writer.WriteStartElement("boilingPoints");
                try
                {
                    writer.WriteAttributeString("astmInitialBP", _astmInitBP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm10BP", _astm10BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm30BP", _astm30BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm50BP", _astm50BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm70BP", _astm70BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm90BP", _astm90BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astm95BP", _astm95BP.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("astmFinalBP", _astmFinalBP.ToString(CultureInfo.InvariantCulture));
                }
                finally
                {
                    writer.WriteEndElement();
                }
                #endregion
                #region Composition
                writer.WriteStartElement("composition");
                try
                {
                    writer.WriteAttributeString("basis", _basis.ToString());
                    writer.WriteAttributeString("normalParaffins", _pinaNormalParaffins.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("isoParaffins", _pinaIsoParaffins.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("naphthenics", _pinaNaphthenics.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("aromatics", _pinaAromatics.ToString(CultureInfo.InvariantCulture));
                    // Density is written under the attribute name specificGravity, and ReadFromXml
                    // reads it back from that same name.
                    writer.WriteAttributeString("specificGravity", _density.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("totalC4", _totalC4.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("hcRatio", _hcRatio.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("sulphurContent", _sulphurContent.ToString(CultureInfo.InvariantCulture));
                }
                finally
                {
                    writer.WriteEndElement();
                }
                #endregion
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Expects the reader on the PINAAnalysis element, or not yet started so the first Read
        /// reaches it. Fields are assigned directly, bypassing the setters' clamping and value
        /// checks.
        /// </summary>
        internal void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
                return;

            if (reader.ReadState == ReadState.Initial)
                reader.Read();

            // Steps inside PINAAnalysis, and MoveToContent skips whitespace and comments to the
            // first child element.
            reader.Read();
            reader.MoveToContent();

            #region Boiling points
            // Boiling points are read only when this first child is boilingPoints; otherwise the
            // block is skipped and the same node is tested as composition.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "boilingPoints"))
            {
                // The subtree reader limits reads to this element; after Close the outer reader is
                // left at the end of the element, so the Read below moves on to the next sibling.
                XmlReader xmlReader = reader.ReadSubtree();
                try
                {
                    xmlReader.Read();
                    _astmInitBP = double.Parse(xmlReader.GetAttribute("astmInitialBP"), CultureInfo.InvariantCulture);
                    _astm10BP = double.Parse(xmlReader.GetAttribute("astm10BP"), CultureInfo.InvariantCulture);
                    _astm30BP = double.Parse(xmlReader.GetAttribute("astm30BP"), CultureInfo.InvariantCulture);
                    _astm50BP = double.Parse(xmlReader.GetAttribute("astm50BP"), CultureInfo.InvariantCulture);
                    _astm70BP = double.Parse(xmlReader.GetAttribute("astm70BP"), CultureInfo.InvariantCulture);
                    _astm90BP = double.Parse(xmlReader.GetAttribute("astm90BP"), CultureInfo.InvariantCulture);
                    // Only the 95 % point has a default (273.15); the other boiling point
                    // attributes must be present, because double.Parse throws on a missing value.
                    _astm95BP = double.Parse(xmlReader.GetAttribute("astm95BP") ?? "273.15", CultureInfo.InvariantCulture);
                    _astmFinalBP = double.Parse(xmlReader.GetAttribute("astmFinalBP"), CultureInfo.InvariantCulture);
                }
                finally
                {
                    // The dirty flag is set even when a parse throws, and the points parsed before
                    // the failure are kept.
                    _isDirty = true;
                    xmlReader.Close();
                }
                reader.Read();
                reader.MoveToContent();
            }
            #endregion

            #region Composition
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "composition"))
            {
                XmlReader xmlReader = reader.ReadSubtree();
                try
                {
                    xmlReader.Read();
                    // ParseEnum is given PinaBasis.Mass as its fallback for the basis attribute.
                    _basis = (PinaBasis)Support.ParseEnum(typeof(PinaBasis), xmlReader.GetAttribute("basis"), PinaBasis.Mass);
                    // When the first spelling is missing, the attribute with the second spelling
                    // is used; if both are missing, double.Parse throws.
                    _pinaNormalParaffins = double.Parse(xmlReader.GetAttribute("normalParaffins") ?? xmlReader.GetAttribute("normalParafins"), CultureInfo.InvariantCulture);
                    _pinaIsoParaffins = double.Parse(xmlReader.GetAttribute("isoParaffins") ?? xmlReader.GetAttribute("isoParafins"), CultureInfo.InvariantCulture);
                    _pinaNaphthenics = double.Parse(xmlReader.GetAttribute("naphthenics"), CultureInfo.InvariantCulture);
                    _pinaAromatics = double.Parse(xmlReader.GetAttribute("aromatics"), CultureInfo.InvariantCulture);
                    // HCRatio and sulphur default to 0 when absent, while density and total C4
                    // must be present.
                    _density = double.Parse(xmlReader.GetAttribute("specificGravity"), CultureInfo.InvariantCulture);
                    _totalC4 = double.Parse(xmlReader.GetAttribute("totalC4"), CultureInfo.InvariantCulture);
                    _hcRatio = double.Parse(xmlReader.GetAttribute("hcRatio") ?? "0.0", CultureInfo.InvariantCulture);
                    _sulphurContent = double.Parse(xmlReader.GetAttribute("sulphurContent") ?? "0.0", CultureInfo.InvariantCulture);
                }
                finally
                {
                    _isDirty = true;
                    xmlReader.Close();
                }
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Returns a dictionary of component groups and weight fractions
        /// </summary>
        public Dictionary<ComponentType, double> ComponentGroups
        {
            // Builds a new dictionary on each read with only these seven keys; the four PINA
            // values go to their matching types and the other types are 0.
            get
            {
                return new Dictionary<ComponentType, double>()
                    {
                        { ComponentType.Gas, 0 },
                        { ComponentType.Paraffin, _pinaNormalParaffins },
                        { ComponentType.Isoparaffin, _pinaIsoParaffins},
                        { ComponentType.Naphthenic, _pinaNaphthenics},
                        { ComponentType.Aromatic, _pinaAromatics },
                        { ComponentType.Olefin, 0 },
                        { ComponentType.Miscellaneous, 0 }
                    };
            }
        }

        /// <summary>
        /// Copies through the public setters and methods, so clamping and value checks apply:
        /// negative total C4, H/C or sulphur and non-positive density are not copied, and values
        /// equal to the current ones leave the dirty flag alone.
        /// </summary>
        internal void CopyFrom(PinaCharacterisation pinaCharacterisation)
        {
            // Any exception, for example from a null source, is swallowed, leaving the steps
            // before it applied and the later ones skipped.
            try
            {
                this.SetBoilingPoints(pinaCharacterisation.AstmInitBP, pinaCharacterisation.Astm10BP, pinaCharacterisation.Astm30BP, pinaCharacterisation.Astm50BP,
                    pinaCharacterisation.Astm70BP, pinaCharacterisation.Astm90BP, pinaCharacterisation.Astm95BP, pinaCharacterisation.AstmFinalBP);
                this.SetComposition(pinaCharacterisation.PinaNormalParaffins, pinaCharacterisation.PinaIsoParaffins, pinaCharacterisation.PinaNaphthenics, pinaCharacterisation.PinaAromatics);
                // Reading the source Basis can itself force the source to Mass when the source is
                // not a Naphtha, and this copy then takes that value.
                this.Basis = pinaCharacterisation.Basis;
                this.TotalC4 = pinaCharacterisation.TotalC4;
                this.Density = pinaCharacterisation.Density;
                this.HCRatio = pinaCharacterisation.HCRatio;
                this.SulphurContent = pinaCharacterisation.SulphurContent;
            }
            catch { }
        }
    }
}
