/*
 * Maps values between an internal and an external unit with external = internal × scale + offset,
 * and back again. A converter can be built directly, read from a unit element of the conversion
 * XML, or combined from two converters as a product, inverse or inverse square. Combined and
 * relative converters always have a zero offset. Scale and offset text that is not a plain
 * invariant number is evaluated through one Arithmetic instance that every converter shares.
 */
using System;
using System.Xml.XPath;
using System.Globalization;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The UnitConverter class represents a method to convert one unit system to another.
    /// This is usually linear in nature and has an offset and a scale.
    /// </summary>
    public class UnitConverter
    {
        /// <summary>
        /// The name of the internal, standard and engine working unit, e.g. kJ/hr, kPa, C
        /// </summary>
        private string _internal;
        /// <summary>
        /// The name of the external, display unit, e.g. Btu/hr, psi, F
        /// </summary>
        private string _external;

        /// <summary>
        /// The defaults of scale 1 and offset 0 make a converter from the parameterless constructor
        /// an identity mapping.
        /// </summary>
        private double _internalToExternalScale = 1;
        private double _internalToExternalOffset;

        static private Arithmetic _arithmetic;

        public string InternalUnit
        {
            get { return _internal; }
        }

        public string ExternalUnit
        {
            get { return _external; }
        }

        public double InternalToExternalOffset
        {
            get { return _internalToExternalOffset; }
        }

        public double InternalToExternalScale
        {
            get { return _internalToExternalScale; }
        }

        public double External(double internalValue)
        {
            // With scale 1.8 and offset 32, an internal 100 becomes 100 × 1.8 + 32 = 212.
            return internalValue * _internalToExternalScale + _internalToExternalOffset;
        }

        public double Internal(double externalValue)
        {
            // Exact inverse of External: (212 − 32) / 1.8 = 100. A scale of zero gives infinity or
            // NaN here rather than an exception.
            return (externalValue - _internalToExternalOffset) / _internalToExternalScale;
        }

        public string ExternalPretty(double internalValue)
        {
            // G5 keeps five significant digits in the current culture. The unit is appended after
            // a space only when the external name is non-empty.
            string prettyValue = External(internalValue).ToString("G5", CultureInfo.CurrentCulture);
            if (string.IsNullOrEmpty(_external))
                return prettyValue;
            return prettyValue + " " + ExternalUnit;
        }

        public override string ToString()
        {
            // Uses the invariant culture, giving for example "[b]=[a] * 1.8 + 32".
            return string.Format(CultureInfo.InvariantCulture, "[{0}]=[{1}] * {2} + {3}",
                                                                _external,
                                                                _internal,
                                                                _internalToExternalScale,
                                                                _internalToExternalOffset);
        }
        
        /// <summary>
        /// Leaves both names null with the identity scale and offset; the static factories then set
        /// fields through object initializers.
        /// </summary>
        public UnitConverter()
        {

        }

        public UnitConverter(string internalName, string externalName, double internalToExternalScale, double internalToExternalOffset)
        {
            _internal = internalName;
            _external = externalName;
            _internalToExternalScale = internalToExternalScale;
            _internalToExternalOffset = internalToExternalOffset;
        }

        static private double Parse(string value)
        {
            double determined;
            // Values are read with the invariant culture, so the decimal separator is always '.'
            // whatever the user's culture.
            if (double.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign |
                                       NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands| NumberStyles.AllowExponent,
                                       CultureInfo.InvariantCulture, 
                                       out determined))
                return determined;
            // The evaluator is created on the first fallback and reused. Equation is set before
            // Value is read, so the result belongs to this text.
            if (_arithmetic == null)
                _arithmetic = new Arithmetic();
            _arithmetic.Equation = value;
            return _arithmetic.Value;
        }

        public UnitConverter(XPathNavigator parent, string id, string system)
        {
            // Without a parent node the converter keeps its identity defaults and null unit names.
            if (parent == null)
                return;
            // A convert child matching both the target id and the system is preferred; otherwise
            // the first child with just the id is used.
            XPathNavigator convert = parent.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "convert[@id='{0}' and @system='{1}']", id, system));
            if (convert == null)
                convert = parent.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "convert[@id='{0}']", id, Units.System));
            // The internal unit comes from the parent unit element and the external unit from the
            // chosen convert child.
            _internal = parent.GetAttribute("unit", string.Empty);
            _external = convert.GetAttribute("unit", string.Empty);
            _internalToExternalScale = Parse(convert.GetAttribute("scale", string.Empty));
            _internalToExternalOffset = Parse(convert.GetAttribute("offset", string.Empty));
        }

        static public UnitConverter FromExistingProduct(UnitConverter existing, UnitConverter product)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (product == null)
                throw new ArgumentNullException("product");
            // Scales multiply and names are concatenated, so scales 2 and 3 give 6. Offsets are
            // dropped, so only pure-scale units combine exactly.
            return new UnitConverter
            {
                _external = existing.ExternalUnit + product.ExternalUnit,
                _internal = existing.InternalUnit + product.InternalUnit,
                _internalToExternalOffset = 0,
                _internalToExternalScale = existing._internalToExternalScale * product._internalToExternalScale
            };
        }

        static public UnitConverter FromExistingInverse(UnitConverter existing, UnitConverter inverse)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (inverse == null)
                throw new ArgumentNullException("inverse");
            // Scales divide, e.g. 1 / 2.2, and names are joined by Units.CombineInverseNames, so
            // kg and h give kg/h.
            return new UnitConverter
            {
                _external = Units.CombineInverseNames(existing.ExternalUnit, inverse.ExternalUnit),
                _internal = Units.CombineInverseNames(existing.InternalUnit, inverse.InternalUnit),
                _internalToExternalOffset = 0,
                _internalToExternalScale = existing._internalToExternalScale / inverse._internalToExternalScale
            };
        }

        static public UnitConverter FromExistingInverseSquare(UnitConverter existing, UnitConverter inverseSquare)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (inverseSquare == null)
                throw new ArgumentNullException("inverseSquare");
            // Divides by the square of the second scale: scales 10 and 3 give 10 / 9.
            return new UnitConverter
            {
                _external = Units.CombineInverseSquaredNames(existing.ExternalUnit, inverseSquare.ExternalUnit),
                _internal = Units.CombineInverseSquaredNames(existing.InternalUnit, inverseSquare.InternalUnit),
                _internalToExternalOffset = 0,
                _internalToExternalScale = existing._internalToExternalScale / (inverseSquare._internalToExternalScale * inverseSquare._internalToExternalScale)
            };
        }

        public UnitConverter Relative()
        {
            // Keeps the same units and scale with offset 0, for converting differences. A
            // difference of 10 maps to 18 with scale 1.8 and offset 32, not to 50.
            return new UnitConverter(_internal, _external, _internalToExternalScale, 0);
        }
    }
}
