namespace BelneLia.Ethylene.Furnace
{
  /// <summary>
  /// A destination for log messages.
  /// </summary>
  public interface IMessage
  {
    void Log(MessageType messageType, string message);
  }
}
