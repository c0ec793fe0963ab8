namespace BelneLia.Common.Library
{
  public static class StringFunctions
  {
    /// <summary>
    /// Returns the text before the first comma and removes it, with the comma, from line. Without
    /// a comma the whole line is returned and line becomes empty.
    /// </summary>
    public static string Comma(ref string line)
    {
      int comma = line.IndexOf(',');
      string field;
      if (comma < 0)
      {
        field = line;
        line = string.Empty;
      }
      else
      {
        field = line.Substring(0, comma);
        line = line.Substring(comma + 1);
      }
      return field;
    }
  }
}
