using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Holds one furnace's allocation for one feed header. It starts dirty until IsDirty is set to
    /// false after a save.
    /// </summary>
    public class FeedHeaderAllocation
    {
        //FeedHeader used in the allocation
        private FeedHeader _feedHeader;

        //allocation of the feedHeader in a certain furnace
        private Double _allocation;

        // have to track dirtiness
        private bool _isDirty = true;

        public FeedHeaderAllocation(FeedHeader feedHeader, Double alloc)
        {
            this._feedHeader = feedHeader;
            this._allocation = alloc;
        }

        public FeedHeader FeedHeader
        {
            get
            {
                return this._feedHeader;
            }
        }

        /// <summary>
        /// Get and set the allocation of the FeedHeader in a furnace
        /// Location types must be norm/intermed.  
        /// allocation values in terms of base units
        /// </summary>
        public Double Allocation
        {
            get
            {
                return this._allocation;
            }
            set
            {
                if (this._allocation != value)
                {
                    this._allocation = value;
                    this._isDirty = true;
                }
            }
        }

        /// <summary>
        /// True until the FeedHeaderAllocation has been saved to the DB.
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

        internal void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            // write name and allocation
            writer.WriteStartElement("feedHeaderAllocation");
            try
            {
                writer.WriteAttributeString("feedHeader", this._feedHeader.Name);
                writer.WriteAttributeString("allocation", this._allocation.ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                writer.WriteEndElement();   // feedHeaderAllocation
            }
        }
    }

    public class FeedHeaderAllocationComparer : IComparer<FeedHeaderAllocation>
    {
        #region IComparer<FeedHeaderAllocation> Members

        /// <summary>
        /// Null sorts before non-null. Otherwise headers are ordered by name using a
        /// culture-sensitive string CompareTo, and a header with a null name would throw.
        /// </summary>
        public int Compare(FeedHeaderAllocation x, FeedHeaderAllocation y)
        {
            if (x == null)
            {
                return ((y == null) ? 0 : -1);
            }
            else if (y == null)
            {
                return 1;
            }
            return x.FeedHeader.Name.CompareTo(y.FeedHeader.Name);
        }

        #endregion
    }
}
