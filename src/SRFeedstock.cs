using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Value type containing the feedstock details of a simulation recipe.
    /// </summary>
    public class SRFeedstock
    {
        private int? _dbSeq = null;
        private string _name = null;
        private bool _isMarkedForDelete = false;
        private FeedstockType _type = null;
        private CharacterisationType _characterisationType;
        private PinaCharacterisation _pinaAnalysis = null;
        private FullCharacterisation _fullAnalysis = null;
        private string _description = string.Empty;
        private bool _isDirty = true;
        /// <summary>
        /// Source and Reference start empty rather than null.
        /// </summary>
        private string _source = "";
        private string _reference = "";

        /// <summary>
        /// Constructs a new feedstock.
        /// </summary>
        public SRFeedstock()
        {            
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
                // Unlike the other setters, changing DBSeq does not mark the feedstock dirty.
                _dbSeq = value;
            }
        }

        /// <summary>
        /// Feedstock name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (value != _name)
                {
                    // A rename is passed on through the feedstock type to the furnace types that
                    // use it, so their stored names stay in step.
                    ChangeName(value);
                }
            }
        }

        private void ChangeName(string newName)
        {
            string oldName = _name;
            _name = newName;

            _isDirty = true;
            if (_type != null)
            {
                _type.FeedstockNameChange(oldName, newName);
            }
        }

        /// <summary>
        /// Checks if the name is valid for a feedstock.
        /// </summary>
        /// <remarks>
        /// <para>Valid names are not null or an empty string and do not exist in the <see cref="ECSupport.FeedstockTypeList"/>.
        /// The feedstocks of every feedstock type are checked so that each feedstock name is unique.
        /// </para>
        /// </remarks>
        /// <param name="name">Name of feedstock to check.</param>
        /// <returns>True if the name of the feedstock is valid; False otherwise.</returns>
        public bool IsValidName(string name)
        {
             if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Feedstock names must be unique across every feedstock type, ignoring case; this
            // feedstock itself is skipped.
            foreach (FeedstockType feedstockType in ECSupport.FeedstockTypeList)
            {
                foreach (SRFeedstock feedstock in feedstockType.Feedstocks)
                {
                    if (!feedstock.Equals(this))
                    {
                        if (string.Compare(feedstock.Name, name, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the name of the feedstock is valid.
        /// </summary>
        /// <returns>True if the name of the feedstock is valid; False otherwise.</returns>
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
        /// Gets or sets whether the simulation recipe feedstock is dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Reading IsDirty creates both analysis objects if they do not exist yet.
                return _isDirty || PinaAnalysis.IsDirty || FullAnalysis.IsDirty;
            }
            set
            {
                _isDirty = value;
                // Only clearing propagates down to the two analyses; setting true marks the
                // feedstock alone.
                if ( !value )
                {
                    PinaAnalysis.IsDirty = value;
                    FullAnalysis.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the simulation recipe feedstock is marked for delete.
        /// </summary>
        public bool IsMarkedForDelete
        {
            get
            {
                return _isMarkedForDelete;
            }
            set
            {
                _isMarkedForDelete = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Sets the <see cref="Type"/> to null without checking the <see cref="FeedstockType"/>."
        /// </summary>
        public void SetFeedstockTypeToNull()
        {
            _type = null;
            _isDirty = true;
        }

        private void SetFeedstockType(FeedstockType type)
        {
            // Assigning the same type again does nothing, so the feedstock is not marked for
            // delete.
            if (!object.ReferenceEquals(type, _type))
            {
                if (_type != null)
                {
                    // Moving away from an existing type marks the feedstock for delete, so that
                    // the old entry is removed at save time.
                    _type.RemoveFeedstock(this);
                    IsMarkedForDelete = true;
                }

                // _type is set before AddFeedstock, so the Type = this call back from AddFeedstock
                // sees the same instance and stops.
                _type = type;

                if (_type != null)
                {
                    _type.AddFeedstock(this);
                }

                _isDirty = true;
            }
        }

        /// <summary>
        /// The feed stock type.
        /// </summary>
        public FeedstockType Type
        {
            get
            {
                return _type;
            }
            set
            {
                SetFeedstockType(value);
            }
        }

        /// <summary>
        /// Feedstock type name.
        /// </summary>
        public string TypeName
        {
            get
            {
                if (_type != null)
                {
                    return _type.Name;
                }

                return null;
            }
        }

        /// <summary>
        /// The characterisation type.
        /// </summary>
        public CharacterisationType CharacterisationType
        {
            get
            {
                return _characterisationType;                
            }
            set
            {
                _characterisationType = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Source of feedstock.
        /// </summary>
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Feedstock reference.
        /// </summary>
        public string Reference
        {
            get
            {
                return _reference;
            }
            set
            {
                _reference = value;
                _isDirty = true;
            }
        }

        /// <summary>
        /// Edits the feedstock in the <see cref="FeedstockDlg"/> form.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        /// <param name="log">Error logger.</param>
        public bool EditFeedstock(IWin32Window parent, IMessage log)
        {
            return FeedstockDlg.ShowFeedstockDlg(parent, log, this);
        }

        /// <summary>
        /// Gets the PINA Analysis stream properties.
        /// </summary>
        public PinaCharacterisation PinaAnalysis
        {
            get
            {
                if (_pinaAnalysis == null)
                {
                    _pinaAnalysis = new PinaCharacterisation();
                }

                return _pinaAnalysis;
            }
        }

        /// <summary>
        /// The full analysis stream properties.
        /// </summary>
        public FullCharacterisation FullAnalysis
        {
            get
            {
                if (_fullAnalysis == null)
                {
                    _fullAnalysis = new FullCharacterisation();
                }

                return _fullAnalysis;
            }
        }

        /// <summary>
        /// Writes the data to the specified xml writer.
        /// </summary>
        /// <param name="writer">The XML Writer to receive the data.</param>
        public void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }
            
            // The attributes are written before the try block, so only the child analyses are
            // covered by the finally that closes the element.
            writer.WriteStartElement("feedstock");            
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("feedType", TypeName);
            writer.WriteAttributeString("characterisationType", CharacterisationType.ToString());
            // Both analyses are always written, whichever CharacterisationType is chosen.
            writer.WriteAttributeString("source", _source);
            writer.WriteAttributeString("reference", _reference);

            try
            {
                PinaAnalysis.WriteToXml(writer);
                FullAnalysis.WriteToXml(writer);
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads in the data and populates this object.
        /// </summary>
        /// <param name="reader">XML Reader containing the data to read.</param>
        /// <returns>The SRFeedstock read or null if no feedstock was read.</returns>
        public static SRFeedstock ReadFromXml(XmlReader reader)
        {
            return ReadFromXml(reader, false);
        }

        /// <summary>
        /// Reads in the data and populates this object.
        /// </summary>
        /// <param name="reader">XML Reader containing the data to read.</param>
        /// <param name="forceNew">Create a new feedstock even if a feedstock with the name exists.</param>
        /// <returns>The SRFeedstock read or null if no feedstock was read.</returns>
        public static SRFeedstock ReadFromXml(XmlReader reader, bool forceNew)
        {
            if (reader == null)
            {                
                return null;
            }

            // When the reader is not already on a feedstock element, it moves forward to the next
            // one, and null is returned if there is none.
            if (reader.ReadState == ReadState.Initial || reader.NodeType != XmlNodeType.Element || reader.Name != "feedstock")
            {
                if (!reader.ReadToFollowing("feedstock"))
                {                
                    return null;                
                }
            }

            string name = reader.GetAttribute("name");
            string feedType = reader.GetAttribute("feedType") ?? "";
            SRFeedstock feedstock = null;

            // Make sure the feedstock type exist.
            FeedstockType type = ECSupport.GetFeedstockTypeByName(feedType);
            // A feedType that names no known type creates the type and adds it to the global list;
            // an empty feedType leaves the feedstock without a type.
            if (!string.IsNullOrEmpty(feedType))
            {
                if (type == null)
                {
                    type = new FeedstockType(feedType);
                    ECSupport.FeedstockTypeList.Add(type);
                }

                // The main form is already loaded - get a pointer to the feedstock if it exists.
                if (!forceNew)
                {
                    // Without forceNew, an existing feedstock with the same name in that type is
                    // updated in place instead of duplicated.
                    feedstock = type.GetFeedstockByName(name);
                }
            }

            if ( feedstock == null)
            {
                feedstock = new SRFeedstock();

                // import the feedstock - make sure the name is valid by adding a number to the end of the feedstock if it already exist.
                int i = 1;
                string newName = name;
                // A new feedstock gets a unique name by adding 1, 2, ... to its base name, so
                // "Light" becomes "Light1" when "Light" is taken. A null or empty name is never
                // valid, so the loop only ends once a digit has been added.
                while (!feedstock.IsValidName(newName))
                {
                    newName = name + i.ToString(CultureInfo.InvariantCulture);
                    i++;
                }

                feedstock.Name = newName;
                feedstock.Type = type;
            }

            feedstock.Description = reader.GetAttribute("description") ?? ""; 
            // A missing or unrecognised characterisationType falls back to Full.
            feedstock.CharacterisationType = (CharacterisationType) Support.ParseEnum(
                typeof(CharacterisationType),
                reader.GetAttribute("characterisationType"),
                CharacterisationType.Full);            
            feedstock.Source = reader.GetAttribute("source");
            feedstock.Reference = reader.GetAttribute("reference");
            // This steps past the feedstock start tag onto its first child, which must be
            // PINAAnalysis first and then fullAnalysis to be read.
            reader.Read();
            reader.MoveToContent();

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "PINAAnalysis")
            {
                XmlReader subReader = reader.ReadSubtree();
                try
                {
                    feedstock.PinaAnalysis.ReadFromXml(subReader);
                }
                finally
                {
                    // Closing the subtree reader leaves the main reader on the end tag of
                    // PINAAnalysis; the Read below then moves on to the next sibling.
                    subReader.Close();
                }
                reader.Read();
                reader.MoveToContent();
            }

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "fullAnalysis")
            {
                XmlReader subReader = reader.ReadSubtree();
                try
                {
                    feedstock.FullAnalysis.ReadFromXml(subReader);
                }
                finally
                {
                    subReader.Close();
                }
            }

            return feedstock;
        }

        /// <summary>
        /// Gets the full characterisation for PINA and FULL.
        /// </summary>
        public Dictionary<ComponentType, double> ComponentGroups
        {
            get
            {
                // Only a Pina characterisation uses the PINA groups; every other characterisation
                // type uses the full analysis.
                if (_characterisationType == CharacterisationType.Pina)
                {
                    return PinaAnalysis.ComponentGroups;
                }

                return FullAnalysis.ComponentGroups;
            }
        }

        /// <summary>
        /// Converts the Pona feedstock to a Full type feedstock.
        /// </summary>
        /// <param name="log">Logging interface.</param>
        /// <param name="feedstock">Feedstock to convert.</param>
        /// <param name="useSpyro">Use SPYRO for Pina to Full conversion.</param>
        /// <returns>True if converted, false otherwise.</returns>
        public static bool ConvertPinaToFull(IMessage log, SRFeedstock feedstock, bool useSpyro)
        {
            if (feedstock == null)
            {
                return false;
            }

            if (useSpyro)
            {
                return ECSupport.SpyroWrapper.RunPinaToFullConversion(log, feedstock);
            }

            PINAConversion pinaConverter = new PINAConversion();
            return pinaConverter.ConvertPINAToFull(log, feedstock);
        }
    }
}
