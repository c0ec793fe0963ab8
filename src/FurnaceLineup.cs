using System.Collections.Generic;
using System.Xml;
using BelneLia.Common.Library;
using System.Globalization;
using System.ComponentModel;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// This class stores the line up information for a Furnace. That is
    /// a list of FeedStreamAllocation(s);
    /// </summary>
    public class FurnaceLineUp
    {
        #region instance variables
        // NOTE: This stores the regressionName, not actual reference to the dataset.

        // having the a recognised object makes the implementation easier.
        private SRFurnace _furnace;
        // stores the regression set name for the furnace type.

        private string _regressionSetName = string.Empty;

        /// <summary>
        /// Created with the object so FeedStreamAllocations never returns null.
        /// </summary>
        private List<FeedStreamAllocation> _feedStreamAllocations = new List<FeedStreamAllocation>();

        // set in an internal operation
        private bool _isDirty = true;
        #endregion

        /// <summary>
        /// Contstructor.
        /// </summary>
        public FurnaceLineUp()
        {
        }

        /// <summary>
        /// Contstructor that accepts the target furnace.
        /// </summary>
        /// <param name="furnace">The furnace being modified.</param>
        public FurnaceLineUp(SRFurnace furnace)
        {
            _furnace = furnace;
        }

        /// <summary>
        /// Contstructor that accepts the target furnace.
        /// </summary>
        /// <param name="furnace">The furnace being modified.</param>
        public FurnaceLineUp(SRFurnace furnace, BindingList<FeedStream> feedStreams)
        {
            _furnace = furnace;
            // Gives this furnace one zero allocation per stream in the bank.
            foreach (FeedStream feedStream in feedStreams)
            {
                GetFeedStreamAllocObj(feedStream);
            }
        }


        /// <summary>
        /// Indicates if this furnace lineup has changed since the last save, or initialisation.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Any allocation change makes this furnace line up, and so its LineUp, dirty.
                return _isDirty || AreFeedstreamAllocationsDirty();
            }
            set
            {
                _isDirty = value;
                // Clearing is passed down to the allocations; setting true marks only this object.
                if (!value)
                {
                    // mark all children as not dirty
                    foreach (FeedStreamAllocation feedStreamAllocation in FeedStreamAllocations)
                    {
                        feedStreamAllocation.IsDirty = value;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if this furnaceLineUp has made changes since the last save/init.
        /// </summary>
        private bool AreFeedstreamAllocationsDirty()
        {
            foreach (FeedStreamAllocation feedStreamAllocation in _feedStreamAllocations)
            {
                if (feedStreamAllocation.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Gets the furnace object.
        /// </summary>
        public SRFurnace Furnace
        {
            get
            {
                return _furnace;
            }
        }

 
        public string RegressionSetName
        {
            // The getter can change the stored name: an unknown name is cleared and then replaced
            // with the first regressed set, without setting the dirty flag.
            get
            {
                // clear any invalid setting.
                if (GetRegressionSet(_regressionSetName) == null)
                {
                    _regressionSetName = "";
                }
                // if the regression name has not been set yet, then 
                // be sure to set it to the first valid regressions data object.
                if (string.IsNullOrEmpty(_regressionSetName))
                {
                    // A furnace with no type keeps an empty name; a type with no regressed sets
                    // also leaves it empty.
                    if (this.Furnace.Type != null)
                    {
                        // we are currently limited to one entry for each furnace.
                        if (this.Furnace.Type.RegressedRegressionSets.Count > 0)
                        {
                            _regressionSetName = this.Furnace.Type.RegressedRegressionSets[0].Name;
                        }
                    }
                }
                return _regressionSetName;
            }
            set
            {
                // Any string is accepted here; an invalid one is only corrected the next time the
                // getter runs.
                _regressionSetName = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Gets the current regression set object from the furnace.
        /// </summary>
        /// <returns></returns>
        public RegressionDataSet GetRegressionSet()
        {
            return GetRegressionSet(RegressionSetName);
        }

        /// <summary>
        /// Internal helper to get a regression data set.
        /// </summary>
        /// <returns></returns>
        private RegressionDataSet GetRegressionSet(string name)
        {
            // Needs a furnace; a line up made with the parameterless constructor has none and this
            // throws.
            if (_furnace.Type != null)
            {
                foreach (RegressionDataSet regressionDataSet in _furnace.Type.RegressedRegressionSets)
                {
                    // Regression set names are matched case-sensitively.
                    if (regressionDataSet.Name == name)
                    {
                        return regressionDataSet;
                    }
                }
            }
            // not found, or the type not defined.
            return null;
        }


        /// <summary>
        /// Gets the feedstream allocation object collection from this furnsce lineup.
        /// </summary>
        /// <returns></returns>
        public List<FeedStreamAllocation> FeedStreamAllocations
        {
            get
            {
                return _feedStreamAllocations;
            }
        }

        /// <summary>
        /// Gets a feed stream allocation, or if it does not exist creates one.
        /// </summary>
        /// <returns></returns>
        public FeedStreamAllocation GetFeedStreamAllocObj(FeedStream feedStream)
        {
            foreach (FeedStreamAllocation feedStreamAllocation in FeedStreamAllocations)
            {
                // Matched by stream object identity via Equals, so two streams with the same name
                // stay separate.
                if (feedStreamAllocation.FeedStream.Equals(feedStream))
                {
                    return feedStreamAllocation;
                }
            }
            // did not exit in this furnace,  so create a new one.
            FeedStreamAllocation fsa = new FeedStreamAllocation(feedStream, 0);
            FeedStreamAllocations.Add(fsa);
            _isDirty = true;
            return fsa;
        }

        /// <summary>
        /// Removes a feedstream allocation from this furnace so 
        /// ti is not available for selection.
        /// </summary>
        /// <param name="feedStream"></param>
        public void RemoveFeedStreamAllocation(FeedStream feedStream)
        {
            foreach (FeedStreamAllocation feedStreamAllocation in FeedStreamAllocations)
            {
                if (feedStreamAllocation.FeedStream.Equals(feedStream))
                {
                    // Returns straight after removing, so changing the list during enumeration
                    // never throws; only the first match is removed.
                    FeedStreamAllocations.Remove(feedStreamAllocation);
                    _isDirty = true;
                    return;
                }
            }
        }


        /// <summary>
        /// Sets a feed allocation value on a feedstream in this furnace;
        /// </summary>
        public void SetFeedStreamAllocationValue(FeedStream feedStream, double allocation)
        {
            // Creates the allocation first if the stream had none, so this never fails for a
            // stream missing from this furnace.
            GetFeedStreamAllocObj(feedStream).Allocation = allocation;
        }

        /// <summary>
        /// Indicates if the given feedstream is allocated to this furnace.
        /// </summary>
        public bool IsFeedstreamPresent(FeedStream feedStream)
        {
            foreach (FeedStreamAllocation feedStreamAllocation in FeedStreamAllocations)
            {
                if (feedStreamAllocation.FeedStream.Equals(feedStream))
                {
                    return true;
                }
            }
            return false;
        }

        #region XML input/output

        /// <summary>
        /// Writes the current feed allocation to the XmlWriter.
        /// </summary>
        /// <param name="writer">Stream writer.</param>
        internal void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("furnaceLineUp");
            try
            {
                writer.WriteAttributeString("furnaceName", _furnace.Name);
                // Written through the getter, so the saved name is always valid or empty, never a
                // stale one.
                writer.WriteAttributeString("regressionSetName", RegressionSetName);

                foreach (FeedStreamAllocation fsa in this.FeedStreamAllocations)
                {
                    fsa.WriteToXml(writer);
                }
            }
            finally
            {
                //Always need to close the element started at the beginning.
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Reads the furance line up allocation information from the supplied readwe.
        /// </summary>
        /// <param name="reader">Stream reader.</param>
        internal void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }
            if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element ||
                reader.Name != "furnaceLineUp")
            {
                if (!reader.ReadToFollowing("furnaceLineUp"))
                {
                    // cannot find a furnace lineup.
                    return;
                }
            }

            // read from current element.
            RegressionSetName = reader.GetAttribute("regressionSetName");
            // read all the line ups reader, inside this element only
            if (reader.ReadToDescendant("feedstreamAllocation"))
            {
                while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstreamAllocation")
                {
                    // get the attreibutes
                    string feedstreamName = reader.GetAttribute("feedstream");
                    // A missing allocation attribute makes double.Parse throw on null; values are
                    // always read with the invariant culture.
                    double allocation = double.Parse(reader.GetAttribute("allocation"), CultureInfo.InvariantCulture);
                    // A missing locked attribute is read as locked.
                    bool locked = bool.Parse(reader.GetAttribute("locked") ?? "True");
                    // set the value
                    foreach (FeedStreamAllocation feedStreamAllocation in FeedStreamAllocations)
                    {
                        // Allocations in the file for streams this furnace does not have are
                        // ignored.
                        if (string.Compare(feedStreamAllocation.FeedStream.Name, feedstreamName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            feedStreamAllocation.Allocation = allocation;
                            feedStreamAllocation.IsLocked = locked;
                            break;
                        }
                    }
                    // get next
                    reader.Read();
                    reader.MoveToContent();
                }
            }
        }
        #endregion


        /// <summary>
        /// Check the regression set
        /// </summary>
        internal void RefreshRegressionSet()
        {

            // set regressions of target furnace   
            if (GetRegressionSet() == null)
            {
                // if dafult reg does not exists
                if (_furnace.DefaultRegression != null)
                {
                    // The furnace's default regression name is trusted even if it is not among the
                    // type's regressed sets; the getter will clear it if it is not.
                    _regressionSetName = _furnace.DefaultRegressionName;
                    _isDirty = true;
                }
                else // set to Empty
                {
                    _regressionSetName = string.Empty;
                    _isDirty = true;
                }
            }
        }
    }

}
