/*
 * Bundles the four converters of one quantity, exposed as Spyro, Display, Orion and Export. A set
 * is loaded by id from a unit element of the conversion XML, or built as an identity set. It can
 * also be derived from two sets by applying the matching UnitConverter combination to each pair of
 * converters. A derived set takes its id from the given name or from the two source ids.
 */
using System;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The UnitSet class is a group of unit converters for a particular estimation type. For
    /// example, Pressure is physical value that is estimated by Ethylene Spyro and displayed in
    /// the olefin configurator and has to be exported to the PIMS link scripts; each one of these
    /// requires a unit converter. This class deals with this issue.
    /// </summary>
    public class UnitSet
    {
        static public UnitSet FromExistingProduct(UnitSet existing, UnitSet product, string newName)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (product == null)
                throw new ArgumentNullException("product");
            // Passing a null specification skips XML loading; the converters stay null until the
            // initializer assigns them.
            return new UnitSet(null, newName)
            {
                _spyro   = UnitConverter.FromExistingProduct(existing._spyro, product._spyro),
                _display = UnitConverter.FromExistingProduct(existing._display, product._display),
                _orion   = UnitConverter.FromExistingProduct(existing._orion, product._orion),
                _export  = UnitConverter.FromExistingProduct(existing._export, product._export)
            };
        }

        static public UnitSet FromExistingProduct(UnitSet existing, UnitSet product)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (product == null)
                throw new ArgumentNullException("product");
            // The default id is the two ids concatenated, so mass and rate give massrate.
            return FromExistingProduct(existing, product, existing.Id + product.Id);
        }

        static public UnitSet FromExistingInverse(UnitSet existing, UnitSet inverse)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (inverse == null)
                throw new ArgumentNullException("inverse");
            // The default id joins the ids with Units.CombineInverseNames, so rate and duty give
            // rate/duty.
            return FromExistingInverse(existing, inverse, Units.CombineInverseNames(existing.Id, inverse.Id));
        }

        static public UnitSet FromExistingInverse(UnitSet existing, UnitSet inverse, string newName)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (inverse == null)
                throw new ArgumentNullException("inverse");
            return new UnitSet(null, newName)
            {
                _spyro   = UnitConverter.FromExistingInverse(existing._spyro, inverse._spyro),
                _display = UnitConverter.FromExistingInverse(existing._display, inverse._display),
                _orion   = UnitConverter.FromExistingInverse(existing._orion, inverse._orion),
                _export  = UnitConverter.FromExistingInverse(existing._export, inverse._export)
            };
        }

        static public UnitSet FromExistingInverseSquare(UnitSet existing, UnitSet inverseSquare)
        {
            if (existing == null)
                throw new ArgumentNullException("existing");
            if (inverseSquare == null)
                throw new ArgumentNullException("inverseSquare");
            // This factory has no overload taking a name; the id always comes from
            // CombineInverseSquaredNames, so a and b give a/b^2.
            return new UnitSet(null, Units.CombineInverseSquaredNames(existing.Id, inverseSquare.Id))
            {
                _spyro   = UnitConverter.FromExistingInverseSquare(existing._spyro, inverseSquare._spyro),
                _display = UnitConverter.FromExistingInverseSquare(existing._display, inverseSquare._display),
                _orion   = UnitConverter.FromExistingInverseSquare(existing._orion, inverseSquare._orion),
                _export  = UnitConverter.FromExistingInverseSquare(existing._export, inverseSquare._export)
            };
        }

        /// <summary>
        /// Units.GetUnitSetById matches this id without regard to case.
        /// </summary>
        private string _id;
        private UnitConverter _spyro;
        private UnitConverter _display;
        private UnitConverter _orion;
        private UnitConverter _export;

        public string Id
        {
            get { return _id; }
        }

        public UnitConverter Display
        {
            get { return _display; }
        }

        public UnitConverter Orion
        {
            get { return _orion; }
        }

        public UnitConverter Spyro
        {
            get { return _spyro; }
        }

        public UnitConverter Export
        {
            get { return _export; }
        }

        public UnitSet(string internalName)
        {
            _id = internalName;
            // Each converter maps internalName to itself with scale 1 and offset 0, so values pass
            // through unchanged.
            _spyro = new UnitConverter(internalName, internalName, 1, 0);
            _display = new UnitConverter(internalName, internalName, 1, 0);
            _orion = new UnitConverter(internalName, internalName, 1, 0);
            _export = new UnitConverter(internalName, internalName, 1, 0);
        }

        public UnitSet(XPathNavigator specification, string id)
        {
            _id = id;
            // With no specification the four converters stay null.
            if (specification != null)
            {
                // If no unit element has this id, item is null and each converter keeps its
                // identity defaults with null unit names.
                XPathNavigator item = specification.SelectSingleNode("unit[@id='" + id + "']");
                // The first three converters use the currently selected system. The export
                // converter instead looks for a fixed system id and falls back to a convert child
                // matched on id alone.
                _spyro = new UnitConverter(item, "spyro", Units.System);
                _display = new UnitConverter(item, "display", Units.System);
                _orion = new UnitConverter(item, "orion", Units.System);
                _export = new UnitConverter(item, "export", "PIMS");
            }
        }

        /// <summary>
        /// Builds the relative form of the set, named with a "#" suffix.
        /// </summary>
        public UnitSet Relative()
        {
            // The identity converters made by this constructor are replaced at once by offset-free
            // copies of this set's converters.
            return new UnitSet(_id + "#")
            {
                _spyro   = _spyro.Relative(),
                _display = _display.Relative(),
                _orion   = _orion.Relative(),
                _export  = _export.Relative()
            };
        }
    }
}
