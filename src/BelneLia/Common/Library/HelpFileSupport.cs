using System.Windows.Forms;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// Carries a help provider and the help file it serves.
  /// </summary>
  public class HelpFileSupport
  {
    private HelpProvider _helpProvider;
    private string _helpFile;

    public HelpProvider HelpProvider
    {
      get { return _helpProvider; }
      set { _helpProvider = value; }
    }

    public string HelpFile
    {
      get { return _helpFile; }
      set { _helpFile = value; }
    }
  }
}
