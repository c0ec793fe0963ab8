/*
 * Holds one weight fraction per component, in the order the component elements appear in the Spyro
 * specification read by the constructor. Callers fill the fractions from XML or from another
 * instance, then call Normalise, which scales them to sum to 100 and also works out the
 * hydrogen/carbon ratio. The dirty flag lives on each ComponentEntry, and this class only gathers
 * it or sets it on all of them. Validity checks, ignored-fraction totals and per-type group totals
 * are all computed from the current fractions each time they are read.
 */
namespace BelneLia.Ethylene.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Schema;
    using System.Globalization;

    /// <summary>
    /// Stores a full component characterisation
    /// </summary>
    public class FullCharacterisation
    {
        #region Fields
        /// <summary>
        /// Entry order is fixed by the specification file and never changes afterwards; CopyFrom
        /// pairs entries by position and relies on that order.
        /// </summary>
        private BindingList<ComponentEntry>  _composition = new BindingList<ComponentEntry> ();
        /// <summary>
        /// Only written by Normalise, and only when both the fraction total and the weighted carbon
        /// sum are positive; otherwise the last computed ratio is kept (0 before the first one).
        /// </summary>
        private double _hydrogenCarbonRatio;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new full characterisation
        /// </summary>
        public FullCharacterisation()
        {
            // Reads the first component element and then its siblings at the same depth, so
            // components nested elsewhere in the file are not picked up; if no component element
            // exists the composition stays empty.
            using (XmlReader reader = ECSupport.CreateSpyroSpecificationXmlReader())
            {
                if (reader.ReadToFollowing("component"))
                {
                    do
                    {
                        ComponentEntry entry = new ComponentEntry();
                        entry.ReadFromXml(reader);
                        _composition.Add(entry);
                    } while (reader.ReadToNextSibling("component"));
                }
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Flags if the composition has been modified since last save/edit
        /// </summary>
        public bool IsDirty
        {
            // A new entry starts dirty, so a freshly built characterisation reports dirty until
            // something sets IsDirty to false.
            get
            {
                foreach (ComponentEntry entry in Composition)
                {
                    if (entry.IsDirty)
                        return true;
                }
                return false;
            }
            // Pushes the same flag to every entry, for example false after a save.
            set
            {
                foreach (ComponentEntry entry in Composition)
                {
                    entry.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Determine if the composition is valid
        /// </summary>
        public bool IsValid
        {
            // An empty composition sums to 0 and is therefore invalid, as is one where every
            // fraction is zero.
            get
            {
                double total = 0;
                for (int i = 0; i < _composition.Count; i++)
                {
                    // Any NaN makes the whole composition invalid at once; adding it would also
                    // turn the total into NaN, and NaN > 0 is false.
                    if (Double.IsNaN(_composition[i].ComponentFraction))
                        return false;
                    total += _composition[i].ComponentFraction;
                }
                return (total > 0);
            }
        }

        /// <summary>
        /// Accessor for the component composition
        /// </summary>
        public BindingList<ComponentEntry> Composition
        {
            get { return _composition; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Pairs entries by position, so the source must list the same components in the same order
        /// and have at least as many entries, otherwise the indexer throws; a null source leaves
        /// everything unchanged.
        /// </summary>
        public void CopyFrom(FullCharacterisation source)
        {
            if (source != null)
            {
                for (int i = 0; i < _composition.Count; i++)
                {
                    _composition[i].ComponentFraction = source.Composition[i].ComponentFraction;
                }
                // The copied fractions are rescaled to 100 and the H/C ratio is recomputed for
                // this instance, since that ratio is not copied.
                Normalise();
            }
        }

        /// <summary>
        /// Writes out the feed composition to the given XmlWriter
        /// </summary>
        /// <param name="writer"></param>
        public void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
                return;

            // Every fraction is written as an attribute named after the component key on a single
            // fullAnalysis element, so each key has to be usable as an XML attribute name.
            writer.WriteStartElement("fullAnalysis");
            try
            {
                foreach (ComponentEntry entry in _composition)
                {
                    writer.WriteAttributeString(entry.Component, entry.ComponentFraction.ToString(CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                // The element is closed even when writing an attribute throws.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a full characterisation from XML (attributes of the current element)
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFromXml(XmlReader reader)
        {
            ReadFromXml(reader, true);
        }

        /// <summary>
        /// Fills every fraction from the attribute named after its key on the current element; the
        /// public overload always normalises afterwards.
        /// </summary>
        internal void ReadFromXml(XmlReader reader, bool normalise)
        {
            if (reader == null)
                return;

            // A reader that has not been read yet is moved onto its first node so GetAttribute has
            // an element to look at.
            if (reader.ReadState == ReadState.Initial)
                reader.Read();

            string attribute;

            foreach (ComponentEntry entry in _composition)
            {
                attribute = reader.GetAttribute(entry.Component);
                // A component missing from the element counts as zero, so fewer attributes than
                // components is allowed.
                if (attribute == null)
                    attribute = "0";
                // Text that does not parse as an invariant-culture number throws here, and entries
                // before it have already been overwritten.
                entry.ComponentFraction = double.Parse(attribute, CultureInfo.InvariantCulture);
            }
            if (normalise)
                Normalise();
        }

        /// <summary>
        /// Get the hydrogen/carbon ratio
        /// </summary>
        public double HydrogenCarbonRatio
        {
            get { return _hydrogenCarbonRatio; }
        }

        /// <summary>
        /// The sum of the fractions of entries not valid for the application-wide Spyro version;
        /// after Normalise this is a percentage, e.g. 2.5 means 2.5 % of the feed is ignored.
        /// </summary>
        public double PercentIgnored
        {
            get
            {
                double ignored = 0.0;

                foreach (ComponentEntry entry in Composition)
                {
                    if (!entry.IsValid(ECSupport.SpyroVersion))
                        ignored += entry.ComponentFraction;
                }
                return ignored;
            }
        }
        /// <summary>
        /// Normmalise the composition so that the sum of the component fractions is 100
        /// </summary>
        public void Normalise()
        {
            Normalise(false);
        }

        /// <summary>
        /// Normmalise the composition so that the sum of the component fractions is 100
        /// </summary>
        public void Normalise(bool removeIgnored)
        {
            // Collects the total and the mole-weighted carbon and hydrogen in one pass, then
            // scales; the ratio is computed before scaling because scaling multiplies carbon and
            // hydrogen alike and leaves their ratio unchanged.
            double total = 0;
            double hydrogen = 0;
            double carbon = 0;

            foreach (ComponentEntry entry in Composition)
            {
                // With removeIgnored, entries invalid for the current Spyro version are zeroed
                // first, so the rest are rescaled to fill 100.
                if (removeIgnored && !entry.IsValid(ECSupport.SpyroVersion))
                    entry.ComponentFraction = 0;
                total += entry.ComponentFraction;
                if ((entry.HydrogenContent >= 0) || (entry.CarbonContent >= 0))
                {
                    carbon += entry.CarbonContent * entry.ComponentFraction / entry.MolecularWeight;
                    // CO and CO2 subtract a fixed 2 or 4 per mole from the hydrogen sum instead of
                    // adding their formula hydrogen. Example: pure ethane with 6 hydrogens and 2
                    // carbons gives hydrogen 6·f/MW and carbon 2·f/MW, so the ratio is 3 whatever
                    // the weight.
                    if (entry.Component == "CO")
                        hydrogen -= 2 * entry.ComponentFraction / entry.MolecularWeight;
                    else if (entry.Component == "CO2")
                        hydrogen -= 4 * entry.ComponentFraction / entry.MolecularWeight;
                    else
                        hydrogen += entry.HydrogenContent * entry.ComponentFraction / entry.MolecularWeight;
                }
            }
            // When the total is zero or negative, fractions and ratio are left as they were.
            if (total > 0)
            {
                foreach (ComponentEntry entry in Composition)
                {
                    entry.ComponentFraction = 100.0 * entry.ComponentFraction / total;
                }
                if (carbon > 0)
                    _hydrogenCarbonRatio = hydrogen / carbon;
            }
        }

        /// <summary>
        /// Keeps the fractions of the protected types fixed and rescales only the others so that
        /// together they make 100, then calls Normalise to refresh the H/C ratio.
        /// </summary>
        public void ProtectedNormalise(ComponentType protectedComponents)
        {
            double protectedFraction = 0;
            double unprotectedFraction = 0;

            // Get the total weight fraction in both protected and unprotected regions
            foreach (ComponentEntry entry in Composition)
            {
                // An entry counts as protected when all bits of its type are present in the
                // protectedComponents flags.
                if ((protectedComponents & entry.ComponentType) == entry.ComponentType)
                    protectedFraction += entry.ComponentFraction;
                else
                    unprotectedFraction += entry.ComponentFraction;
            }

            // Now apply normalisation to the un-protected part
            if (unprotectedFraction > 0)
            {
                foreach (ComponentEntry entry in Composition)
                {
                    if ((protectedComponents & entry.ComponentType) != entry.ComponentType)
                    {
                        // Example: protected 30, unprotected 50, factor (100 − 30) / 50 = 1.4, so
                        // the unprotected entries sum to 70 and the total is 100. If unprotected
                        // is zero nothing is scaled.
                        entry.ComponentFraction = entry.ComponentFraction * (100.0 - protectedFraction) / unprotectedFraction;
                    }
                }
            }

            // and normalise on H/C
            Normalise();
        }

        /// <summary>
        /// Returns the Component entry (if any) with the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ComponentEntry GetComponentByName(string name)
        {
            // Returns the first entry whose key matches ignoring case; null or empty names and
            // unknown names give null.
            if (String.IsNullOrEmpty(name))
                return null;
            foreach (ComponentEntry entry in Composition)
            {
                // Both sides are upper-cased with the current culture, so the match follows that
                // culture's casing rules.
                if (entry.Component.ToUpper(CultureInfo.CurrentCulture) == name.ToUpper(CultureInfo.CurrentCulture))
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Returns the Component entry with the given Spyro short name (eg, C2H6 = "C2", H2S = "H2S", hydrogen = "H2")
        /// </summary>
        /// <param name="name">Spyro short name for the component to find</param>
        /// <returns></returns>
        public ComponentEntry GetComponentByShortName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            foreach (ComponentEntry entry in Composition)
            {
                // Case-sensitive, and ShortName falls back to the first four characters of the key
                // when no short name was read, so "C2H6" without a short name matches "C2H6" but
                // not "c2".
                if (entry.ShortName == name)
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Returns a dictionary of component groups and weight fractions
        /// </summary>
        public Dictionary<ComponentType, double> ComponentGroups
        {
            get
            {
                Dictionary<ComponentType, double> groups = new Dictionary<ComponentType, double>();
                // Every enum value gets a zero key up front so the += below never hits a missing
                // key, and types with no entries still show 0.
                foreach (ComponentType type in Enum.GetValues(typeof(ComponentType)))
                {
                    groups.Add(type, 0);
                }
                foreach (ComponentEntry entry in Composition)
                {
                    // Entries are added to their own type, so on a normalised composition the
                    // group values sum to 100.
                    groups[entry.ComponentType] += entry.ComponentFraction;
                }
                
                return groups;
            }
        }

        /// <summary>
        /// Returns a dictionary of component groups and weight fractions corrected for naphtha carbon distribution limits
        /// </summary>
        public Dictionary<ComponentType, double> NaphthaComponentGroups
        {
            get
            {
                Dictionary<ComponentType, double> groups = new Dictionary<ComponentType, double>();
                foreach (ComponentType type in Enum.GetValues(typeof(ComponentType)))
                {
                    groups.Add(type, 0);
                }
                // Only entries within each type's carbon-number window are counted; Gas and
                // Miscellaneous have no case and stay at 0. Example: a paraffin with 13 carbons
                // adds nothing, one with 6 adds its fraction.
                foreach (ComponentEntry entry in Composition)
                {
                    ComponentType entryType = entry.ComponentType;
                    switch (entryType)
                    {
                        case ComponentType.Paraffin:
                            if ((entry.CarbonContent >= 4) && (entry.CarbonContent <= 12))
                                groups[entryType] += entry.ComponentFraction;
                            break;
                        case ComponentType.Isoparaffin:
                            if ((entry.CarbonContent >= 5) && (entry.CarbonContent <= 12))
                                groups[entryType] += entry.ComponentFraction;
                            break;
                        case ComponentType.Naphthenic:
                        case ComponentType.Olefin:
                            if ((entry.CarbonContent >= 7) && (entry.CarbonContent <= 10))
                                groups[entryType] += entry.ComponentFraction;
                            break;
                        case ComponentType.Aromatic:
                            // Aromatics have only an upper limit, so any carbon count up to 9
                            // counts.
                            if (entry.CarbonContent <= 9)
                                groups[entryType] += entry.ComponentFraction;
                            break;
                    }
                }

                return groups;
            }
        }
        #endregion
    }
}
