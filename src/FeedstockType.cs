using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using BelneLia.Ethylene.Common.Properties;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Value type containing the feed type details for a feedstock.
    /// </summary>
    public class FeedstockType
    {
        /// <summary>
        /// DBSeq stays null until a value is assigned, and FileName is null for a type that was
        /// never loaded from a file.
        /// </summary>
        private int? _dbSeq = null;
        private string _name = null;
        private string _fileName = null;
        private BindingList<SRFeedstock> _feedstocks = null;

        private string _description = string.Empty;

        /// <summary>
        /// A new type starts dirty so that it counts as unsaved until the caller clears the flag
        /// after a save.
        /// </summary>
        private bool _isDirty = true;

        /// <summary>
        /// Constructs the feedstock type.
        /// </summary>
        public FeedstockType()
        {                    
        }

        /// <summary>
        /// Constructs the feedstock type.
        /// </summary>
        /// <param name="name">Name of the feedstock type.</param>
        public FeedstockType(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Database sequence number.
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
        /// Name of the feedstock type.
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
        /// Returns a string representation of the feedstock.
        /// </summary>
        /// <returns>The <see cref="FeedstockType.Name"/>.</returns>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Checks if the name is valid for a feedstock type.
        /// </summary>
        /// <remarks>
        /// <para>Valid names are not null or an empty string and do not exist in a
        /// case insensitive sense in the <see cref="ECSupport.FeedstockTypeList"/>
        /// </para>
        /// </remarks>
        /// <param name="name">Feedstock type to check.</param>
        /// <returns>True if the name of the feedstock type is valid; False otherwise.</returns>
        public bool IsValidName(string name)
        {
             if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            foreach (FeedstockType feedstockType in ECSupport.FeedstockTypeList)
            {
                // The type itself is skipped, so a type may keep its own name; the comparison uses
                // Equals, so reference identity unless Equals is overridden.
                if (!feedstockType.Equals(this))
                {
                    // The comparison ignores case under the invariant culture, so "Naphtha" and
                    // "NAPHTHA" count as duplicates.
                    if (string.Compare(feedstockType.Name, name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the name of the feedstock type is valid.
        /// </summary>
        /// <returns>True if the name of the feedstock type is valid; False otherwise.</returns>
        public bool HasValidName()
        {
            return IsValidName(_name);
        }


        /// <summary>
        /// Description.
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
        /// Full file path where the feedstock has been loaded from or null if new or created in recipe explorer.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the feedstock type is dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // The type reports dirty when any of its feedstocks is dirty, even after its own
                // flag is cleared.
                return _isDirty || FeedstocksAreDirty;
            }
            set
            {
                _isDirty = value;
                // Only clearing propagates down to the feedstocks; setting true marks the type
                // alone and leaves each feedstock flag as it was.
                if ( !value )
                {
                    FeedstocksAreDirty = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether all attached feedstocks are dirty.
        /// </summary>
        /// <remarks>
        /// Gets whether the feedstocks are dirty or sets all feedstocks' <see cref="SRFeedstock.IsDirty">IsDirty</see> with the supplied value.
        /// </remarks>
        public bool FeedstocksAreDirty
        {
            get
            {
                foreach (SRFeedstock feedstock in Feedstocks)
                {
                    if ( feedstock.IsDirty )
                    {
                        return true;
                    }
                }

                return false;
            }
            set
            {
                foreach (SRFeedstock feedstock in Feedstocks)
                {
                    feedstock.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Gets all furnace types using this feedstock type.
        /// </summary>
        public BindingList<FurnaceType> FurnaceTypes
        {
            get
            {
                // A new list is built on every read from ECSupport.FurnaceTypeList, so adding to
                // it never attaches this type to a furnace type.
                BindingList<FurnaceType> list = new BindingList<FurnaceType>();

                foreach (FurnaceType furnaceType in ECSupport.FurnaceTypeList)
                {
                    if (furnaceType.FeedstockTypesContains(this))
                    {
                        list.Add(furnaceType);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Adds the feedstock type to a furnace type.
        /// </summary>
        /// <param name="furnaceType">Furnace type to add.</param>
        public void AddFurnaceType(FurnaceType furnaceType)
        {
            if (furnaceType != null)
            {
                // The link is stored on the furnace type, and the FurnaceTypes getter reads it
                // back from there.
                furnaceType.AddFeedstockType(this);
            }
        }

        /// <summary>
        /// The collection of feedstocks for this type.
        /// </summary>
        public BindingList<SRFeedstock> Feedstocks
        {
            get
            {
                // The list is created lazily, so Feedstocks never returns null; methods that touch
                // _feedstocks directly rely on this getter having run first.
                if ( _feedstocks == null )
                {
                    _feedstocks = new BindingList<SRFeedstock>();
                }

                return _feedstocks;
            }
        }

        /// <summary>
        /// Adds a feedstock to the feedstock type.
        /// </summary>
        /// <param name="feedstock">Feedstock to add to the feedstock type.</param>
        /// <remarks>
        /// <para>Only adds feedstocks that are not already in the collection.</para>
        /// </remarks>
        public void AddFeedstock(SRFeedstock feedstock)
        {
            // Reading Feedstocks here creates _feedstocks before the Add call that uses the field
            // directly.
            if (feedstock != null && !Feedstocks.Contains(feedstock))
            {               
                _feedstocks.Add(feedstock);
                // Setting Type calls back into AddFeedstock, and the Contains check stops that
                // second call from adding the feedstock twice.
                feedstock.Type = this; 
                _isDirty = true;
            }
        }

        /// <summary>
        /// Clears all feedstocks.
        /// </summary>
        public void Clear()
        {
            // Each feedstock is detached without going through its Type setter, so nothing is
            // removed from the list while it is enumerated and none is marked for delete.
            foreach (SRFeedstock feedstock in Feedstocks)
            {
                feedstock.SetFeedstockTypeToNull();
            }
            // This uses the field, which the Feedstocks loop above has already created.
            _feedstocks.Clear();
            _isDirty = true;
        }

        /// <summary>
        /// Removes a feedstock from the feedstock type.
        /// </summary>
        /// <param name="feedstock">Feedstock to remove from the feedstock type.</param>
        /// <remarks>
        /// <para>Unsets the <see cref="SRFeedstock.Type"/> of the feedstock if present.</para>
        /// </remarks>
        public void RemoveFeedstock(SRFeedstock feedstock)
        {
            // Only a feedstock that points at this type is removed, and the list uses _feedstocks,
            // so the back reference is cleared before removal.
            if (feedstock != null && feedstock.Type == this)
            {
                feedstock.SetFeedstockTypeToNull();
                _feedstocks.Remove(feedstock);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Writes the data to the specified xml writer.
        /// </summary>
        /// <param name="writer">XML Writer to receive the data.</param>
        public void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartElement("feedstockType");
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("description", _description);

            // The try/finally makes sure the feedstockType element is closed even if writing a
            // feedstock throws.
            try
            {
                foreach (SRFeedstock feedStock in Feedstocks)
                {
                    // Feedstocks still in the list whose Type points elsewhere are skipped, so
                    // each feedstock is written only under its own type.
                    if (feedStock.Type == this)
                    {
                        feedStock.WriteToXml(writer);
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Gets the feedstock with the specified name for the feedstock type.
        /// </summary>
        /// <param name="feedstockName">Name of the feedstock.</param>
        /// <returns>The <see cref="SRFeedstock"/> for the current feedstock type matching the name if found; or null otherwise.</returns>
        internal SRFeedstock GetFeedstockByName(string feedstockName)
        {
            foreach (SRFeedstock feedstock in Feedstocks)
            {
                // This match is case sensitive and ordinal, unlike the case-insensitive check in
                // IsValidName.
                if (feedstock.Name == feedstockName)
                {
                    return feedstock;
                }
            }

            return null;
        }

        /// <summary>
        /// This passes a feedstock rename on to every furnace type that uses this feedstock type,
        /// so the stored names stay in step.
        /// </summary>
        internal void FeedstockNameChange(string oldName, string newName)
        {
            foreach (FurnaceType furnace in FurnaceTypes)
            {
                furnace.FeedstockNameChange(oldName, newName);
            }
        }
    }
}
