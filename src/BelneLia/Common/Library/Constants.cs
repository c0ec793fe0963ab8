namespace BelneLia.Common.Library
{
  /// <summary>
  /// Physical constants.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// 0 °C in kelvin.
    /// </summary>
    public const double C102_ZEROCELSIUSINKELVIN = 273.15;
  }
}
