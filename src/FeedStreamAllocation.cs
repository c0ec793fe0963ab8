using System;
using System.Xml;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// FeedStreamAllocation is an association class for feedstream and allocation
    /// </summary>
    public class FeedStreamAllocation
    {
        //feedstream used in the allocation
        private FeedStream _feedStream;

        //allocation of the feedstream in a certain furnace
        private Double _allocation;

        // have to track dirtiness
        private bool _isDirty = true;

        // preferred production
        private bool _isLocked;

        /// <summary>
        /// Constructor for FeedStreamAllocation; feedstream - a feedstream used in a furnace;
        /// alloc - the allocation of the feedstream in some furnace
        /// </summary>
        /// <param name="feedStream"></param>
        /// <param name="alloc"></param>
        public FeedStreamAllocation(FeedStream feedStream, Double alloc)
        {
            this._feedStream = feedStream;
            this._allocation = alloc;
        }

        public FeedStream FeedStream
        {
            get
            {
                return _feedStream;
            }
        }

        /// <summary>
        /// Get and set the allocation of the feedstream in a furnace
        /// Location types must be norm/intermed.  
        /// allocation values in terms of base units
        /// </summary>
        public Double Allocation
        {
            get
            {
                return _allocation;
            }
            set
            {
                // Setting the same value keeps the dirty flag unchanged.
                if (this._allocation != value)
                {
                    this._allocation = value;
                    // A zero or negative allocation always drops the preferred-production lock.
                    if (this._allocation <= 0)
                    {
                        _isLocked = false;
                    }
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// True until the FeedStreamAllocation has been saved to the DB.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        // preferred production 
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    _isDirty = true;
                }
            }
        }

        internal void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // write name and allocation
            writer.WriteStartElement("feedstreamAllocation");
            try
            {
                writer.WriteAttributeString("feedstream", this._feedStream.Name);
                writer.WriteAttributeString("allocation", this._allocation.ToString(CultureInfo.InvariantCulture));
                // The lock flag is written with bool.ToString, which gives True or False in any
                // culture.
                writer.WriteAttributeString("locked", this._isLocked.ToString());
            }
            finally
            {
                writer.WriteEndElement();   // feedstreamAllocation
            }
        }

    }
}
