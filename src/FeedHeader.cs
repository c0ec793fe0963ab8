using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;


namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// This type of feed to a furnace header. This is used in line up operations to
    /// determine which furnace header to which the fee will be send. It is a set of feedstreams mixed together.
    /// </summary>
    public class FeedHeader
    {

        #region instance data
        // the member variables:
        private int? _dbSeq;
        private string _name;
        private string _description = String.Empty;
        private FurnaceBank _furnaceBank;
        /// <summary>
        /// New headers start dirty so an unsaved header is included in the next save.
        /// </summary>
        private bool _isDirty = true;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public FeedHeader()
        {
        }
        /// <summary>
        /// Indicates if this feedheader has changed since the last save, or initialisation.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            // Only this setter clears the flag; every other setter only sets it.
            set
            {
                _isDirty = value;
            }
        }
        #endregion

        /// <summary>
        /// The database sequence of this FeedHeader.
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
        /// The Name of the feed.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            // Stored upper-cased with the invariant culture, so header names match whatever the
            // casing typed.
            set
            {
                // Null is kept as null and not turned into an empty string.
                if (value == null)
                {
                    _name = null;
                }
                else
                {
                    _name = value.ToUpper(CultureInfo.InvariantCulture);
                }
                _isDirty = true;
            }
        }

        /// <summary>
        /// The description of the feed.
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
        /// Indicates if the supplied name is valid for a feedheader.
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

            // Same forbidden characters as feed stream and line up names, so the rules agree
            // across all three kinds.
            if (name.IndexOfAny(new char[] { ' ', ',', '.', ':', ';', '\'', '"', '*', '?', '<', '>', '!' }) >= 0)
            {
                return false;
            }

            // With no bank the uniqueness check is skipped and only blank and character rules
            // apply.
            if (furnaceBank != null)
            {
                foreach (FeedHeader feedHeader in furnaceBank.FeedHeaders)
                {
                    // The header's own entry is skipped, so keeping its current name is valid.
                    if (!feedHeader.Equals(this))
                    {
                        // Compared without regard to case, consistent with the upper-cased stored
                        // names.
                        if (string.Compare(feedHeader.Name, name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return false;
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Used by furnace bank during Clone when FeedHeaders are cloned
        /// NOTE: remove this feed stream from the line ups of the old feed
        /// bank. Use the add in the new feed bank to add it.
        /// </summary>
        public void SetFurnaceBankToNull()
        {
            // Only clears this side of the link; the old bank's FeedHeaders list still holds this
            // header until the caller removes it.
            _furnaceBank = null;
            _isDirty = true;

        }


        /// <summary>
        /// Sets the furnace bank property.
        /// </summary>
        /// <param name="furnaceBank"></param>
        private void SetFurnaceBank(FurnaceBank furnaceBank)
        {

            // test the existence of the value and the isEqual object test.
            if (furnaceBank != _furnaceBank)
            {
                // clear the old link.
                if (_furnaceBank != null)
                {
                    // Unlinks from the old bank first, so the header belongs to at most one bank.
                    _furnaceBank.FeedHeaders.Remove(this);
                }
                // Assigned before AddFeedHeader runs so that a call from the bank back into this
                // setter sees the same bank and stops.
                _furnaceBank = furnaceBank;
                // make the new link.
                if (_furnaceBank != null)
                {
                    _furnaceBank.AddFeedHeader(this);
                }
                _isDirty = true;
            }
        }

        /// <summary>
        /// The furnace bank of the feed header.
        /// </summary>
        public FurnaceBank FurnaceBank
        {
            get
            {

                return _furnaceBank;
            }
            set
            {
                SetFurnaceBank(value);
            }
        }

        #region XML
        /// <summary>
        /// Writes the current properties of the feed header to the XmlWriter.
        /// </summary>
        /// <param name="writer">Stream writer.</param>
        /// <param name="writeDbSeq">Indicates if the db-seq value is written to the stream.</param>
        internal void WriteToXML(XmlWriter writer, bool writeDbSeq)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("feedHeader");
            try
            {
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("description", _description);
                // & on two bools gives the same result as &&; the id is written only when it
                // exists and the caller asks for it.
                if (_dbSeq.HasValue & writeDbSeq)
                {
                    writer.WriteAttributeString("dbSeq", _dbSeq.ToString());
                }
            }
            finally
            {
                //Always need to close the element started at the beginning.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a feed header's properties from an XmlReader. If the current node's 
        /// feedheader is a feedheader then properties are initialised from current node; 
        /// otherwise, properties are initialised from the next feedheaderelement.
        /// </summary>
        /// <param name="reader">Stream reader.</param>
        internal void ReadFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }
            // A reader still in its initial state, or placed on any other node, is moved forward
            // to the next feedHeader element.
            if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element ||
                reader.Name != "feedHeader")
            {
                // If there is no feedHeader element, the header is left unchanged.
                if (!reader.ReadToFollowing("feedHeader"))
                {
                    // cannot find a feed header.
                    return;
                }
            }

            // read from current element.
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            string dbStr = reader.GetAttribute("dbSeq");
            if (string.IsNullOrEmpty(dbStr))
            {
                // Written to the field directly so loading an id does not set the dirty flag.
                _dbSeq = null;
            }
            else
            {
                // A non-integer dbSeq throws, with name and description already overwritten.
                _dbSeq = int.Parse(dbStr, CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
