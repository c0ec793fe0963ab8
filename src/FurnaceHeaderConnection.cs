using System;
using System.Collections.Generic;
using System.Xml;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A FurnaceHeaderConnection stores the allocation of feed headers to each furnace in a 
    /// furnace bank.
    /// <remarks>
    ///     This class does not inherit BusinessRulesObject, because it is managed by another BusinessRulesObject.
    ///     It does not have a BusinessRules object as a child, because it is a child of another BusinessRulesObject.
    /// </remarks>
    /// </summary>
    public class FurnaceHeaderConnection
    {
        private FurnaceBank _furnaceBank;
        private List<FurnaceHeaderInfo> _FurnaceHeaderInfos;
        /// <summary>
        /// Starts dirty so a new connection is saved.
        /// </summary>
        private bool _isDirty = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="furnaceBank">The furnace bank to which this line up belongs.</param>
        public FurnaceHeaderConnection(FurnaceBank furnaceBank)
        {
            _furnaceBank = furnaceBank;
        }

        /// <summary>
        /// Indicates if this furnace FurnaceHeaderInfo has changed since the last save, or initialisation.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Any furnace header info change marks the whole connection as changed.
                return _isDirty || AreFurnaceHeaderInfosDirty();
            }
            set
            {
                _isDirty = value;
                // Only clearing is passed down to the furnace header infos.
                if (!value)
                {
                    // mark all children as not dirty
                    foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
                    {
                        furnaceHeaderInfo.IsDirty = value;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if this FurnaceHeaderConnection instance has changed since the last save/init.
        /// </summary>
        private bool AreFurnaceHeaderInfosDirty()
        {
            foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
            {
                if (furnaceHeaderInfo.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the FurnaceBank parent. FurnaceBanks have FurnaceHeaderConnection.
        /// </summary>
        public FurnaceBank FurnaceBank
        {
            get { return _furnaceBank; }
        }

 

        /// <summary>
        /// Gets the FurnaceHeaderInfo objects for this FurnaceHeaderConnection;
        /// </summary>
        public List<FurnaceHeaderInfo> FurnaceHeaderInfos
        {
            get
            {
                // Created on first use so callers always get a list.
                if (_FurnaceHeaderInfos == null)
                {
                    _FurnaceHeaderInfos = new List<FurnaceHeaderInfo>();
                }
                return _FurnaceHeaderInfos;
            }
        }

        /// <summary>
        /// Gets the furnace header info for the sepecified furnace.
        /// </summary>
        public FurnaceHeaderInfo GetFurnaceHeaderInfo(string furnace)
        {
            foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
            {
                // Furnace names are matched with ==, which is case-sensitive.
                if (furnaceHeaderInfo.Furnace.Name == furnace)
                {
                    return furnaceHeaderInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a furnace to the FurnaceHeaderConnection.
        /// </summary>
        public void AddFurnaceHeaderInfo(SRFurnace furnace)
        {
            // Ignores null and furnaces already present, giving at most one info per furnace.
            if (furnace != null && GetFurnaceHeaderInfo(furnace.Name) == null)
            {
                // The new info is built from the bank's current feed headers.
                FurnaceHeaderInfos.Add(new FurnaceHeaderInfo(furnace, FurnaceBank.FeedHeaders));
                _isDirty = true;
            }
        }


        #region business methods
        internal void RemoveFurnace(SRFurnace furnace)
        {
            // Returns right after removing so the list is not changed while being enumerated; only
            // the first match is removed.
            foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
            {
                if (furnaceHeaderInfo.Furnace.Equals(furnace))
                {
                    FurnaceHeaderInfos.Remove(furnaceHeaderInfo);
                    _isDirty = true;
                    return;
                }
            }
        }


        /// <summary>
        /// Removing or adding a header here does not touch this object's dirty flag; any change
        /// shows only through the infos' own flags.
        /// </summary>
        internal void RemoveFeedHeader(FeedHeader feedHeader)
        {

            foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
            {
                furnaceHeaderInfo.RemoveFeedHeaderAllocation(feedHeader);
            }
        }

        internal void AddFeedHeader(FeedHeader feedHeader)
        {

            foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
            {
                // GetFeedHeaderAllocObj is used to create the allocation for furnaces that lack
                // one.
                furnaceHeaderInfo.GetFeedHeaderAllocObj(feedHeader);
            }
        }
        #endregion

       

        #region XML storage
        /// <summary>
        /// Writes the furnace header connections to the XmlWriter.
        /// </summary>
        /// <param name="writer">Stream writer.</param>
        /// <param name="writeDBSeq">Indicates if the db-seq value is written to the stream.</param>
        public void WriteToXml(XmlWriter writer, bool writeDBSeq)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("FurnaceHeaderConnection");
            try
            {
                foreach (FurnaceHeaderInfo furnaceHeaderInfo in FurnaceHeaderInfos)
                {
                    furnaceHeaderInfo.WriteToXml(writer);
                }
            }
            finally
            {
                //Always need to close the element started at the beginning.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the furnace header connections from an XmlReader. If the current node is
        /// a FurnaceHeaderConnection element then it is read from the current node; 
        /// otherwise, from the next FurnaceHeaderConnection element.
        /// </summary>
        /// <param name="reader">Stream reader.</param>
        public void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }

            // find the first/start element to read from
            if ((reader.ReadState == ReadState.Initial) ||
                (reader.NodeType != XmlNodeType.Element) ||
                (reader.Name != "FurnaceHeaderConnection"))
            {
                if (!reader.ReadToFollowing("FurnaceHeaderConnection"))
                {
                    // cannot find a furnace header connection.
                    return;
                }
            }

            // next read all the furnace header infos.
            reader.ReadToFollowing("FurnaceHeaderInfo");
            // The name test is case-sensitive and must match the element name FurnaceHeaderInfo
            // writes.
            while (reader.NodeType == XmlNodeType.Element && reader.Name == "FurnaceHeaderInfo")
            {
                // Infos for furnaces not in the bank are skipped; only existing entries are filled
                // in.
                FurnaceHeaderInfo furnaceHeaderInfo = GetFurnaceHeaderInfo(reader.GetAttribute("furnaceName"));
                if (furnaceHeaderInfo != null)
                {
                    // The subtree reader keeps each info from reading past its own element;
                    // closing it leaves the outer reader on the end tag.
                    XmlReader subReader = reader.ReadSubtree();
                    try
                    {
                        furnaceHeaderInfo.ReadFromXml(subReader);
                    }
                    finally
                    {
                        subReader.Close();
                    }
                }
                // Moves to the next sibling, past the whole element when it was not read, so the
                // loop can check for another FurnaceHeaderInfo.
                reader.Skip();
                reader.MoveToContent();
            }

  
        }

        /// <summary>
        /// Indicates if there is a valid furnace header info with feed header allocation > 0
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                foreach (FurnaceHeaderInfo furnaceHeaderInfo in this.FurnaceHeaderInfos)
                {
                    foreach (FeedHeaderAllocation allocation in furnaceHeaderInfo.FeedHeaderAllocations)
                    {
                        // True on the first positive allocation; no furnaces, or only zero
                        // allocations, counts as invalid.
                        if (allocation.Allocation > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        #endregion


        
    } 
}
