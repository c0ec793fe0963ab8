/*
 * Pairs one feed stream with the feed header it draws from and tracks whether that pairing has
 * changed since it was last marked clean. It writes the pairing as a feedstreamheader element
 * whose attributes are the two names.
 */
using System.Xml;

namespace BelneLia.Ethylene.Common
{
    public class FeedStreamHeader
    {
        //feedstream used in the allocation
        private FeedStream _feedStream;

        //feedheader used in the allocation
        private FeedHeader _feedHeader;

        // have to track dirtiness
        private bool _isDirty = true;

        public FeedStreamHeader(FeedStream feedStream, FeedHeader feedHeader)
        {
            this._feedStream = feedStream;
            this._feedHeader = feedHeader;
        }

        public FeedStream FeedStream
        {
            get
            {
                return _feedStream;
            }
        }

        public FeedHeader FeedHeader
        {
            get
            {
                return _feedHeader;
            }
            set
            {
                // Assigning the header it already holds leaves IsDirty unchanged; any other value,
                // null included, marks it dirty.
                if (_feedHeader != value)
                {
                    _feedHeader = value;
                    _isDirty = true;            
                }
            }
        }

        /// <summary>
        /// True until the FeedStreamHeaderAllocation has been saved to the DB.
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
            // A null writer writes nothing and raises no error.
            if (writer == null)
            {
                return;
            }

            // write name and allocation
            writer.WriteStartElement("feedstreamheader");
            try
            {
                writer.WriteAttributeString("feedStream", this._feedStream.Name);
                // A null header is written as an empty feedHeader attribute rather than left out.
                writer.WriteAttributeString("feedHeader", this._feedHeader == null ? "" : this._feedHeader.Name);
            }
            finally
            {
                // The finally closes the element even if writing an attribute throws, so the
                // writer's element nesting stays balanced.
                writer.WriteEndElement();   // feedstreamHeader"
            }
        }
    }
}
