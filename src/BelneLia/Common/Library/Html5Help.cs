/*
 * Builds a page path under the Help folder beside the library from the help name and topic. It
 * hands the path to the shell, which opens it with the program the system associates with .htm
 * files. All callers share one instance.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// Shows HTML help pages, Help/&lt;helpName&gt;/&lt;htmlTopic&gt;.htm beside the library, in the
  /// system's browser.
  /// </summary>
  public class Html5Help
  {
    private static readonly Html5Help _instance = new Html5Help();

    public static Html5Help Instance
    {
      get { return _instance; }
    }

    public void ShowHelp(string helpName, string chmTopic, string htmlTopic, string appName)
    {
      string page = Support.RelativeFile(Assembly.GetExecutingAssembly(), Path.Combine(Path.Combine("Help", helpName), htmlTopic + ".htm"));
      ProcessStartInfo startInfo = new ProcessStartInfo(page);
      // With UseShellExecute set, the .htm file is opened through its file association and is not
      // run as a program.
      startInfo.UseShellExecute = true;
      Process.Start(startInfo);
    }
  }
}
