namespace BelneLia.Ethylene.Furnace
{
  /// <summary>
  /// The kinds of log message. Information, Warning and FatalError are other names for Info, Warn
  /// and Fatal, so a collector counts them alike.
  /// </summary>
  public enum MessageType
  {
    Debug,
    Info,
    Warn,
    Error,
    Fatal,
    StartTask,
    FinishTask,
    SuccessfulMessage,
    Information = Info,
    Warning = Warn,
    FatalError = Fatal
  }
}
