/*
 * Holds ordered lists of ComponentEntry objects loaded from the specification XML that ECSupport
 * supplies, plus two shared instances, one for lumping and one for Spyro components, each created
 * on first use. AddComponent keeps non-lump entries in CompositionIndex order and appends lumps at
 * the end. WriteLumpingToXml and ReadLumpingFromXml round-trip the lump groupings of LumpingList.
 * Reading rebuilds that list from the specification, then moves each named child out of the top
 * level into a newly created lump entry. Name lookups are case-insensitive and search one level
 * down into lumps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

using BelneLia.Ethylene.Common.Properties;

namespace BelneLia.Ethylene.Common
{
    public class ComponentList
    {
        /// <summary>
        /// Both shared lists are created on first access of their property; ReadLumpingFromXml can
        /// later replace _lumpingList with a fresh instance.
        /// </summary>
        private static ComponentList _lumpingList;
        private static ComponentList _spyroList;

        public static ComponentList LumpingList
        {
            get
            {
                if (_lumpingList == null)
                {
                    // Building a list reads the whole specification XML, so the first access of
                    // each property pays that cost.
                    _lumpingList = new ComponentList();
                }
                return _lumpingList;
            }
        }

        public static ComponentList SpyroList
        {
            get
            {
                if (_spyroList == null)
                {
                    _spyroList = new ComponentList();
                }
                return _spyroList;
            }
        }

        /// <summary>
        /// Scans SpyroList in order and returns the first entry whose CompositionIndex equals
        /// spyroIndex; it returns null when none matches, including when the list is empty.
        /// </summary>
        public static ComponentEntry GetSpyroComponent(int spyroIndex)
        {
            foreach (ComponentEntry component in SpyroList.Components)
            {
                if (component.CompositionIndex == spyroIndex)
                {
                    return component;
                }
            }
            return null;
        }

        /// <summary>
        /// After ReadLumpingFromXml, lumped members live in their lump's ChildComponents rather
        /// than here.
        /// </summary>
        BindingList<ComponentEntry> _components = new BindingList<ComponentEntry>();

        public ComponentList()
        {
            // Each sibling component element becomes one entry, in document order; if the reader
            // finds no component element the list stays empty. The using block disposes the
            // reader.
            using (XmlReader xmlReader = ECSupport.CreateSpyroSpecificationXmlReader())
            {
                if (xmlReader.ReadToFollowing("component"))
                {
                    do
                    {
                        ComponentEntry ce = new ComponentEntry();
                        ce.ReadFromXml(xmlReader);
                        _components.Add(ce);
                    }
                    while (xmlReader.ReadToNextSibling("component"));
                }
            }
        }

        public BindingList<ComponentEntry> Components
        {
            get { return _components; }
        }

        public void RemoveComponent(ComponentEntry component)
        {
            Components.Remove(component);
        }

        public void AddComponent(ComponentEntry component)
        {
            // Lumps skip the ordering step and are appended at the end.
            if (component.IsALump)
            {
                Components.Add(component);
                return;
            }

            // index stops at the first entry whose CompositionIndex is greater, so the new entry
            // lands after every entry with an equal or smaller index. Example: with indices 1, 3,
            // 5, a new 3 gives index 2 and the order 1, 3, 3, 5; a new 9 runs off the end and is
            // appended.
            int index = 0;
            foreach (ComponentEntry comp in Components)
            {
                if (comp.CompositionIndex > component.CompositionIndex)
                {
                    break;
                }
                ++index;
            }
            Components.Insert(index, component);
        }

        #region compatibility with G4-style component lumping code

        private DateTime _dbTimestamp;

        /// <summary>
        /// Counts only top-level entries flagged IsALump; children are not searched.
        /// </summary>
        public int NumberOfLumps
        {
            get
            {
                int lumps = 0;
                foreach (ComponentEntry ce in Components)
                {
                    if (ce.IsALump)
                    {
                        ++lumps;
                    }
                }
                return lumps;
            }
        }

        public int ValidComponentsCount
        {
            get
            {
                return GetValidComponentsCount(ECSupport.SpyroVersion);
            }
        }

        public DateTime DBTimestamp
        {
            get { return _dbTimestamp; }
            set { _dbTimestamp = value; }
        }

        /// <summary>
        /// Counts the top-level entries that IsValid accepts for the given version;
        /// ValidComponentsCount passes ECSupport.SpyroVersion.
        /// </summary>
        private int GetValidComponentsCount(string spyroVersion)
        {
            int c = 0;
            foreach (ComponentEntry component in Components)
            {
                if (component.IsValid(spyroVersion))
                {
                    c++;
                }
            }
            return c;
        }

        /// <summary>
        /// A lump name is rejected when it is empty, when another lump in LumpingList already uses
        /// it, or when it is "INVC". The name match is case-sensitive, under the current culture.
        /// currentComponent is skipped so a lump can keep its own name while it is edited.
        /// </summary>
        public static bool IsValidLumpName(string name, ComponentEntry currentComponent)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            foreach (ComponentEntry lumpCmp in LumpingList.Components)
            {
                if (!lumpCmp.Equals(currentComponent) && (lumpCmp.IsALump == true) &&
                    (string.Compare(lumpCmp.Component, name) == 0))
                {
                    return false;
                }
            }

            if (string.Compare("INVC", name) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one componentLumping element with a component element for every top-level entry
        /// of LumpingList, in list order; a null writer writes nothing.
        /// </summary>
        public static void WriteLumpingToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                return;
            }

            writer.WriteStartElement("componentLumping");

            // The outer finally writes the componentLumping end tag even if a nested write throws.
            try
            {

                foreach (ComponentEntry lumpingComponent in LumpingList.Components)
                {
                    writer.WriteStartElement("component");
                    try
                    {
                        writer.WriteAttributeString("name", lumpingComponent.Component);
                        // bool ToString gives True or False, which Boolean.Parse in
                        // ReadLumpingFromXml accepts.
                        writer.WriteAttributeString("isALump", lumpingComponent.IsALump.ToString(CultureInfo.InvariantCulture));
                        if (lumpingComponent.IsALump == false)
                        {
                            // continue still runs the finally below, so a plain component is
                            // closed as an element carrying only name and isALump.
                            continue;
                        }

                        writer.WriteAttributeString("description", lumpingComponent.Description);
                        foreach (ComponentEntry childComponent in lumpingComponent.ChildComponents)
                        {
                            writer.WriteStartElement("childComponent");
                            try
                            {
                                writer.WriteAttributeString("name", childComponent.Component);
                                writer.WriteAttributeString("isALump", "false");
                                // Children are always written as non-lumps because
                                // ReadLumpingFromXml rejects a lump as a child. The fraction uses
                                // invariant culture, so Double.Parse on the read side gets the
                                // same digits.
                                writer.WriteAttributeString("delumpRatio", childComponent.ComponentFraction.ToString(CultureInfo.InvariantCulture));
                            }
                            finally
                            {
                                writer.WriteEndElement();   // childComponent
                            }
                        }
                    }
                    finally
                    {
                        writer.WriteEndElement();     // component
                    }
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Compares case-insensitively under invariant culture. It checks each top-level entry and
        /// then, if that entry is a lump, its children, before moving on. The first match in that
        /// order wins, and null means no match.
        /// </summary>
        public ComponentEntry GetComponentByName(string name)
        {
            foreach (ComponentEntry ce in Components)
            {
                if (string.Compare(name, ce.Component, true, CultureInfo.InvariantCulture) == 0)
                {
                    return ce;
                }

                if (ce.IsALump ==  true)
                {
                    foreach (ComponentEntry childEntry in ce.ChildComponents)
                    {
                        if (string.Compare(name, childEntry.Component, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return childEntry;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the lump that holds a child with the given name, compared the same way as
        /// GetComponentByName. Top-level names that are not children never match, so null also
        /// covers a component that is not lumped.
        /// </summary>
        public ComponentEntry GetParentLumpByComponentName(string name)
        {
            foreach (ComponentEntry lumpComp in Components)
            {
                if (lumpComp.IsALump == true)
                {
                    foreach (ComponentEntry ce in lumpComp.ChildComponents)
                    {
                        if (string.Compare(name, ce.Component, true, CultureInfo.InvariantCulture) == 0)
                        {
                            return lumpComp;
                        }
                    }
                }
            }
            return null;
        }

        public static void ReadLumpingFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                return;
            }

            // If the reader is not already on a componentLumping element, it scans forward to one;
            // when there is none, LumpingList is left unchanged.
            if (reader.ReadState == ReadState.Initial ||
                reader.NodeType != XmlNodeType.Element ||
                reader.Name != "componentLumping")
            {
                if (reader.ReadToFollowing("componentLumping") == false)
                {
                    return;
                }
            }

            // Having no component child also leaves LumpingList unchanged, because the list is
            // only replaced after this check.
            if (reader.ReadToDescendant("component") == false)
            {
                return;
            }

            // Starts from a fresh list read from the specification, so every component begins
            // unlumped at the top level before the groupings are applied. An exception thrown
            // later leaves this partly rebuilt list in place.
            _lumpingList = new ComponentList();
            while ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "component"))
            {
                string name = reader.GetAttribute("name");
                // Boolean.Parse throws if isALump is missing or is not True or False in some
                // letter case.
                bool isLump = Boolean.Parse(reader.GetAttribute("isALump"));

                // For a lump this result is replaced just below; for a plain component it is only
                // an existence check against the specification list.
                ComponentEntry parentComponent = _lumpingList.GetComponentByName(name);
                if (isLump)
                {
                    parentComponent = new ComponentEntry();
                    parentComponent.IsALump = true;
                    parentComponent.Component = name;
                    parentComponent.Description = reader.GetAttribute("description");

                    XmlReader subtree = reader.ReadSubtree();
                    try
                    {
                        if (subtree.ReadToFollowing("childComponent"))
                        {
                            while ((subtree.NodeType == XmlNodeType.Element) && (subtree.Name == "childComponent"))
                            {
                                string childName = subtree.GetAttribute("name");
                                bool childIsLump = Boolean.Parse(subtree.GetAttribute("isALump"));
                                // A missing delumpRatio counts as 1.
                                double componentFraction = Double.Parse(subtree.GetAttribute("delumpRatio") ?? "1", CultureInfo.InvariantCulture);
                                if (childIsLump)
                                {
                                    throw new InvalidDataException(Resources.InvalidLumpXml);
                                }

                                // The child must still be in the rebuilt list at this point. A
                                // child named under two lumps has already been moved into the
                                // first one, so the second lump does not find it.
                                ComponentEntry childComponent = _lumpingList.GetParentLumpByComponentName(childName) == null ? _lumpingList.GetComponentByName(childName) : null;
                                if (childComponent == null)
                                {
                                    throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, Resources.UnknownLumpComponent, childName, name));
                                }

                                // The child leaves the top level and becomes a lumped member of
                                // the new lump with the stored fraction. Example: a lump with
                                // children A at 0.6 and B at 0.4 ends as one top-level lump entry
                                // holding both, and A and B no longer appear at the top level.
                                _lumpingList.RemoveComponent(childComponent);
                                childComponent.IsLumped = true;
                                childComponent.ComponentFraction = componentFraction;
                                parentComponent.AddChild(childComponent);

                                // Moves to the next childComponent in the subtree; when none is
                                // left the subtree reaches its end and the loop condition fails.
                                subtree.ReadToFollowing("childComponent");
                            }
                        }
                    }
                    finally
                    {
                        // The lump is appended even when a child failed to resolve, holding
                        // whatever children were added before the exception. Closing the subtree
                        // leaves the outer reader at the end of this component element.
                        subtree.Close();
                        LumpingList.AddComponent(parentComponent);
                    }
                }
                else if (parentComponent == null)
                {
                    // A plain component that is not in the specification list stops the read with
                    // an ArgumentNullException carrying the UnknownComponent message.
                    throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, Resources.UnknownComponent, name));
                }

                // Moves to the next component sibling; when none remains, the reader is no longer
                // on a component element and the loop ends.
                reader.ReadToNextSibling("component");
            }
        }

        #endregion
    }
}
