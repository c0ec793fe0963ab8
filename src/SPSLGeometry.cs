/*
 * Records Spyro geometry files, each with flags telling whether it is in the database and on disk,
 * in a bindable list that can be searched by filename.
 */
namespace BelneLia.Ethylene.Common
{
  using System.ComponentModel;
  using System.Globalization;
  using System.IO;
  using BelneLia.Common.Library;

  public class SPSLGeometryCollection : BindingList<SPSLGeometry>
  {
    public bool ContainsFilename(string filename)
    {
      return GetByFilename(filename) != null;
    }

    /// <summary>
    /// Returns the first entry whose filename matches ignoring case in invariant culture, or null
    /// when none does.
    /// </summary>
    public SPSLGeometry GetByFilename(string filename)
    {
      foreach (SPSLGeometry geometry in this)
      {
        if (string.Compare(filename, geometry.Filename, true, CultureInfo.InvariantCulture) == 0)
          return geometry;
      }
      return null;
    }
  }

  /// <summary>
  /// Represents an Spyro Spsl Geometry 
  /// </summary>
  public class SPSLGeometry
  {
    #region fields
    private string _filename;
    private bool _inDatabase;
    private bool _onDisk;
    #endregion

    #region constructors

    #endregion

    #region properties

    public string Filename
    {
      get { return _filename; }
      set { _filename = value; }
    }

    public string QualifiedFilename
    {
      get
      {
        // A file not marked as on disk gets a "(not found)" suffix; callers set the flag, and
        // nothing here checks it against the disk.
        if (OnDisk)
          return _filename;
        else
          return _filename + " (not found)";
      }
    }

    public bool InDatabase
    {
      get { return _inDatabase; }
      set { _inDatabase = value; }
    }

    public bool OnDisk
    {
      get { return _onDisk; }
      set { _onDisk = value; }
    }

    public string FullPath
    {
      // Resolves the bare filename against the configured SPSL geometry folder.
      get { return Path.Combine(ECSupport.SpyroSPSLGeomPath, _filename); }
    }
    #endregion
  }
}
