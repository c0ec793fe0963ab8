using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// Small helpers shared by the libraries: enum parsing, files beside an assembly and message
  /// boxes.
  /// </summary>
  public static class Support
  {
    /// <summary>
    /// Parses an enum name, ignoring case. Null, empty or unknown text gives the default.
    /// </summary>
    public static object ParseEnum(Type enumType, string value, object defaultValue)
    {
      if (string.IsNullOrEmpty(value))
        return defaultValue;
      foreach (string name in Enum.GetNames(enumType))
      {
        if (string.Equals(name, value.Trim(), StringComparison.OrdinalIgnoreCase))
          return Enum.Parse(enumType, name);
      }
      return defaultValue;
    }

    /// <summary>
    /// The path of the assembly's file.
    /// </summary>
    public static string Location(Assembly assembly)
    {
      return assembly.Location;
    }

    /// <summary>
    /// The named file in the folder of the assembly.
    /// </summary>
    public static string RelativeFile(Assembly assembly, string file)
    {
      return Path.Combine(Path.GetDirectoryName(Location(assembly)), file);
    }

    /// <summary>
    /// Makes the folder of the running program the current directory.
    /// </summary>
    public static void SetCurrentDirToAppDir()
    {
      Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
    }

    public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption)
    {
      return MessageBoxShow(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
    }

    public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      return MessageBox.Show(owner, text, caption, buttons, icon);
    }
  }
}
