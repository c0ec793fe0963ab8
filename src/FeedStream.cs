using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using BelneLia.Common.Library;


namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// This type of feed to a furnace. This is used in line up operations to
    /// determine which furnace to which the fee will be send.
    /// </summary>
    public class FeedStream
    {

        // the member variables:
        private int? _dbSeq;
        /// <summary>
        /// New instances start dirty so a stream that has never been saved is always picked up by
        /// the next save.
        /// </summary>
        private bool _isDirty = true;
        private string _name;
        private string _description = String.Empty;
        private FeedHeader _defaultFeedHeader;
        private FurnaceBank _furnaceBank;
        private FeedStreamType _streamType;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FeedStream()
        {
        }

        /// <summary>
        /// Indicates if this feedstream has changed since the last save, or initialisation.
        /// </summary>
        public bool IsDirty
        {
            // Reading the flag has no side effects; only the setters and the furnace bank link
            // change it.
            get
            {
                return _isDirty;
            }
            // Setting false is how a caller marks a save complete; no other code here ever clears
            // the flag.
            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// The database sequence of this feed stream.
        /// </summary>
        public int? DBSeq
        {
            get
            {
                return _dbSeq;
            }
            // Any assignment marks the stream dirty, even when the same value is set again.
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
            // Names are stored upper-cased with the invariant culture, so "naphtha" and "NAPHTHA"
            // end up identical and name lookups do not depend on the machine's culture.
            set
            {
                // A null name is kept as null rather than turned into an empty string, so later
                // checks must handle null.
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
        /// The default feed header for the feedstream.
        /// </summary>
        public FeedHeader DefaultFeedHeader
        {
            get
            {
                return _defaultFeedHeader;
            }
            set
            {
                _defaultFeedHeader = value;
                _isDirty = true;
            }
        }

        // Needed for datagridview dropdown selection form
        public string DefaultFeedHeaderByName
        {
            // Returns an empty string rather than null when no default header is set, so a grid
            // cell bound to it always has text to show.
            get
            {
                string val = "";
                if (DefaultFeedHeader != null)
                {
                    val = DefaultFeedHeader.Name;
                }
                return val;
            }
            // Needs FurnaceBank to be set first; with no bank linked this setter throws instead of
            // clearing the header.
            set
            {
                // A name that matches no header is left to GetFeedHeaderByName to resolve, and
                // whatever it returns replaces the current default.
                DefaultFeedHeader = FurnaceBank.GetFeedHeaderByName(value);
            }
        }

        /// <summary>
        /// Indicates if the supplied name is valid for a feedstream.
        ///   - Not blank.
        ///   - No invalid characters
        ///   - Not already in use.
        /// </summary>
        /// <param name="name">The name to be validated.</param>
        /// <param name="furnaceBank">The furnaceBank in which the name is being validated.</param>
        /// <returns>True if the name is valid.</returns>
        public bool IsValidName(string name, FurnaceBank furnaceBank)
        {
            // Null and empty names are rejected before the character check, which would throw on
            // null.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Any space or punctuation character from this set makes the name invalid, for example
            // "C2 FEED" fails because of the space.
            if (name.IndexOfAny(new char[] { ' ', ',', '.', ':', ';', '\'', '"', '*', '?', '<', '>', '!' }) >= 0)
            {
                return false;
            }

            // With no furnace bank only the blank and character rules apply, so a stream not yet
            // linked can pass here and still clash once it is added.
            if (furnaceBank != null)
            {
                foreach (FeedStream feedStream in furnaceBank.FeedStreams)
                {
                    // Skips this instance so renaming a stream to its own current name is not
                    // reported as a duplicate.
                    if (!feedStream.Equals(this))
                    {
                        // The comparison ignores case, matching the upper-casing done by the Name
                        // setter.
                        if (string.Compare(feedStream.Name, name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Indicates if the current Name is valid for a feedstream.
        ///   - Not blank.
        ///   - No invalid characters
        ///   - Not already in use.
        /// </summary>
        /// <returns>True if the name is valid.</returns>
        public bool HasValidName()
        {
            // Checks against the bank this stream is linked to, so an unlinked stream is only
            // checked for blank and bad characters.
            return IsValidName(_name, _furnaceBank);
        }

        /// <summary>
        /// Indicates if the supplied type is valid for a feedstream.
        ///   - not blank.
        ///   - One recycle stream for each type.
        /// </summary>
        /// <param name="typeName">The stream type to be validated.</param>
        /// <param name="furnaceBank">The furnaceBank in which the name is being validated.</param>
        /// <returns>True if the type is valid.</returns>
        public bool IsValidType(string typeName, FurnaceBank furnaceBank)
        {

            // Unlike IsValidName, a null bank fails here, so a type can only be validated once the
            // stream belongs to a bank.
            if (string.IsNullOrEmpty(typeName))
            {
                return false;
            }

            if (furnaceBank == null)
            {
                return false;
            }

            // Only the two recycle types are limited to one per bank; every other type string,
            // including unknown text, falls through as valid.
            switch (typeName)
            {
                case "Ethane recycle": // can only have one ethane recycle in fb
                    if (furnaceBank != null)
                    {
                        foreach (FeedStream feedStream in furnaceBank.FeedStreams)
                        {
                            // Excludes this stream so re-selecting the type it already has is
                            // still valid.
                            if (!feedStream.Equals(this))
                            {
                                if (feedStream.StreamType == FeedStreamType.EthaneRecycle)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
                case "Propane recycle":// can only have one propane recycle in fb
                    if (furnaceBank != null)
                    {
                        foreach (FeedStream feedStream in furnaceBank.FeedStreams)
                        {
                            if (!feedStream.Equals(this))
                            {
                                if (feedStream.StreamType == FeedStreamType.PropaneRecycle)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    break;
            }


            return true;
        }

        /// <summary>
        /// Used by furnace bank during Clone when FeedStreams are cloned
        /// NOTE: remove this feed stream from the line ups of the old feed
        /// bank. Use the add in the new feed bank to add it.
        /// </summary>
        public void SetFurnaceBankToNull()
        {
            // Drops only this side of the link: the old bank's FeedStreams list is not touched and
            // no line up is updated, so the caller must do both.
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
                    // The old link is removed before the new one is made, so the stream is never
                    // listed in two banks at once.
                    _furnaceBank.FeedStreams.Remove(this);
                }
                // The field is updated before AddFeedStream is called, so if that call sets
                // FurnaceBank back, the equality test above stops it from recursing.
                _furnaceBank = furnaceBank;
                // make the new link.
                if (_furnaceBank != null)
                {
                    _furnaceBank.AddFeedStream(this);
                }
                _isDirty = true;
            }
        }

        /// <summary>
        /// The furnace bank of the feed stream.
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

        /// <summary>
        /// The type of feed stream.
        /// </summary>
        public FeedStreamType StreamType
        {
            get
            {
                return _streamType;
            }
            set
            {
                _streamType = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// The stream type as a string. Default to Feed if the type being passed in is unknown
        /// </summary>
        public string StreamTypeText
        {
            get
            {
                switch (StreamType)
                {
                    case FeedStreamType.EthaneRecycle:
                        {
                            return "Ethane recycle";
                        }
                    case FeedStreamType.PropaneRecycle:
                        {
                            return "Propane recycle";
                        }
                    case FeedStreamType.OtherRecycle:
                        {
                            return "Other recycle";
                        }
                    case FeedStreamType.OtherFixed:
                        {
                            return "Other fixed";
                        }
                    default:
                        {
                            return "Feed";
                        }
                }
            }
            // Text that matches none of the labels, including null, is stored as Feed rather than
            // rejected.
            set
            {
                switch (value)
                {
                    case "Ethane recycle":
                        {
                            StreamType = FeedStreamType.EthaneRecycle;
                            break;
                        }
                    case "Propane recycle":
                        {
                            StreamType = FeedStreamType.PropaneRecycle;
                            break;
                        }
                    case "Other recycle":
                        {
                            StreamType = FeedStreamType.OtherRecycle;
                            break;
                        }
                    case "Other fixed":
                        {
                            StreamType = FeedStreamType.OtherFixed;
                            break;
                        }
                    default:
                        {
                            StreamType = FeedStreamType.Feed;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Order and spelling must match the labels in StreamTypeText and IsValidType; a change
        /// here breaks the conversion both ways.
        /// </summary>
        private static string[] _streamTypes = new string[] { "Feed", "Ethane recycle", "Propane recycle", "Other recycle", "Other fixed" };

        /// <summary>
        /// The string equivalents to the stream type enumerations.
        /// </summary>
        public static string[] StreamTypes
        {
            // Returns the shared array itself, so a caller that changes an element changes it for
            // every stream.
            get
            {
                return _streamTypes;
            }
        }

        #region XML input/output

        /// <summary>
        /// Writes the current properties of the feed stream to the XmlWriter.
        /// </summary>
        /// <param name="writer">Stream writer.</param>
        /// <param name="writeDbSeq">Indicates if the db-seq value is written to the stream.</param>
        internal void WriteToXML(XmlWriter writer, bool writeDbSeq)
        {
            if (writer == null)
            {
                return;
            }
            writer.WriteStartElement("feedstream");
            try
            {
                writer.WriteAttributeString("name", _name);
                writer.WriteAttributeString("description", _description);
                // Uses the non-short-circuit & operator; with two bool operands the result is the
                // same as &&.
                if (_dbSeq.HasValue & writeDbSeq)
                {
                    // Written with the culture-independent integer format so int.Parse with
                    // InvariantCulture can read it back.
                    writer.WriteAttributeString("dbSeq", _dbSeq.ToString());
                }
                // The enum member name is written, which Support.ParseEnum turns back into the
                // value on load.
                writer.WriteAttributeString("streamType", _streamType.ToString());
                //Feedheader will be null if FeedStream has StreamType of fixed feed or ethane recycle, and the feedstream is created after cloning a fb.
                writer.WriteAttributeString("defaultFeedHeader", (_defaultFeedHeader != null ? _defaultFeedHeader.Name : ""));
            }
            finally
            {
                //Always need to close the element started at the beginning.
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Reads a feed stream's properties from an XmlReader. If the current node is
        /// a feedstream element then properties are initialised from current node; 
        /// otherwise, properties are initialised from the next feedstream element.
        /// </summary>
        /// <param name="reader">Stream reader.</param>
        /// <param name="furnaceBank">Used to find the feedheader for this feedstream</param>
        internal void ReadFromXml(XmlReader reader, FurnaceBank furnaceBank)
        {
            if (reader == null)
            {
                return;
            }
            // Reads in place only when the reader already sits on a feedstream start element;
            // anything else, including a fresh reader, moves forward to the next one.
            if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element ||
                reader.Name != "feedstream")
            {
                // When no feedstream element follows, the object is left exactly as it was.
                if (!reader.ReadToFollowing("feedstream"))
                {
                    // cannot find a feed stream.
                    return;
                }
            }

            // read from current element.
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description");
            string dbStr = reader.GetAttribute("dbSeq");
            if (string.IsNullOrEmpty(dbStr))
            {
                // DBSeq is set through the field so the load does not mark the stream dirty a
                // second time.
                _dbSeq = null;
            }
            else
            {
                // A value that is not an integer throws here, after Name and Description have
                // already been changed.
                _dbSeq = int.Parse(dbStr, CultureInfo.InvariantCulture);
            }
            // A missing or unknown type attribute falls back to Feed.
            StreamType = (FeedStreamType)Support.ParseEnum(typeof(FeedStreamType), reader.GetAttribute("streamType"), FeedStreamType.Feed);

            // link the feedheader to the feedstream
            _defaultFeedHeader = furnaceBank.GetFeedHeaderByName(reader.GetAttribute("defaultFeedHeader"));
        }
        #endregion
    }
}
