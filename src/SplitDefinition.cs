/*
 * Loads named split definitions from an XML file. Each definition is a list of splits, and each
 * split names a component and a value, with an optional component to convert from and a conversion
 * value. Constructing a SplitDefinitions reads the default file beside the executable. Refresh
 * clears the list and reads a given file, and IsValid reports whether at least one definition was
 * loaded.
 */
namespace BelneLia.Ethylene.Common
{
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Windows.Forms;
  using System.Xml.XPath;
  using BelneLia.Common.Library;

  /// <summary>
  /// Class used to describe a split for a component
  /// </summary>
  public class Split
  {
    #region fields

    private string _component;
    private double _value;
    private string _convertFromComponent;
    private double _conversionValue;
    #endregion

    #region constructors

    public Split()
    {
    }

    #endregion

    #region properties
    public string Component
    {
      get { return _component; }
      set { _component = value; }
    }
    public double Value
    {
      get { return _value; }
      set { _value = value; }
    }
    public string ConvertFromComponent
    {
      get { return _convertFromComponent; }
      set { _convertFromComponent = value; }
    }
    public double ConversionValue
    {
      get { return _conversionValue; }
      set { _conversionValue = value; }
    }

    #endregion
  }

  /// <summary>
  /// Represents a split definition
  /// </summary>
  public class SplitDefinition : List<Split>
  {
    #region fields
    string _name;
    #endregion

    #region constructors

    #endregion

    #region properties

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }
    #endregion
  }

  public class SplitDefinitions : List<SplitDefinition>
  {
    #region constructors
    public SplitDefinitions()
    {
      ReadSplits(DefaultSplitsFilename);
    }
    #endregion

    #region properties
    public static string DefaultSplitsFilename
    {
      get
      {
        // The file SplitDefinitions.xml in the executable's folder.
        return Path.GetDirectoryName(Application.ExecutablePath) + "\\SplitDefinitions.xml";
      }
    }

    #endregion

    public void Refresh(string splitFilename)
    {
      // Clears first, so a missing file, or one with no definitions, leaves the list empty.
      this.Clear();
      ReadSplits(splitFilename);
    }

    public bool IsValid
    {
      get { return this.Count > 0; }
    }

    /// <summary>
    /// Read in the split definition file
    /// </summary>
    /// <param name="filename">The filename to read</param>
    private void ReadSplits(string filename)
    {
      // A null or empty name falls back to the default file; a missing file is not an error and
      // adds nothing.
      if (string.IsNullOrEmpty(filename))
        filename = Path.GetDirectoryName(Application.ExecutablePath) + "\\SplitDefinitions.xml";

      // Check if the file exists
      if (!File.Exists(filename))
        return;

      // read in split definition file
      XPathDocument doc = new XPathDocument(filename);
      XPathNavigator navi = doc.CreateNavigator();
      // Expected shape: a splitDefinitions root holding splitDefinition elements with a name
      // attribute. Each of these holds split elements with component, value, convertFromComponent
      // and conversionValue attributes.
      XPathNavigator definitions = navi.SelectSingleNode("splitDefinitions");
      if (definitions != null)
      {
        XPathNodeIterator it = definitions.Select("splitDefinition");
        while (it.MoveNext())
        {
          XPathNavigator splitDef = it.Current;
          XPathNodeIterator splitDefInner = splitDef.Select("split");
          // A definition with no split children is skipped.
          if (splitDefInner != null && splitDefInner.Count > 0)
          {
            SplitDefinition sd = new SplitDefinition();
            sd.Name = splitDef.GetAttribute("name", "");
            while (splitDefInner.MoveNext())
            {
              Split s = new Split();
              // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so an
              // absent name stays empty and an absent number becomes 0.0. A number that is present
              // is parsed in invariant culture, and a malformed one throws.
              s.Component = splitDefInner.Current.GetAttribute("component", "");
              string strValue = splitDefInner.Current.GetAttribute("value", "");
              if (string.IsNullOrEmpty(strValue))
                s.Value = 0.0;
              else
                s.Value = double.Parse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture);
              s.ConvertFromComponent = splitDefInner.Current.GetAttribute("convertFromComponent", "");
              strValue = splitDefInner.Current.GetAttribute("conversionValue", "");
              if (string.IsNullOrEmpty(strValue))
                s.ConversionValue = 0.0;
              else
                s.ConversionValue = double.Parse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture);
              sd.Add(s);
            }
            if (sd.Count > 0)
              Add(sd);
          }
        }
      }
    }


  }


}
