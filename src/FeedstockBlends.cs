/*
 * Keeps a table of feedstock blends: the list of feedstock names forms the columns, each blend is
 * a row with one value slot per name, and a parallel list records the source of each blend.
 * SetBlendValue is the one path that grows the table, adding unknown names and new rows and
 * padding rows with zeros. ReadFromXml rebuilds the table through SetBlendValue from the element
 * that WriteToXml produces. Each value set marks the owning simulation case, when one is attached,
 * as no longer valid, and sorting or renaming moves the matching column of every row with its
 * name.
 */
namespace BelneLia.Ethylene.Common
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Xml;
  using BelneLia.Common.Library;
  using BelneLia.Ethylene.Common.Properties;  

  public class FeedstockBlends
  {
    #region fields

    /// <summary>
    /// Column headers; index j here matches slot j in every blend row.
    /// </summary>
    List<string> _feedstockNames;
    /// <summary>
    /// One row per blend; AddFeedstockName and SetBlendValue keep every row at least as long as the
    /// name list.
    /// </summary>
    List<List<double>> _blends;
    /// <summary>
    /// Parallel to the blend rows: entry k is the source of blend k.
    /// </summary>
    List<BlendSource> _blendSources;
    BlendModel _blendModel;

    /// <summary>
    /// Owning case, assigned from outside this class; while it is null, edits invalidate nothing.
    /// </summary>
    internal SimulationCase _simulationCase;

    #endregion

    #region constructors
    public FeedstockBlends()
    {
    }

    #endregion

    #region scalar properties
    public BlendModel BlendModel
    {
      get { return _blendModel; }
      set { _blendModel = value; }
    }

    /// <summary>
    /// Empties only the lists that exist, keeps BlendModel, and does not invalidate the simulation
    /// case.
    /// </summary>
    public void Clear()
    {
      if (this._feedstockNames != null)
        this._feedstockNames.Clear();
      if (this._blends != null)
        this._blends.Clear();
      if (this._blendSources != null)
        this._blendSources.Clear();
    }
    #endregion

    #region vector properties

    /// <summary>
    /// Each list getter creates its list on first use, so callers never see null and ReadFromXml
    /// can reset a list just by nulling its field.
    /// </summary>
    public List<string> FeedstockNames
    {
      get
      {
        if (_feedstockNames == null)
          _feedstockNames = new List<string>();
        return _feedstockNames;
      }
    }

    public List<List<double>> Blends
    {
      get
      {
        if (_blends == null)
          _blends = new List<List<double>>();
        return _blends;
      }
    }

    public List<BlendSource> BlendSources
    {
      get
      {
        if (_blendSources == null)
          _blendSources = new List<BlendSource>();
        return _blendSources;
      }
    }

    #endregion

    #region indexers
    #endregion
    #region overrides
    #endregion overrides

    #region Class Methods
    /// <summary>
    /// Exchange sort: for each position i, j scans from the end down to i + 1 and swaps when name i
    /// compares greater ignoring case in the current culture. Each swap also swaps slots i and j in
    /// every blend row so values stay with their names. Example: names b, a with row 1, 2 become a,
    /// b with row 2, 1.
    /// </summary>
    public void SortByFeedName()
    {
      for (int i = 0; i < this.FeedstockNames.Count - 1; i++)
      {
        for (int j = this.FeedstockNames.Count - 1; j > i; j--)
        {
          if (string.Compare(this.FeedstockNames[i], this.FeedstockNames[j]
            , true, CultureInfo.CurrentCulture) == 1)
          {
            string s = this.FeedstockNames[i];
            this.FeedstockNames[i] = this.FeedstockNames[j];
            this.FeedstockNames[j] = s;
            for (int k = 0; k < Blends.Count; k++)
            {
              double d = Blends[k][i];
              Blends[k][i] = Blends[k][j];
              Blends[k][j] = d;
            }
          }
        }
      }
    }
    /// <summary>
    /// Appends the name and a 0.0 slot to every existing row and returns the new column index; a
    /// null or empty name returns -1 and changes nothing. Duplicates are not checked here.
    /// </summary>
    public int AddFeedstockName(string feedstockName)
    {
      if (!string.IsNullOrEmpty(feedstockName))
      {
        this.FeedstockNames.Add(feedstockName);
        foreach (List<double> row in this.Blends)
        { row.Add(0.0); }
        return this.FeedstockNames.Count - 1;
      }
      else
        return -1;
    }

    /// <summary>
    /// Stores one value at row blendIndex in the named feedstock's column, creating the column or
    /// row as needed. An index equal to Blends.Count appends a row with the given source, a larger
    /// one throws, and a smaller one replaces that row's source. Example: with 2 blends, index 2
    /// adds a third row, which is padded with zeros to the name count before the value is placed.
    /// </summary>
    public void SetBlendValue(string feedstockName, int blendIndex, double blendValue, BlendSource blendSource)
    {
      if (string.IsNullOrEmpty(feedstockName))
        return;

      if (blendIndex > this.Blends.Count)
        throw new ArgumentOutOfRangeException(Properties.Resources.BlendIndexError);

      // The lookup is case-sensitive, so a name that differs only in case becomes a new column.
      int i = this.FeedstockNames.IndexOf(feedstockName);
      if (i < 0)   // if feedstock not in list of feedstocks in blend, add it.
        i = this.AddFeedstockName(feedstockName);

      // See if the blend already exists
      if (blendIndex == this.Blends.Count) // need to add a new blend
      {
        this.Blends.Add(new List<double>());
        this.BlendSources.Add(blendSource);
      }
      else
        BlendSources[blendIndex] = blendSource;

      // ensure that the blend has all of the feedstocks
      while (this.Blends[blendIndex].Count < this.FeedstockNames.Count)
        this.Blends[blendIndex].Add(0.0);
      this.Blends[blendIndex][i] = blendValue;   // set the slot for the specified blend.

      this.InvalidateSimulationData();
    }

    private void InvalidateSimulationData()
    {
      if (_simulationCase != null)
        _simulationCase.IsValidSimulation = false;
    }

    /// <summary>
    /// Writes the blend model, then one blend element per row with its source, and one blendValue
    /// per slot pairing the column's name with the value in invariant culture, which is the form
    /// ReadFromXml parses. The finally blocks close each element even if a write throws.
    /// </summary>
    public void WriteToXml(XmlWriter writer)
    {
      if (writer == null)
        return;

      writer.WriteStartElement("feedstockBlends");
      try
      {
        writer.WriteAttributeString("blendModel", this._blendModel.ToString());
        for (int i = 0; i < this.Blends.Count; i++)
        {
          List<double> row = this.Blends[i];
          writer.WriteStartElement("blend");
          try
          {
            writer.WriteAttributeString("source", this.BlendSources[i].ToString());
            for (int j = 0; j < row.Count; j++)
            {
              writer.WriteStartElement("blendValue");
              try
              {
                writer.WriteAttributeString("feedstockName", this.FeedstockNames[j]);
                writer.WriteAttributeString("value", row[j].ToString(CultureInfo.InvariantCulture));
              }
              finally
              {
                writer.WriteEndElement();
              }
            }
          }
          finally
          {
            writer.WriteEndElement();
          }
        }
      }
      finally
      {
        writer.WriteEndElement();
      }

    }

    /// <summary>
    /// If the reader is not already on a feedstockBlends element, it advances to the next one and
    /// returns with the current data untouched when there is none. Otherwise it discards the table
    /// and rebuilds it by replaying each blendValue through SetBlendValue, so names are added in
    /// file order. A missing value reads as 0.0, and a missing name is skipped.
    /// </summary>
    public void ReadFromXml(XmlReader reader)
    {
      if (reader == null)
        return;
      if (reader.ReadState == ReadState.Initial || (reader.NodeType != XmlNodeType.Element || reader.Name != "feedstockBlends"))
        if (!reader.ReadToFollowing("feedstockBlends"))
          return;      // no blend definition

      _blendModel = (BlendModel)Support.ParseEnum(typeof(BlendModel), reader.GetAttribute("blendModel"), BlendModel.Individual);
      // Nulling the fields makes the lazy getters start with fresh lists.
      _blends = null;
      _feedstockNames = null;
      _blendSources = null;

      int blendIndex = 0;
      reader.ReadToFollowing("blend");
      while (reader.NodeType == XmlNodeType.Element && reader.Name == "blend")
      {
        BlendSource blendSource = (BlendSource)Support.ParseEnum(typeof(BlendSource), reader.GetAttribute("source"), BlendSource.User);
        reader.ReadToDescendant("blendValue");
        while (reader.NodeType == XmlNodeType.Element && reader.Name == "blendValue")
        {
          string feedName = reader.GetAttribute("feedstockName");
          double value = double.Parse(reader.GetAttribute("value") ?? "0.0", CultureInfo.InvariantCulture);
          this.SetBlendValue(feedName, blendIndex, value, blendSource);
          // Steps past the current blendValue to the next content node, which is either the next
          // value or the end tag of the blend.
          reader.Read();
          reader.MoveToContent();
        }
        // The reader moves to the next sibling blend when it is not already on a blend start tag,
        // or when it sits on an empty blend it never entered; without the empty check the outer
        // loop would keep reading the same element.
        if (reader.NodeType != XmlNodeType.Element || reader.Name != "blend" || reader.IsEmptyElement)
          reader.ReadToNextSibling("blend");
        // A blend without values adds none, so the next blend takes its place.
        blendIndex = Blends.Count;
      }
    }

    /// <summary>
    /// Replaces every name that equals oldName ignoring case in invariant culture. The values stay
    /// in their columns, so they follow the renamed feedstock, and the simulation case is not
    /// invalidated.
    /// </summary>
    internal void FeedstockNameChange(string oldName, string newName)
    {
      if (_feedstockNames != null)
      {
        for (int i = 0; i < _feedstockNames.Count; ++i)
        {
          if (string.Compare(oldName, _feedstockNames[i], true, CultureInfo.InvariantCulture) == 0)
            _feedstockNames[i] = newName;
        }
      }
    }
    #endregion Class Methods

  }
}
