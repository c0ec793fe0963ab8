using System.Xml;
using System.ComponentModel;
using BelneLia.Ethylene.Common;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Blend sets being an abstraction on top of <see cref="FeedstockBlends">blends</see>, grouping
    /// feedstock types with their fractional and flowrate limits.
    /// </summary>
    public class BlendSet
    {
        private string _name;
        private BindingList<BlendSetFeedType> _blendSetFeedTypes;
        private SimulationCase _simulationCase;
        private FeedstockBlends _blends;
        private FullCharacterisation _componentMaxima;

        /// <summary>
        /// Name of the blendSet, has to be unique across all blendsets
        /// in this case.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// This property corresponds to the concept 'Number of Furnaces'. The values is
        /// taken into account whenever calculating minimum and maximum flowrates.
        /// </summary>
        public int NumberOfFurnaces
        {
            // Non-positive values are ignored, so the furnace count never drops below 1 and the
            // flow products used by the feed types stay non-zero.
            get { return _numberOfFurnaces; }
            set
            {
                if (value > 0)
                    _numberOfFurnaces = value;
            }
        }

        /// <summary>
        /// MinimumFlow of the BlendSet.
        /// </summary>
        public double MinFlow
        {
            get
            {
                // A negative value means "not set": it is filled from the furnace type's minimum
                // flowrate on first read, or 0 when there is no case, and the result is kept.
                if (_minFlow < 0)
                {
                    if (_simulationCase != null)
                        _minFlow = _simulationCase.FurnaceType.MinFlowrate;
                    else
                        _minFlow = 0;
                }
                return _minFlow;
            }
            set
            {
                // The new minimum is only accepted when it does not exceed a set maximum. A
                // maximum of zero or less is seen as unset and is raised to the new minimum, so
                // min <= max still holds.
                if (value >= 0 && (value <= this._maxFlow || this._maxFlow <= 0))
                {
                    this._minFlow = value;
                    if (this._maxFlow <= 0)
                        this._maxFlow = value;
                }
            }
        }

        /// <summary>
        /// MaximumFlow of the BlendSet.
        /// </summary>
        public double MaxFlow
        {
            get
            {
                // A negative value means "not set" and is filled lazily, like MinFlow, from the
                // furnace type's maximum flowrate, or 0 without a case.
                if (_maxFlow < 0)
                {
                    if (_simulationCase != null)
                        _maxFlow = _simulationCase.FurnaceType.MaxFlowrate;
                    else
                        _maxFlow = 0;
                }
                return _maxFlow;
            }
            set
            {
                // This compares with the MinFlow getter, so an unset minimum is first taken from
                // the furnace type.
                if (value >= MinFlow)
                    _maxFlow = value;
            }
        }

        /// <summary>
        /// Sub-entities of BlendSetFeedType, having mimimum and maximum fractional
        /// as well as minimum and maximum flowraterange per furnace.
        /// </summary>
        public BindingList<BlendSetFeedType> BlendSetFeedTypes
        {
            get
            {
                if (_blendSetFeedTypes == null)
                {
                    _blendSetFeedTypes = new BindingList<BlendSetFeedType>();
                }
                return _blendSetFeedTypes;
            }
        }

        /// <summary>
        /// Property to show the case owning the blendset.
        /// </summary>
        public SimulationCase SimulationCase
        {
            get
            {
                return _simulationCase;
            }
            set
            {
                _simulationCase = value;
                if (_simulationCase != null)
                {
                    // Values of zero or less are replaced by the furnace defaults when a case is
                    // assigned. Explicit limits that were already set are kept.
                    if (_maxFlow <= 0) 
                        _maxFlow = _simulationCase.FurnaceType.MaxFlowrate;
                    if (_minFlow <= 0) 
                        _minFlow = _simulationCase.FurnaceType.MinFlowrate;
                }
            }
        }

        /// <summary>
        /// Blends, being representions of multi-species feedstock compositions.
        /// </summary>
        public FeedstockBlends Blends
        {
            get
            {
                if (_blends == null)
                    _blends = new FeedstockBlends();
                return _blends;
            }
        }

        /// <summary>
        /// Retrieves an BlendSetFeedType object that matches a given FeedstockType, or null if no object
        /// has been defined for the FeedstockType parameter. 
        /// </summary>
        /// <param name="feedType">FeedstockType to match.</param>
        /// <returns>Associated BlendSetFeedType instance or null if no interaction has been defined.</returns>
        private BlendSetFeedType GetBlendSetFeedTypeByFeedType(FeedstockType feedType)
        {
            foreach (BlendSetFeedType bsft in BlendSetFeedTypes)
            {
                if (bsft.FeedType == feedType)
                    return bsft;
            }
            return null;
        }

        /// <summary>
        /// Ensure there is a BlendSetFeedType for each FeedstockType in current Simulation Case. 
        /// </summary>
        internal void EnsureFeedTypes()
        {
            // Nothing is done without a case, because the feed types come from the case's furnace
            // type.
            if (_simulationCase != null)
            {
                bool found;
                // first create additional blend set feed types
                foreach (FeedstockType ft in _simulationCase.FurnaceType.FeedstockTypes)
                {
                    // Only feedstock types that actually contain feedstocks get an entry. Existing
                    // entries are matched by reference, so none is added twice.
                    if (ft.Feedstocks.Count > 0)
                        if (GetBlendSetFeedTypeByFeedType(ft) == null)
                        {
                            BlendSetFeedType bsft = new BlendSetFeedType();
                            bsft.FeedType = ft;
                            bsft.BlendSet = this;
                            BlendSetFeedTypes.Add(bsft);
                        }
                }
                
                // next remove excess blend set feed types
                for (int i = BlendSetFeedTypes.Count - 1; i >= 0; i--)
                {
                    found = false;
                    // Entries whose feed type now has no feedstocks stay marked not found and are
                    // removed, even when the type is still in the furnace.
                    if (BlendSetFeedTypes[i].FeedType.Feedstocks.Count > 0)
                    {
                        foreach (FeedstockType ft in _simulationCase.FurnaceType.FeedstockTypes)
                        {
                            if (BlendSetFeedTypes[i].FeedType == ft)
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    if (!found)
                        BlendSetFeedTypes.RemoveAt(i);
                }
            }

        }

        public enum BlendSetStatus
        {
            /// <summary>
            /// Blend set is deemed to be valid.
            /// </summary>
            OK,

            /// <summary>
            /// One or several FeedType's does not have their min fraction
            /// filled in correctly.
            /// </summary>
            MinSumError,

            /// <summary>
            /// One or several FeedType's does not have their max fraction
            /// filled in correctly.
            /// </summary>
            MaxSumError,

            /// <summary>
            /// BlendSet without defined feed types is not allowed.
            /// </summary>
            NoBlendSetFeedTypes,

            /// <summary>
            /// BlendSet name is not valid, the name cannot already exist
            /// in SimulationCase, and cannot be blank.
            /// </summary>
            InvalidName,

            /// <summary>
            /// A blendset is not valid if no blends have been generated
            /// (See the Blends property).
            /// </summary>
            NoBlendsGenerated
        }
        /// <summary>
        /// Signal the status of the blendset by checking each property,
        /// and make sure they conform to their valid value ranges.
        /// </summary>
        public BlendSetStatus Status
        {
            get
            {
                // The checks run in a fixed order, and the first failure is the one reported. A
                // set with several problems always reports the earliest one.
                if (string.IsNullOrEmpty(_name))
                    return BlendSetStatus.InvalidName;

                if (_simulationCase != null)
                    foreach (BlendSet bs in _simulationCase.BlendSets)
                        if (bs != this && string.Compare(bs.Name, _name) == 0)
                            return BlendSetStatus.InvalidName;

                if (_blendSetFeedTypes == null || _blendSetFeedTypes.Count == 0)
                    return BlendSetStatus.NoBlendSetFeedTypes;

                double minSum = 0, maxSum = 0;
                foreach (BlendSetFeedType bsft in _blendSetFeedTypes)
                {
                    minSum += bsft.MinEffectiveFraction;
                    maxSum += bsft.MaxEffectiveFraction;
                }

                // The minimum fractions must fit together inside 100%. For example, minimums of
                // 0.4 and 0.7 sum to 1.1 and fail.
                if (minSum < 0 || minSum > 1)
                    return BlendSetStatus.MinSumError;

                // The maxima together must be able to reach 100%. For example, maxima of 0.3 and
                // 0.5 sum to 0.8 and cannot make a full blend.
                if (maxSum < 1)
                    return BlendSetStatus.MaxSumError;

                if (_blends == null || this._blends.Blends.Count == 0)
                    return BlendSetStatus.NoBlendsGenerated;

                return BlendSetStatus.OK;
            }
        }

        /// <summary>
        /// These start at 1, -1 and -1. The -1 flows mean "take from the furnace type"; see MinFlow
        /// and MaxFlow.
        /// </summary>
        private int _numberOfFurnaces = 1;
        private double _minFlow = -1;
        private double _maxFlow = -1;

        /// <summary>
        /// Get the component maxima.
        /// </summary>
        public FullCharacterisation ComponentMaxima
        {
            get
            {
                if (_componentMaxima == null)
                {
                    _componentMaxima = new FullCharacterisation();
                    // A new maxima set starts with every component at 100, so no component is
                    // restricted until the user lowers it.
                    foreach (ComponentEntry ce in _componentMaxima.Composition)
                        ce.ComponentFraction = 100;
                }
                return _componentMaxima;
            }
        }

        /// <summary>
        /// Prepare an xml snippet from this object, saving to writer parameter.
        /// </summary>
        /// <param name="writer">XmlWriter to write to.</param>
        public void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartElement("blendSet"); // BEGIN: blendSet
            try
            {
                writer.WriteAttributeString("name", Name);
                writer.WriteAttributeString("numberOfFurnaces", _numberOfFurnaces.ToString(CultureInfo.InvariantCulture));
                // The raw fields are written, not the getters, so -1 "unset" flows stay unset when
                // the set is loaded again.
                writer.WriteAttributeString("minimumFlowrate", _minFlow.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("maximumFlowrate", _maxFlow.ToString(CultureInfo.InvariantCulture));

                writer.WriteStartElement("componentMaxima");
                try
                {
                    ComponentMaxima.WriteToXml(writer);
                }
                finally
                {
                    writer.WriteEndElement();
                }

                foreach (BlendSetFeedType bsft in BlendSetFeedTypes)
                    bsft.WriteToXml(writer);
            }
            finally
            {
                writer.WriteEndElement(); // END: blendSet
            }
        }

        /// <summary>
        /// Populate from an xml snippet in reader parameter.
        /// </summary>
        /// <param name="reader">XmlReader to read from.</param>
        public void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
                return;

            // A reader that is still unopened is advanced once so MoveToContent has a node to work
            // on.
            if (reader.ReadState == ReadState.Initial)
                reader.Read();

            reader.MoveToContent();

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "blendSet")
            {
                this._name = reader.GetAttribute("name");
                // Missing attributes fall back to the constructor defaults: 1 furnace and -1
                // flows.
                this._numberOfFurnaces = int.Parse(reader.GetAttribute("numberOfFurnaces") ?? "1", CultureInfo.InvariantCulture);
                this._minFlow = double.Parse(reader.GetAttribute("minimumFlowrate") ?? "-1", CultureInfo.InvariantCulture);
                this._maxFlow = double.Parse(reader.GetAttribute("maximumFlowrate") ?? "-1", CultureInfo.InvariantCulture);

                reader.Read();
                reader.MoveToContent();

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "componentMaxima")
                {
                    reader.Read();
                    reader.MoveToContent();

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "fullAnalysis")
                    {
                        // The subtree reader keeps the maxima parser from reading past its own
                        // element.
                        using (XmlReader sub = reader.ReadSubtree())
                        {
                            ComponentMaxima.ReadFromXml(sub, false);
                        }

                        // After the subtree, the reader is stepped past the end of fullAnalysis
                        // and then past the end of componentMaxima, landing on the first
                        // blendSetFeedType.
                        reader.Read();
                        reader.MoveToContent();
                        reader.Read();
                        reader.MoveToContent();
                    }
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "blendSetFeedType")
                {
                    do
                    {
                        string feedType = reader.GetAttribute("feedstockType");
                        // Only feed types that EnsureFeedTypes already created are filled in.
                        // Entries in the file with no matching feed type name are skipped.
                        foreach (BlendSetFeedType bsft in BlendSetFeedTypes)
                        {
                            if (string.Compare(feedType, bsft.TypeName) == 0)
                            {
                                // All four limits are cleared first, because each setter is
                                // checked against the others. Stale values could otherwise reject
                                // the values just read.
                                bsft.MinFlow = -1;
                                bsft.MaxFlow = -1;
                                bsft.MinPercent = -1;
                                bsft.MaxPercent = -1;
                                bsft.MinFlow = double.Parse(reader.GetAttribute("minimumFlow") ?? "-1", CultureInfo.InvariantCulture);
                                bsft.MaxFlow = double.Parse(reader.GetAttribute("maximumFlow") ?? "-1", CultureInfo.InvariantCulture);
                                bsft.MinPercent = double.Parse(reader.GetAttribute("minimumPercent") ?? "-1", CultureInfo.InvariantCulture);
                                bsft.MaxPercent = double.Parse(reader.GetAttribute("maximumPercent") ?? "-1", CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                    while (reader.ReadToNextSibling("blendSetFeedType"));
                }
            }
        }
    }
}
