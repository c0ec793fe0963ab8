using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A lineup stores the allocation of feedstreams to each furnace in a 
    /// furnace bank.
    /// <remarks>
    ///     This class does not inherit BusinessRulesObject, because it is managed by another BusinessRulesObject.
    ///     It does not have a BusinessRules object as a child, because it is a child of another BusinessRulesObject.
    /// </remarks>
    /// </summary>
    public class LineUp
    {
        #region instance values
        private int? _dbSeq;
        private FurnaceBank _furnaceBank;
        private string _name;
        private string _description = String.Empty;
        private LineUpType _lineUpType;
        /// <summary>
        /// New line ups start dirty so they are saved at least once.
        /// </summary>
        private bool _isDirty = true;

        private LineUpPriority _lineUpPriority;

        // This is the main structure.
        private List<FurnaceLineUp> _furnaceLineUps;
        /// <summary>
        /// Holds one entry per feed stream naming the header it is routed to in this line up.
        /// </summary>
        private List<FeedStreamHeader> _feedStreamHeaders;


        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="furnaceBank">The furnace bank to which this line up belongs.</param>
        public LineUp(FurnaceBank furnaceBank)
        {
            // The bank is fixed at construction; there is no setter, and Clone, AddFurnaceLineUp
            // and the header lookups all need it to be non-null.
            _furnaceBank = furnaceBank;
        }

        /// <summary>
        /// Indicates if this furnace lineup has changed since the last save, or initialisation.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Dirty if this object or any furnace line up or feed stream header has changed,
                // so a change to one allocation marks the whole line up for saving.
                return _isDirty || AreFurnaceLineUpsDirty() || AreFeedStreamHeadersDirty();
            }
            set
            {
                _isDirty = value;
                // Clearing is passed down so the children's changes stop counting after a save;
                // setting true only marks this object, and the children keep their own flags.
                if (!value)
                {
                    // mark all children as not dirty
                    foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
                    {
                        furnaceLineUp.IsDirty = value;
                    }
                    foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
                    {
                        feedStreamHeader.IsDirty = value;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if this lineup had made changes since the last save/init.
        /// </summary>
        private bool AreFurnaceLineUpsDirty()
        {
            foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
            {
                if (furnaceLineUp.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Indicates if this lineup has made changes since the last save/init.
        /// </summary>
        private bool AreFeedStreamHeadersDirty()
        {
            foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
            {
                if (feedStreamHeader.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }

 

        

        /// <summary>
        /// The database sequence of this lineup.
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
        /// Gets the linup's parent. FurnaceBanks own LineUps
        /// </summary>
        public FurnaceBank FurnaceBank
        {
            get { return _furnaceBank; }
        }

        /// <summary>
        /// The name of the lineup.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                _isDirty = true;
            }
        }

        /// <summary>
        ///  Type of the lineup. Stored in Database as a string. Inside this class it's mapped to the enum/int
        /// </summary>
        public LineUpType LineUpType
        {
            get
            {
                return _lineUpType;
            }
            set
            {
                // Assigning the same type does nothing, so the priority is not reset by a
                // redundant assignment.
                if (_lineUpType != value)
                {
                    // set the line up priority to the default 
                    // when the line up type is changed.
                    _lineUpType = value;
                    _isDirty = true;

                    // ByFurnace always resets the priority to MaximiseFlow; the priority setter
                    // below then refuses changes while this type is active.
                    if (_lineUpType == LineUpType.ByFurnace)
                    {
                        _lineUpPriority = LineUpPriority.MaximiseFlow;
                    }
                }
            }
        }

        /// <summary>
        ///  Priority order for feedstreams when not all can be routed.
        /// </summary>
        public LineUpPriority LineUpPriority
        {
            get
            {
                return _lineUpPriority;
            }
            set
            {
                // While the type is ByFurnace the priority is fixed, and a new value is silently
                // ignored.
                if (_lineUpType != LineUpType.ByFurnace)
                {
                    // Only a real change marks the line up dirty.
                    if (_lineUpPriority != value)
                    {
                        _lineUpPriority = value;
                        _isDirty = true;
                    }
                }
            }
        }
      
        /// <summary>
        /// Indicates if the supplied name is valid for a lineUp.
        ///   - Not blank.
        ///   - No invalid characters
        ///   - Not already in use.
        /// </summary>
        /// <param name="name">The name to be validated.</param>
        /// <param name="furnaceBank">The furnaceBank in which the name is being validated.</param>
        /// <returns>True if the name is valid.</returns>
        public bool IsValidName(string name, FurnaceBank furnaceBank)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Same rule set as feed stream and feed header names.
            if (name.IndexOfAny(new char[] { ' ', ',', '.', ':', ';', '\'', '"', '*', '?', '<', '>', '!' }) >= 0)
            {
                return false;
            }

            if (furnaceBank != null)
            {
                foreach (LineUp lineUp in furnaceBank.LineUps)
                {
                    // Skips this line up so keeping its own name is not a clash.
                    if (!lineUp.Equals(this))
                    {
                        // Unlike the stream and header names, line up names are not upper-cased
                        // when stored, so only this check ignores case.
                        if (string.Compare(lineUp.Name, name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        public bool HasValidName()
        {
            return IsValidName(_name, _furnaceBank);
        }

        /// <summary>
        /// The description of the lineup.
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
        /// Gets the FurnaceLineUp objects for this LineUp;
        /// </summary>
        public List<FurnaceLineUp> FurnaceLineUps
        {
            get
            {
                // Created on first use so callers never get null, even before any furnace has been
                // added.
                if (_furnaceLineUps == null)
                {
                    _furnaceLineUps = new List<FurnaceLineUp>();
                }
                return _furnaceLineUps;
            }
        }

        /// <summary>
        /// Gets the furnace lineup for the sepecified furnace.
        /// </summary>
        public FurnaceLineUp GetFurnaceLineUp(string furnace)
        {
            foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
            {
                // Furnace names are compared with ==, which is case-sensitive, unlike the stream
                // and header lookups.
                if (furnaceLineUp.Furnace.Name == furnace)
                {
                    return furnaceLineUp;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a furnace to the lineup.
        /// </summary>
        public void AddFurnaceLineUp(SRFurnace furnace)
        {
            // Null furnaces and furnaces already present are ignored, so each furnace has at most
            // one furnace line up.
            if (furnace != null && GetFurnaceLineUp(furnace.Name) == null)
            {
                // The new entry gets an allocation of zero for every stream currently in the bank,
                // so its rows line up with the other furnaces.
                FurnaceLineUps.Add(new FurnaceLineUp(furnace, FurnaceBank.FeedStreams));
                _isDirty = true;
            }
        }


        #region business methods
        internal void RemoveFurnace(SRFurnace furnace)
        {
            // Returns right after removing, which avoids changing the list while still enumerating
            // it; only the first match is removed.
            foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
            {
                if (furnaceLineUp.Furnace.Equals(furnace))
                {
                    FurnaceLineUps.Remove(furnaceLineUp);
                    _isDirty = true;
                    return;
                }
            }
        }

        internal void RemoveFeedstream(FeedStream feedStream)
        {
            // The stream is removed from every furnace before its header entry, so no allocation
            // is left for a stream that no longer has a header.
            foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
            {
                furnaceLineUp.RemoveFeedStreamAllocation(feedStream);
            }

            // GetFeedStreamHeaderObj creates an entry when none exists, so this call can add one
            // and then remove it, leaving the list as it was.
            RemoveFeedStreamHeader(feedStream);

              
        }

        internal void AddFeedstream(FeedStream feedStream)
        {

            // GetFeedStreamAllocObj is used to add a zero allocation for every furnace that has
            // none.
            foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
            {
                furnaceLineUp.GetFeedStreamAllocObj(feedStream);
            }

            // The stream is routed to its default header.
            AddFeedStreamHeader(feedStream, feedStream.DefaultFeedHeader);
        }

        /// <summary>
        /// When a feedheader is removed from the furnace bank, the lineup, 
        /// and furnace header info instances need to be checked to determine if 
        /// they are using that feedheader.
        /// </summary>
        /// <param name="feedHeader"></param>
        internal void RemoveFeedHeader(FeedHeader feedHeader)
        {
            // Only the header reference is cleared; the entry stays so the stream remains listed
            // with no header.
            for (int i = 0; i < FeedStreamHeaders.Count; i++)
            {
                FeedStreamHeader headerAlloc = FeedStreamHeaders[i];
                if (headerAlloc.FeedHeader != null)
                {
                    if (headerAlloc.FeedHeader.Equals(feedHeader))
                    {
                        headerAlloc.FeedHeader = null;
                    }
                }
            }
        }

        #endregion



        #region cloning
        /// <summary>
        /// Clone the lineup object.
        /// </summary>
        /// <returns></returns>
        public LineUp Clone()
        {
            // first clone the lineup btself.
            LineUp newLineUp = _furnaceBank.AddNewLineUp();
            // copy the cloned values into the newly created lineup
            newLineUp.Description = "Copy of " + _description;
            // Type is copied before priority because setting ByFurnace resets the priority and
            // then blocks changes to it.
            newLineUp.LineUpType = _lineUpType;
            newLineUp.LineUpPriority = _lineUpPriority;
            // next clone the furnace lineup
            for (int index = 0; index < FurnaceLineUps.Count; index++)
            {
                // The name is read through the getter, so an invalid name arrives as the furnace's
                // first regression set or as empty.
                newLineUp._furnaceLineUps[index].RegressionSetName = _furnaceLineUps[index].RegressionSetName;
                for (int index2 = 0; index2 < _furnaceLineUps[index].FeedStreamAllocations.Count; index2++)
                {
                    newLineUp._furnaceLineUps[index].FeedStreamAllocations[index2].Allocation = _furnaceLineUps[index].FeedStreamAllocations[index2].Allocation;
                    newLineUp._furnaceLineUps[index].FeedStreamAllocations[index2].IsLocked = _furnaceLineUps[index].FeedStreamAllocations[index2].IsLocked;
                }
            }

            // clone the feed stream header
            for (int index = 0; index < FeedStreamHeaders.Count; index++)
            {
                // The same FeedHeader instances are shared, not copied, because headers belong to
                // the bank.
                newLineUp.FeedStreamHeaders[index].FeedHeader = _feedStreamHeaders[index].FeedHeader;
            }
            return newLineUp;
        }

        #endregion


        #region XML input/output

        /// <summary>
        /// Gets the feed stream header objects for this LineUp.
        /// </summary>
        public List<FeedStreamHeader> FeedStreamHeaders
        {
            get
            {
                if (_feedStreamHeaders == null)
                {
                    _feedStreamHeaders = new List<FeedStreamHeader>();
                }
                return _feedStreamHeaders;
            }
        }

        public void AddFeedStreamHeader(FeedStream feedStream, int feedHeaderXSeq)
        {
            // An XSeq that finds no header gives a null header, which then goes through the same
            // rules as a null passed directly.
            FeedHeader fh = FurnaceBank.GetFeedHeaderByXSeq(feedHeaderXSeq);
            AddFeedStreamHeader(feedStream, fh);
        }
        public void AddFeedStreamHeader(FeedStream feedStream, FeedHeader feedHeader)
        {
            FeedStreamHeader feedStreamHeader = GetFeedStreamHeaderObj(feedStream);
            // A null argument always leaves the header null and marks the line up dirty, even when
            // the stored header was already null.
            if (feedStreamHeader.FeedHeader == null || !feedStreamHeader.FeedHeader.Equals(feedHeader))
            {
                feedStreamHeader.FeedHeader = feedHeader;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Gets a feed stream header, or if it does not exist creates one.
        /// </summary>
        /// <param name="feedStream">Used to identify the feed stream header.</param>
        /// <returns></returns>
        public FeedStreamHeader GetFeedStreamHeaderObj(FeedStream feedStream)
        {
            foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
            {
                // Match is by Equals on the stream object, not by name.
                if (feedStreamHeader.FeedStream.Equals(feedStream))
                {
                    return feedStreamHeader;
                }
            }
            // did not exit in this furnaceType,  so create a new one.
            FeedStreamHeader newHeader = new FeedStreamHeader(feedStream, feedStream.DefaultFeedHeader);
            FeedStreamHeaders.Add(newHeader);
            _isDirty = true;
            return newHeader;
        }

        /// <summary>
        /// Gets a feed stream header by feed stream name, or null if it does not exist.
        /// </summary>
        /// <param name="feedStream">The name of the feed stream.</param>
        /// <returns></returns>
        public FeedStreamHeader GetFeedStreamHeader(string feedStream)
        {
            foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
            {
                // Matched by name ignoring case; an unknown name returns null and does not create
                // an entry.
                if (string.Compare(feedStreamHeader.FeedStream.Name, feedStream, true, CultureInfo.InvariantCulture) == 0)
                {
                    return feedStreamHeader;
                }
            }
            return null;
        }

        internal void RemoveFeedStreamHeader(FeedStream feedStream)
        {
            FeedStreamHeader foundHeader = GetFeedStreamHeaderObj(feedStream);
                FeedStreamHeaders.Remove(foundHeader);
        }


        /// <summary>
        /// Returns a count of the number of active headers - distinct feed header instances used in the lineup
        /// </summary>
        /// <returns></returns>
        public int GetActiveHeaderCount()
        {
            // Counts distinct headers; for example three streams routed to headers A, A and B give
            // 2.
            return GetActiveHeaders().Count;
        }

        /// <summary>
        /// Returns a List of instances of the feed headers distinct list used in the lineup
        /// </summary>
        /// <returns></returns>
        public List<FeedHeader> GetActiveHeaders()
        {
            List<FeedHeader> activeHeaders = new List<FeedHeader>();
            foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
            {
                if (feedStreamHeader.FeedHeader != null)
                {
                    // List.Contains uses Equals, so a header used by several streams appears once.
                    if (!activeHeaders.Contains(feedStreamHeader.FeedHeader))
                    {
                        activeHeaders.Add(feedStreamHeader.FeedHeader);
                    }
                }
            }
            return activeHeaders;
        }
        #endregion


        #region XML storage
        /// <summary>
        /// Writes the current properties of the lineup to the XmlWriter.
        /// </summary>
        /// <param name="writer">Stream writer.</param>
        /// <param name="writeDBSeq">Indicates if the db-seq value is written to the stream.</param>
        public void WriteToXml(XmlWriter writer, bool writeDBSeq)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("lineUp");
            try
            {
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("description", _description);
                // Uses && here, whereas the stream and header writers use &; with bool operands
                // both give the same result.
                if (_dbSeq.HasValue && writeDBSeq)
                {
                    writer.WriteAttributeString("dbSeq", _dbSeq.ToString());
                }
                writer.WriteAttributeString("type", _lineUpType.ToString());
                writer.WriteAttributeString("priority", _lineUpPriority.ToString());

                // Furnace line ups are written before the feed stream headers, and ReadFromXml
                // reads them back in that order.
                foreach (FurnaceLineUp furnaceLineUp in FurnaceLineUps)
                {
                    furnaceLineUp.WriteToXml(writer);
                }
                foreach (FeedStreamHeader feedStreamHeader in FeedStreamHeaders)
                {
                    feedStreamHeader.WriteToXml(writer);
                }
            }
            finally
            {
                //Always need to close the element started at the beginning.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a lineup's properties from an XmlReader. If the current node is
        /// a lineUp element then properties are initialised from current node; 
        /// otherwise, properties are initialised from the next lineUp element.
        /// </summary>
        /// <param name="reader">Stream reader.</param>
        public void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }

            // find the first/start element to read from
            if (reader.ReadState == ReadState.Initial ||
                reader.NodeType != XmlNodeType.Element ||
                reader.Name != "lineUp")
            {
                if (!reader.ReadToFollowing("lineUp"))
                {
                    // cannot find a lineup.
                    return;
                }
            }

            // read from current element.
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            string dbStr = reader.GetAttribute("dbSeq");
            if (string.IsNullOrEmpty(dbStr))
            {
                _dbSeq = null;
            }
            else
            {
                _dbSeq = int.Parse(dbStr, CultureInfo.InvariantCulture);
            }

            // read and set from Strings -> Object values
            // Give default of "enum value 0"
            LineUpType = (LineUpType)Support.ParseEnum(typeof(LineUpType), reader.GetAttribute("type"), LineUpType.ByFurnace);
            LineUpPriority = (LineUpPriority)Support.ParseEnum(typeof(LineUpPriority), reader.GetAttribute("priority"), LineUpPriority.MaximiseFlow);

            // next read all the furnace lineup.
            reader.ReadToFollowing("furnaceLineUp");
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "furnaceLineUp")
            {
                // Furnaces not in this line up are skipped; only furnaces already added are filled
                // in from the file.
                FurnaceLineUp furnaceLineUp = GetFurnaceLineUp(reader.GetAttribute("furnaceName"));
                if (furnaceLineUp != null)
                {
                    // The subtree reader stops the furnace line up from reading past its own
                    // element; closing it leaves the outer reader on that element's end tag.
                    XmlReader subReader = reader.ReadSubtree();
                    try
                    {
                        furnaceLineUp.ReadFromXml(subReader);
                    }
                    finally
                    {
                        subReader.Close();
                    }
                }
                // Moves past the end tag, or past the whole element when it was not read, to the
                // next sibling so the loop can test whether another furnaceLineUp follows.
                reader.Skip();
                reader.MoveToContent();
            }

            // finally, read all the feedstream header objects.
            if (reader.Name != "feedstreamheader")
            {
                reader.ReadToFollowing("feedstreamheader");
            }
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstreamheader")
            {
                // Headers are found by stream name; streams missing from this line up are skipped.
                FeedStreamHeader feedStreamHeader = GetFeedStreamHeader(reader.GetAttribute("feedStream"));
                if (feedStreamHeader != null)
                {
                    // A header name that is unknown or empty in the file leaves the stream with
                    // whatever header GetFeedHeaderByName returns for it.
                    FeedHeader fh = FurnaceBank.GetFeedHeaderByName(reader.GetAttribute("feedHeader"));
                    feedStreamHeader.FeedHeader = fh;
                }
                // feedstreamheader elements are expected to be empty, so one Read moves to the
                // next sibling.
                reader.Read();
                reader.MoveToContent();
            }
        }

        /// <summary>
        /// Indicates if there is a valid furnace lineup with feed allocation > 0
        /// </summary>
        public Boolean IsValid()
        {
            foreach (FurnaceLineUp furnaceLineUp in this.FurnaceLineUps)
            {
                foreach (FeedStreamAllocation allocation in furnaceLineUp.FeedStreamAllocations)
                {
                    // True as soon as any furnace has a positive share of any stream; an empty
                    // line up or one with only zero allocations is invalid.
                    if (allocation.Allocation > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion


    }

}
