/*
 * Holds one furnace bank: its furnaces, feed headers, feed streams, lineups and the
 * furnace-to-header connection table. The add and remove methods keep these in step. Adding a
 * furnace or feed stream extends every lineup, and adding a furnace or header extends the
 * connection table. Removals clear the item's back-reference and drop it from the lineups and, for
 * furnaces and headers, from the connection table. IsDirty combines the bank's own flag with those
 * of its children. WriteToXml and ReadFromXml share one element order, and reading reuses existing
 * objects by position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.ComponentModel;

namespace BelneLia.Ethylene.Common
{
    public class FurnaceBank
    {
        /// <summary>
        /// Stays null until a value is set or read from a dbSeq attribute; WriteToXml leaves the
        /// attribute out while it is null.
        /// </summary>
        private Nullable<int> _dbSeq = null;
        private string _name;
        private string _description = string.Empty;
        private BindingList<SRFurnace> _furnaces;
        private BindingList<FeedStream> _feedStreams;
        private BindingList<FeedHeader> _feedHeaders;
        private BindingList<LineUp> _lineUps;
        /// <summary>
        /// Created on first access of FurnaceHeaderConnections and replaced whole by
        /// GetNewFurnaceHeaderConnection.
        /// </summary>
        private FurnaceHeaderConnection _furnaceHeaderConnection;

        private bool _isDirty = true;       // Assume edited until proven otherwise!

        public FurnaceBank()
        {
        }

        #region Save/Update Support

        /// <summary>
        /// Flag signifying that the FurnaceBank has pending changes
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Checks every furnace, feed stream, header and lineup on each read, stopping at
                // the first dirty one.
                return _isDirty || FurnacesAreDirty || FeedstreamsAreDirty || FeedHeadersAreDirty || LineupsAreDirty;
            }
            set
            {
                _isDirty = value;
                // Setting true marks only the bank's own flag; setting false also clears the flag
                // on every child, as after a save.
                if (value == false)
                {
                    FurnacesAreDirty = value;
                    FeedstreamsAreDirty = value;
                    FeedHeadersAreDirty = value;
                    LineupsAreDirty = value;
                }
            }
        }

        /// <summary>
        /// True if any furnace is dirty and false for an empty list; the setter pushes the same
        /// value to each furnace. The feed stream, header and lineup properties below follow the
        /// same pattern.
        /// </summary>
        private bool FurnacesAreDirty
        {
            get
            {
                foreach (SRFurnace furnace in Furnaces)
                {
                    if (furnace.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (SRFurnace furnace in Furnaces)
                {
                    furnace.IsDirty = value;
                }
            }
        }

        private bool FeedstreamsAreDirty
        {
            get
            {
                foreach (FeedStream feedStream in FeedStreams)
                {
                    if (feedStream.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (FeedStream feedStream in FeedStreams)
                {
                    feedStream.IsDirty = value;
                }
            }
        }

        private bool FeedHeadersAreDirty
        {
            get
            {
                foreach (FeedHeader feedHeader in FeedHeaders)
                {
                    if (feedHeader.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (FeedHeader feedHeader in FeedHeaders)
                {
                    feedHeader.IsDirty = value;
                }
            }
        }

        public bool LineupsAreDirty
        {
            get
            {
                foreach (LineUp lineUp in LineUps)
                {
                    if (lineUp.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                foreach (LineUp lineUp in LineUps)
                {
                    lineUp.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Smallint DB surrogate key for the FurnaceBank entity
        /// </summary>
        public Nullable<int> DBSeq
        {
            get
            {
                return _dbSeq;
            }
            set
            {
                // Any assignment marks the bank dirty, even one that repeats the current value.
                _dbSeq = value;
                _isDirty = true;
            }
        }
        #endregion


        #region User-Settable Properties

        /// <summary>
        /// Furnace Bank Name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Names are stored upper-cased under invariant culture, so setting north1 stores
                // NORTH1; null stays null. Any assignment marks the bank dirty.
                _name = (value == null) ? null : value.ToUpper(CultureInfo.InvariantCulture);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Rejects null or empty names, names containing any character from the list below, and
        /// names that another bank in ECSupport.FurnaceBankList already uses, compared
        /// case-insensitively. This bank is skipped so it can keep its own name. Example: North-1
        /// passes the character check, while North 1 fails on the space.
        /// </summary>
        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            char[] invalidChars = {' ', ',', '.', ':', ';', '\'', '"', '*', '?', '<', '>', '!'};
            if (name.IndexOfAny(invalidChars) >= 0)
            {
                return false;
            }

            foreach (FurnaceBank fb in ECSupport.FurnaceBankList)
            {
                if (!fb.Equals(this) && string.Compare(fb.Name, name, true, CultureInfo.InvariantCulture) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public bool HasValidName()
        {
            // Checks the stored name, which the setter has already upper-cased.
            return IsValidName(_name);
        }

        /// <summary>
        /// FurnaceBank description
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

        public BindingList<SRFurnace> Furnaces
        {
            get
            {
                // Each collection is created on first access, so callers never see null, though
                // the field itself is null until then.
                if (_furnaces == null)
                {
                    _furnaces = new BindingList<SRFurnace>();
                }
                return _furnaces;
            }
        }

        public void AddFurnace(SRFurnace furnace)
        {
            // Null and duplicates are ignored. The Furnaces getter in the condition makes sure
            // _furnaces exists before the field is used directly below.
            if (furnace != null && Furnaces.Contains(furnace) == false)
            {
                _furnaces.Add(furnace);
                furnace.FurnaceBank = this;

                // Each existing lineup and the connection table then get an entry for the new
                // furnace.
                AddFurnaceToLineUps(furnace);
                AddFurnaceToFurnaceHeaderConnection(furnace);
                _isDirty = true;
            }
        }

        public void AddFurnaceToLineUps(SRFurnace furnace)
        {
            foreach (LineUp lineUp in LineUps)
            {
                lineUp.AddFurnaceLineUp(furnace);
            }
        }

        public void AddFurnaceToFurnaceHeaderConnection(SRFurnace furnace)
        {
            FurnaceHeaderConnections.AddFurnaceHeaderInfo(furnace);
        }

        public void RemoveFurnace(SRFurnace furnace)
        {
            // Only a furnace that points back to this bank is removed. Its back-reference is
            // cleared first, then it leaves the list, every lineup and the connection table.
            if (furnace != null && furnace.FurnaceBank == this)
            {
                furnace.SetFurnaceBankToNull();
                Furnaces.Remove(furnace);
                RemoveFurnaceFromLineUp(furnace);
                RemoveFurnaceFromFurnaceHeaderConnection(furnace);
                _isDirty = true;
            }
        }

        public void RemoveFurnaceFromLineUp(SRFurnace furnace)
        {
            foreach (LineUp lineUp in LineUps)
            {
                lineUp.RemoveFurnace(furnace);
            }
        }

        public void RemoveFurnaceFromFurnaceHeaderConnection(SRFurnace furnace)
        {
            FurnaceHeaderConnections.RemoveFurnace(furnace);
        }

        public SRFurnace GetFurnaceByName(string furnaceName)
        {
            foreach (SRFurnace furnace in Furnaces)
            {
                // Matches case-insensitively under invariant culture and returns the first furnace
                // with that name, or null.
                if (string.Compare(furnace.Name, furnaceName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return furnace;
                }
            }
            return null;
        }

        public FeedStream GetFeedStreamByName(string feedStreamName)
        {
            foreach (FeedStream feedStream in FeedStreams)
            {
                if (string.Compare(feedStream.Name, feedStreamName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return feedStream;
                }
            }
            return null;
        }

        public BindingList<FeedStream> FeedStreams
        {
            get
            {
                if (_feedStreams == null)
                {
                    _feedStreams = new BindingList<FeedStream>();
                }
                return _feedStreams;
            }
        }

        public void AddFeedStream(FeedStream feedStream)
        {
            // Follows the same pattern as AddFurnace, except that feed streams are added only to
            // the lineups and not to the connection table.
            if (feedStream != null && FeedStreams.Contains(feedStream) == false)
            {
                _feedStreams.Add(feedStream);
                feedStream.FurnaceBank = this;

                AddFeedstreamToLineups(feedStream);
                _isDirty = true;
            }
        }

        public void RemoveFeedStream(FeedStream feedStream)
        {
            // Removal clears the back-reference and drops the stream from every lineup.
            if (feedStream != null && feedStream.FurnaceBank == this)
            {
                feedStream.SetFurnaceBankToNull();
                FeedStreams.Remove(feedStream);
                RemoveFeedstreamFromLineups(feedStream);
                _isDirty = true;
            }
        }

        public void RemoveFeedstreamFromLineups(FeedStream feedStream)
        {
            foreach (LineUp lineUp in LineUps)
            {
                lineUp.RemoveFeedstream(feedStream);
            }
        }

        /// <summary>
        /// Points each feed stream whose DefaultFeedHeader equals feedHeaderOld to feedHeaderNew;
        /// other streams keep their default.
        /// </summary>
        public void ReplaceDefaultHeader(FeedHeader feedHeaderOld, FeedHeader feedHeaderNew)
        {
            for (int i = 0; i < FeedStreams.Count; ++i)
            {
                if (FeedStreams[i].DefaultFeedHeader == feedHeaderOld)
                {
                    FeedStreams[i].DefaultFeedHeader = feedHeaderNew;
                }
            }
        }

        public BindingList<FeedHeader> FeedHeaders
        {
            get
            {
                if (_feedHeaders == null)
                {
                    _feedHeaders = new BindingList<FeedHeader>();
                }
                return _feedHeaders;
            }
        }

        public void AddFeedHeader(FeedHeader feedHeader)
        {
            if (feedHeader != null)
            {
                // A header already in the list is not added again or marked dirty, but
                // AddFeedHeaderToFurnaceHeaderConnection below still runs for it.
                if (FeedHeaders.Contains(feedHeader) == false)
                {
                    _feedHeaders.Add(feedHeader);
                    feedHeader.FurnaceBank = this;                    
                    _isDirty = true;
                }

                AddFeedHeaderToFurnaceHeaderConnection(feedHeader);
            }
        }

        public void RemoveFeedHeader(FeedHeader feedHeader)
        {
            if (feedHeader != null && feedHeader.FurnaceBank == this)
            {
                // The header leaves the list, every lineup and the connection table; feed streams
                // that default to it are not changed here, and ReplaceDefaultHeader exists for
                // that.
                feedHeader.SetFurnaceBankToNull();

                FeedHeaders.Remove(feedHeader);
                RemoveFeedHeaderFromLineups(feedHeader);
                RemoveFeedHeaderFromFurnaceHeaderConnection(feedHeader);

                _isDirty = true;
            }
        }

        public void RemoveFeedHeaderFromLineups(FeedHeader feedHeader)
        {
            foreach (LineUp lineUp in LineUps)
            {
                lineUp.RemoveFeedHeader(feedHeader);
            }
        }

        public void RemoveFeedHeaderFromFurnaceHeaderConnection(FeedHeader feedHeader)
        {
            FurnaceHeaderConnections.RemoveFeedHeader(feedHeader);
        }

        public FeedHeader GetFeedHeaderByXSeq(Nullable<int> feedHeaderXSeq)
        {
            // A null key returns null without scanning; otherwise the first header whose DBSeq
            // equals the key is returned.
            if (feedHeaderXSeq.HasValue)
            {
                foreach (FeedHeader header in FeedHeaders)
                {
                    if (header.DBSeq == feedHeaderXSeq)
                    {
                        return header;
                    }
                }
            }
            return null;
        }

        public FeedHeader GetFeedHeaderByName(string feedHeaderName)
        {
            // Null or empty names return null; otherwise matching is case-insensitive under
            // invariant culture.
            if (string.IsNullOrEmpty(feedHeaderName) == false)
            {
                foreach (FeedHeader header in FeedHeaders)
                {
                    if (string.Compare(header.Name, feedHeaderName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return header;
                    }
                }
            }
            return null;
        }

        public string[] GetFeedHeaderTextList()
        {
            // Names come out in list order, one per header.
            string[] names = new string[FeedHeaders.Count];
            for (int index = 0; index < FeedHeaders.Count; ++index)
            {
                names[index] = FeedHeaders[index].Name;
            }
            return names;
        }

        public BindingList<LineUp> LineUps
        {
            get
            {
                if (_lineUps == null)
                {
                    _lineUps = new BindingList<LineUp>();
                }
                return _lineUps;
            }
        }

        public LineUp AddNewLineUp()
        {
            // Creates and registers a lineup with every feed allocation at zero;
            // GenerateDefaultLineUp differs only in taking allocations from the connection table.
            LineUp lineUp = GetNewLineUp(false);
            AddLineUp(lineUp);
            return lineUp;
        }

        /// <summary>
        /// returns a new LineUp with each FurnaceLineUp allocated in the middle
        /// </summary>
        public LineUp GenerateDefaultLineUp()
        {
            LineUp lineUp = GetNewLineUp(true);
            AddLineUp(lineUp);
            return lineUp;
        }

        public void AddLineUp(LineUp lineUp)
        {
            // Adds the lineup as given and marks the bank dirty; nothing here ties the lineup's
            // furnaces or feed streams to the bank's current lists.
            LineUps.Add(lineUp);
            _isDirty = true;
        }

        /// <summary>
        /// If bInitializeUsingHeaders is true, the LineUp returned will match the current
        /// FurnaceHeaderConnections
        /// </summary>
        public LineUp GetNewLineUp(bool bInitializeUsingHeaders)
        {
            LineUp lineUp = new LineUp(this);

            string lineUpName;
            // Naming algorthim: name the new lineup with the next available name
            int compNumberToTry = LineUps.Count;
            // Tries names upward from the current lineup count plus one until IsValidName accepts
            // one. Example: with two lineups it tries L003 first, then L004 if L003 is taken. D3
            // pads to three digits, so 7 gives L007 and 1000 gives L1000.
            do
            {
                ++compNumberToTry;
                lineUpName = string.Format(CultureInfo.InvariantCulture, "L{0:D3}", compNumberToTry);
            }
            while (!lineUp.IsValidName(lineUpName, this));
            
            lineUp.Name = lineUpName;

            // for each furnace in Furnaces, create a new FurnaceLineUp and copy the operating
            // conditions from the furnace. the allocations are all initialized to zero.
            FurnaceLineUp furnaceLineUp;
            // Creates one FurnaceLineUp per furnace, in furnace order, each using its furnace's
            // default regression set.
            foreach (SRFurnace furnace in Furnaces)
            {
                furnaceLineUp = new FurnaceLineUp(furnace);
                lineUp.FurnaceLineUps.Add(furnaceLineUp);
                FurnaceHeaderInfo fhi = null;
                if (bInitializeUsingHeaders)
                {
                    fhi = FurnaceHeaderConnections.GetFurnaceHeaderInfo(furnace.Name);
                }
                furnaceLineUp.RegressionSetName = furnace.DefaultRegressionName;
                foreach (FeedStream feedStream in FeedStreams)
                {
                    // Each stream's allocation is 0 unless headers are used and the stream has a
                    // default header; in that case it takes this furnace's allocation to that
                    // header. Example: if furnace F1 has 40 on header H1 and stream S1 defaults to
                    // H1, S1 gets 40 in F1's lineup, while a stream with no default header gets 0.
                    double feedFlow = 0.0;
                    if (fhi != null && feedStream.DefaultFeedHeader != null)
                    {
                        feedFlow = fhi.GetFeedHeaderAllocObj(feedStream.DefaultFeedHeader).Allocation;
                    }
                    furnaceLineUp.SetFeedStreamAllocationValue(feedStream, feedFlow);
                }                
            }

            // assign the default header to each feedstream
            foreach (FeedStream feedStream in FeedStreams)
            {
                // Each stream is paired with its default header, which may be null.
                lineUp.AddFeedStreamHeader(feedStream, feedStream.DefaultFeedHeader);
            }

            return lineUp;
        }

        public void AddFeedstreamToLineups(FeedStream feedStream)
        {
            if (feedStream != null)
            {
                // Makes the stream point back to this bank before every lineup receives it.
                if (feedStream.FurnaceBank != this)
                {
                    feedStream.FurnaceBank = this;
                }
                foreach (LineUp lineUp in LineUps)
                {
                    lineUp.AddFeedstream(feedStream);
                }
            }
        }

        public FurnaceHeaderConnection FurnaceHeaderConnections
        {
            get
            {
                // On first access, builds a table from the current furnaces and headers with zero
                // allocations.
                if (_furnaceHeaderConnection == null)
                {
                    GetNewFurnaceHeaderConnection();
                }
                return _furnaceHeaderConnection;
            }
        }

        public void GetNewFurnaceHeaderConnection()
        {
            // Replaces any existing table, so allocations held in the old one are discarded; each
            // furnace gets one info with a zero allocation for every current header.
            _furnaceHeaderConnection = new FurnaceHeaderConnection(this);
            FurnaceHeaderInfo info;
            foreach (SRFurnace furnace in Furnaces)
            {
                info = new FurnaceHeaderInfo(furnace);
                _furnaceHeaderConnection.FurnaceHeaderInfos.Add(info);
                foreach (FeedHeader feedHeader in FeedHeaders)
                {
                    info.SetFeedHeaderAllocationValue(feedHeader, 0.0);
                }
            }
        }

        public void AddFeedHeaderToFurnaceHeaderConnection(FeedHeader feedHeader)
        {
            if(feedHeader == null)
            {
                return;
            }
            // The header's back-reference is set to this bank, if needed, before the connection
            // table adds it.
            if (feedHeader.FurnaceBank != this)
            {
                feedHeader.FurnaceBank = this;
            }
            FurnaceHeaderConnections.AddFeedHeader(feedHeader);
        }

        #endregion

        /// <summary>
        /// Writes child elements in the order ReadFromXml expects them: furnaces, feed headers,
        /// feed streams, lineups, then the connection table. The bank's dbSeq is written only when
        /// writeDbSeq is true and it has a value, and the flag is passed on to every child.
        /// </summary>
        public void WriteToXml(XmlWriter writer, bool writeDbSeq)
        {
            if (writer == null) {return;}
            writer.WriteStartElement("furnaceBank");
            try
            {
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("description", _description);
                if (_dbSeq.HasValue == true && writeDbSeq == true)
                {
                    writer.WriteAttributeString("dbSeq", _dbSeq.ToString());
                }

                foreach (SRFurnace furnace in Furnaces)
                {
                    furnace.WriteToXML(writer, writeDbSeq);
                }
                foreach (FeedHeader feedHeader in FeedHeaders)
                {
                    feedHeader.WriteToXML(writer, writeDbSeq);
                }
                foreach (FeedStream feedstream in FeedStreams)
                {
                    feedstream.WriteToXML(writer, writeDbSeq);
                }
                foreach (LineUp lineUp in LineUps)
                {
                    lineUp.WriteToXml(writer, writeDbSeq);
                }
                FurnaceHeaderConnections.WriteToXml(writer, writeDbSeq);
            }
            finally
            {
                // The finally closes furnaceBank even if a child write throws.
                writer.WriteEndElement();   // furnaceBank
            }
        }

        /// <summary>
        /// Loads the bank in place from a furnaceBank element. Existing furnaces, headers, streams
        /// and lineups are reused by position and overwritten, new ones are created for extra
        /// elements, and surplus ones are removed from the end.
        /// </summary>
        public void ReadFromXml(XmlReader reader)
        {
            if (reader == null) {return;}
            // If the reader is not already on a furnaceBank element, it scans forward; finding
            // none leaves the bank unchanged.
            if (reader.ReadState == ReadState.Initial ||
                reader.NodeType != XmlNodeType.Element ||
                reader.Name != "furnaceBank")
            {
                if (reader.ReadToFollowing("furnaceBank") == false)
                {
                    return;
                }
            }

            // Going through the setters upper-cases the name and marks the bank dirty.
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            string dbSeq = reader.GetAttribute("dbSeq");
            if (string.IsNullOrEmpty(dbSeq) == false)
            {
                // dbSeq is parsed under invariant culture and assigned to the field, so unlike the
                // DBSeq setter this does not mark the bank dirty; a missing attribute resets it to
                // null.
                _dbSeq = int.Parse(dbSeq, CultureInfo.InvariantCulture);
            }
            else
            {
                _dbSeq = null;
            }

            // need at least one furnace
            if (reader.ReadToFollowing("furnace") == false)
            {
                // Without a furnace element the read stops here, after the bank attributes,
                // leaving every collection as it was.
                return;
            }        
                
            // count is the number of furnaces before reading, and index counts the furnace
            // elements read. After the loop, furnaces beyond index are removed from the end with
            // RemoveFurnace, which also drops them from the lineups and the connection table.
            int count = Furnaces.Count;
            int index = 0;
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "furnace")
            {
                // use the next furnace
                SRFurnace srFurnace = null;
                // Element i overwrites the i-th existing furnace. Example: with three furnaces and
                // two furnace elements, the first two are reused and the third is removed; with
                // four elements, the fourth becomes a new furnace.
                if (index < count)
                {
                    srFurnace = Furnaces[index];
                }
                // if there are not enough furnaces available create a new one
                else
                {
                    srFurnace = new SRFurnace();
                }
                ++index;
                XmlReader subtree = reader.ReadSubtree();
                try
                {
                    srFurnace.ReadFromXml(subtree);
                    // add the created furnace
                    if (index > count)
                    {
                        // A new furnace is added only after ReadFromXml has filled it, so it joins
                        // the lineups and the connection table already loaded.
                        AddFurnace(srFurnace);
                    }
                }
                finally
                {
                    // Closing the subtree leaves the outer reader on this furnace's end tag, or on
                    // the element itself if it is empty. Read steps past it and MoveToContent
                    // skips whitespace to the next element.
                    subtree.Close();
                }
                reader.Read();          // close out this one
                reader.MoveToContent(); // eat any whitespace elements
            }

            // remove surplus furnaces
            for (; Furnaces.Count > index; RemoveFurnace(Furnaces[Furnaces.Count - 1])) { }

            // deal with the feed headers - they must exist before attachments reference them by name
            List<string> loopbreakers = new List<string>(new string[] { "feedstream", "lineUp" });
            // The skip to the next feedHeader runs only when the reader is on neither a feedHeader
            // nor a later section, because ReadToFollowing could otherwise jump past the
            // feedstream or lineUp elements. If the reader already sits on a later section, the
            // header loop reads nothing and every existing header is removed.
            if (reader.Name != "feedHeader" && loopbreakers.Contains(reader.Name) == false)
            {
                // have either failed to find a furnace, or peeled off the last furnace,
                // so there are no feedheaders (illegal) or a truncated set
                reader.ReadToFollowing("feedHeader");
            }

            // Headers follow the same reuse-by-position pattern, and surplus ones are removed
            // afterwards with RemoveFeedHeader, which also clears them from the lineups and the
            // connection table.
            count = FeedHeaders.Count;
            // index is reused here as the header position counter.
            index = 0;
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedHeader")
            {
                FeedHeader fh = null;
                if (index < count)
                {
                    fh = FeedHeaders[index];
                }
                else
                {
                    fh = new FeedHeader();
                }
                ++index;
                XmlReader subtree = reader.ReadSubtree();
                try
                {
                    fh.ReadFromXml(subtree);
                    // add any header that we don't have to the list
                    if (index > count)
                    {
                        // Headers are added after they are read and before the feed streams that
                        // may name them.
                        AddFeedHeader(fh);
                    }
                }
                finally
                {
                    subtree.Close();
                }
                reader.Read();          // close out this one
                reader.MoveToContent(); // eat any whitespace elements
            }

            // remove surplus headers
            for (; FeedHeaders.Count > index; RemoveFeedHeader(FeedHeaders[FeedHeaders.Count - 1])) { }

            // deal with the feedstreams - they might refer to the feedheaders
            loopbreakers.Remove("feedstream");
            // Now only a lineUp element stops the skip; if the reader is already on lineUp, the
            // feed stream loop reads nothing and every existing feed stream is removed.
            if (reader.Name != "feedstream" && loopbreakers.Contains(reader.Name) == false)
            {
                // have either failed to find a furnace, or peeled off the last furnace,
                // so there are no feedheaders (illegal) or a truncated set
                reader.ReadToFollowing("feedstream");
            }
            
            // Feed streams reuse objects by position too, and surplus ones are removed afterwards
            // with RemoveFeedStream, which also drops them from every lineup.
            count = FeedStreams.Count;
            index = 0;
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "feedstream")
            {
                FeedStream feedstream = null;
                if (index < count)
                {
                    feedstream = FeedStreams[index];
                }
                else
                {
                    feedstream = new FeedStream();
                }
                ++index;
                XmlReader subtree = reader.ReadSubtree();
                try
                {
                    // The bank is passed in, and the headers read above are already in place by
                    // this point.
                    feedstream.ReadFromXml(subtree, this);
                    // add any feedstream that we don't have to the list
                    if (index > count)
                    {
                        AddFeedStream(feedstream);
                    }
                }
                finally
                {
                    subtree.Close();
                }
                reader.Read();          // close out this one
                reader.MoveToContent(); // eat any whitespace elements
            }

            // remove surplus feedstreams
            for (; FeedStreams.Count > index; RemoveFeedStream(FeedStreams[FeedStreams.Count - 1])) { }

            // must have at least one lineup - and the firstone is expected to be the default
            if (reader.Name != "lineUp")
            {
                // Unlike the earlier sections, there is no section check here: if the reader is
                // not on a lineUp, it scans forward to the next lineUp wherever that is.
                reader.ReadToFollowing("lineUp");
            }
            
            // Surplus lineups are removed afterwards with RemoveAt directly, which, unlike the
            // other removals, leaves the bank's own dirty flag as it was.
            count = LineUps.Count;
            index = 0;
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "lineUp")
            {
                LineUp lineUp = null;
                if (index < count)
                {
                    lineUp = LineUps[index];
                }
                else
                {
                    // Each extra lineup element gets a new lineup from AddNewLineUp, which names
                    // it, gives it zero allocations for the current furnaces and streams, and
                    // registers it before ReadFromXml overwrites it.
                    lineUp = AddNewLineUp();
                }
                ++index;
                XmlReader subtree = reader.ReadSubtree();
                try
                {
                    lineUp.ReadFromXml(subtree);
                }
                finally
                {
                    subtree.Close();
                }
                reader.Read();          // close out this one
                reader.MoveToContent(); // eat any whitespace elements
            }

            // remove surplus lineups
            for (; LineUps.Count > index; LineUps.RemoveAt(LineUps.Count - 1)) { }

            // we will continue, even if we can't find a furnaceHeaderConnection
            if (reader.Name != "FurnaceHeaderConnection")
            {
                // If no FurnaceHeaderConnection element follows, the existing table is kept; this
                // element name is matched case-sensitively like the others.
                reader.ReadToFollowing("FurnaceHeaderConnection");
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "FurnaceHeaderConnection")
            {
                // A fresh table is built from the furnaces and headers just read and then filled
                // from the element.
                GetNewFurnaceHeaderConnection();

                XmlReader subtree = reader.ReadSubtree();
                try
                {
                    FurnaceHeaderConnections.ReadFromXml(subtree);
                }
                finally
                {
                    subtree.Close();
                }
                // note that we don't close this tag - as it's the last of the set
                reader.Read();          // close out this one
                reader.MoveToContent(); // eat any whitespace elements
            }
        }
    }
}
