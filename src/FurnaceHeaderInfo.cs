#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

#endregion

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Holds dynamic furnace header information
    /// </summary>
    public class FurnaceHeaderInfo
    {
        private SRFurnace _furnace;
        /// <summary>
        /// A new instance starts dirty, so it counts as unsaved until IsDirty is set to false.
        /// </summary>
        private bool _isDirty = true;
        /// <summary>
        /// Holds at most one allocation per feed header, since every add goes through
        /// GetFeedHeaderAllocObj.
        /// </summary>
        private List<FeedHeaderAllocation> _feedHeaderAllocations = new List<FeedHeaderAllocation>();

        #region Constructors
        /// <summary>
        /// Default Constructor 
        /// </summary>
        public FurnaceHeaderInfo()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="furnace">The underlying Furnace</param>
        public FurnaceHeaderInfo(SRFurnace furnace)
        {
            // Starts with no allocations; they are created on demand by GetFeedHeaderAllocObj.
            _furnace = furnace;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="furnace">The underlying Furnace</param>
        /// <param name="feedHeaders">List of all the feed headers</param>
        public FurnaceHeaderInfo(SRFurnace furnace, BindingList<FeedHeader> feedHeaders)
        {
            _furnace = furnace;
            // Gives every known header an allocation of 0, which also leaves the object dirty.
            foreach (FeedHeader fh in feedHeaders)
            {
                GetFeedHeaderAllocObj(fh);
            }
        }
        #endregion

        #region IsDirty
        /// <summary>
        /// Is member variables are dirty or not
        /// </summary>
        public bool IsDirty
        {
            // Dirty if this object or any allocation is dirty; an empty list adds nothing.
            get { return (_isDirty || AreFeedHeaderAllocationsDirty()); }
            set
            {
                // Setting true marks only this object; the allocations keep their own state.
                _isDirty = value;
                // If set to clean then mark all the child objects clean as well
                if (value == false)
                {
                    foreach (FeedHeaderAllocation feedHeaderAlloc in FeedHeaderAllocations)
                    {
                        feedHeaderAlloc.IsDirty = value;
                    }
                }
            }
        }

        /// <summary>
        /// Check feedheader allocation list for any member is dirty or not
        /// </summary>
        /// <returns>bool weightsDirty - true if atleast one is dirty</returns>
        private bool AreFeedHeaderAllocationsDirty()
        {
            foreach (FeedHeaderAllocation feedHeaderAlloc in FeedHeaderAllocations)
            {
                if (feedHeaderAlloc.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Furnace
        /// <summary>
        /// Gets the underlying Furnace
        /// </summary>
        public SRFurnace Furnace
        {
            get { return _furnace; }
        }
        #endregion

        #region RegressionSetName
        /// <summary>
        /// Name of the regression to be applied to this furnace
        /// </summary>
        public string RegressionSetName
        {
            get
            {
                // With no default yet, the first regressed set of the furnace type becomes the
                // default, so a getter call can change the furnace.
                if (Furnace.DefaultRegression == null)
                {
                    //Check if any regression existing under this furnace Type,
                    //If yes, assign the 1st one as default regression
                    if (Furnace.Type.RegressedRegressionSets.Count > 0)
                    {
                        Furnace.DefaultRegressionName = Furnace.Type.RegressedRegressionSets[0].Name;
                        return Furnace.Type.RegressedRegressionSets[0].Name;
                    }
                    // Empty string when the furnace type has no regressed sets.
                    return "";
                }
                return Furnace.DefaultRegressionName;
            }
            set
            {
                // An unknown or null name clears the default to null, since the lookup then finds
                // nothing.
                Furnace.DefaultRegression = GetRegressionSet(value);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Gets the default regression set object if defined
        /// </summary>
        public RegressionDataSet GetRegressionSet()
        {
            return GetRegressionSet(RegressionSetName);
        }

        /// <summary>
        /// Get the regression set object for a given name
        /// </summary>
        private RegressionDataSet GetRegressionSet(string name)
        {
            // Exact, case-sensitive name match; the first match wins.
            foreach (RegressionDataSet regSet in _furnace.Type.RegressedRegressionSets)
            {
                if (regSet.Name == name)
                {
                    return regSet;
                }
            }
            return null;
        }
        #endregion

        #region Equivalence
        /// <summary>
        /// Get/Set the equivalence for the furnace
        /// </summary>
        public double Equivalence
        {
            get { return Furnace.Equivalence; }
            set
            {
                // Stored on the furnace itself, so other views of the same furnace see the change.
                Furnace.Equivalence = value;
                _isDirty = true;
            }
        }
        #endregion

        #region FeedHeaderAllocations
        /// <summary>
        /// FeedHeaderAllocation list of child objects
        /// </summary>
        /// <returns>FeedHeaderAllocations</returns>
        public List<FeedHeaderAllocation> FeedHeaderAllocations
        {
            get
            {
                return _feedHeaderAllocations;
            }
        }

        /// <summary>
        /// Gets the feedheaderallocation object from given feedheader
        /// </summary>
        /// <param name="feedHeader"></param>
        /// <returns>FeedHeaderAllocation: If FeedHeaderAllocation object is not presnt in the list, let's create one</returns>
        public FeedHeaderAllocation GetFeedHeaderAllocObj(FeedHeader feedHeader)
        {
            // Matching uses FeedHeader.Equals, not the name, unlike ReadFromXml.
            foreach (FeedHeaderAllocation headerAlloc in FeedHeaderAllocations)
            {
                if (headerAlloc.FeedHeader.Equals(feedHeader))
                {
                    return headerAlloc;
                }
            }
            // Not found, Let's create a new one and assign it.
            FeedHeaderAllocation newHeaderAlloc = new FeedHeaderAllocation(feedHeader, 0);
            FeedHeaderAllocations.Add(newHeaderAlloc);
            _isDirty = true;

            return newHeaderAlloc;
        }

        /// <summary>
        /// Removes the feedheader allocation from the list
        /// </summary>
        /// <param name="feedHeader"></param>
        public void RemoveFeedHeaderAllocation(FeedHeader feedHeader)
        {
            foreach (FeedHeaderAllocation headerAlloc in FeedHeaderAllocations)
            {
                if (headerAlloc.FeedHeader.Equals(feedHeader))
                {
                    // Returns right after Remove, so the foreach never resumes on the changed
                    // list.
                    FeedHeaderAllocations.Remove(headerAlloc);
                    _isDirty = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the feedheader allocation value
        /// </summary>
        /// <param name="feedHeader"></param>
        public void SetFeedHeaderAllocationValue(FeedHeader feedHeader, double allocation)
        {
            // Creates the allocation at 0 first if the header has none.
            FeedHeaderAllocation headerAlloc = GetFeedHeaderAllocObj(feedHeader);
            headerAlloc.Allocation = allocation;
        }

        /// <summary>
        /// Checks whether an allocation exists for the feedheader
        /// </summary>
        /// <param name="feedHeader"></param>
        public bool IsFeedHeaderPresent(FeedHeader feedHeader)
        {
            foreach (FeedHeaderAllocation headerAlloc in FeedHeaderAllocations)
            {
                if (headerAlloc.FeedHeader.Equals(feedHeader))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region SerializeToXml

        /// <summary>
        /// Serializes this object to xml
        /// </summary>
        /// <param name="writer">Target XmlWriter</param>
        internal void WriteToXml(XmlWriter writer)
        {
            // A null writer writes nothing and throws no error.
            if (null == writer)
            {
                return;
            }
            // The finally block closes this element even if a child write throws, keeping the
            // elements balanced.
            writer.WriteStartElement("FurnaceHeaderInfo");
            try
            {
                writer.WriteAttributeString("furnaceName", _furnace.Name);
                // Reading RegressionSetName may assign a default regression to the furnace as a
                // side effect.
                writer.WriteAttributeString("regressionSetName", RegressionSetName);
                // Invariant culture so the value parses back the same on any locale.
                writer.WriteAttributeString("equivalence", Equivalence.ToString(CultureInfo.InvariantCulture));

                foreach (FeedHeaderAllocation headerAlloc in FeedHeaderAllocations)
                {
                    headerAlloc.WriteToXml(writer);
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }
        #endregion

        #region DeSerializeFromXml

        /// <summary>
        /// De-Serializes the object data from the incoming Xml
        /// </summary>
        /// <param name="reader"></param>
        internal void ReadFromXml(XmlReader reader)
        {
            // A null reader leaves the object unchanged.
            if (null == reader)
            {
                return;
            }

            // Unless already on a FurnaceHeaderInfo element, skip ahead to the next one; if none
            // is found nothing is loaded.
            if ((reader.ReadState == ReadState.Initial)
                || (reader.NodeType != XmlNodeType.Element)
                || (reader.Name != "FurnaceHeaderInfo"))
            {
                if (!reader.ReadToFollowing("FurnaceHeaderInfo"))
                {
                    return;
                }
            }

            // A missing attribute passes null, which clears the default regression.
            RegressionSetName = reader.GetAttribute("regressionSetName");
            // Throws if the equivalence attribute is missing or not a number in invariant format.
            Equivalence = Double.Parse(reader.GetAttribute("equivalence"), CultureInfo.InvariantCulture);
            // Only allocations already in the list are updated; names in the XML with no matching
            // header are ignored. They are looked for inside this element only.
            if (reader.ReadToDescendant("feedHeaderAllocation"))
            {
                // Stops at the first node that is not a feedHeaderAllocation element, such as the
                // closing tag.
                while ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "feedHeaderAllocation"))
                {
                    string feedHeaderName = reader.GetAttribute("feedHeader");
                    double alloc = Double.Parse(reader.GetAttribute("allocation"), CultureInfo.InvariantCulture);
                    foreach (FeedHeaderAllocation headerAlloc in FeedHeaderAllocations)
                    {
                        // Case-insensitive name match, so names that differ only in case map to
                        // one header.
                        if (string.Compare(headerAlloc.FeedHeader.Name, feedHeaderName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            headerAlloc.Allocation = alloc;
                            break;
                        }
                    }
                    // Read then MoveToContent moves past the element and any whitespace to the
                    // next sibling; this assumes allocation elements are empty.
                    reader.Read();
                    reader.MoveToContent();
                }
            }
        }

        #endregion
    }
}
