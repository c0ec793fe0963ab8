/*
 * Provides three IMessage implementations. A filter drops Debug messages when its flag is off and
 * forwards the rest, and a sink discards everything. A collector optionally forwards each message
 * to an inner log, counting and storing it with a level prefix. The collector always keeps
 * warnings, errors and fatals, and keeps debug and info only when built with collectAll.
 */
using System.Collections.Generic;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Common.Properties;

namespace BelneLia.Ethylene.Common
{
  public class MessageFilter : IMessage
  {
    public MessageFilter(IMessage destination)
    {
      _destination = destination;
    }
    public bool Debug
    {
      set { _debug = value; }
      get { return _debug; }
    }

    #region IMessage Members

    public void Log(MessageType messageType, string message)
    {
      // Debug defaults to true, so everything passes until it is switched off; a null destination
      // throws on the first forwarded message.
      if (_debug || messageType != MessageType.Debug)
        _destination.Log(messageType, message);
    }

    #endregion

    private IMessage _destination;
    private bool _debug = true;
  };

  public class MessageSink : IMessage
  {
    #region IMessage Members

    /// <summary>
    /// Discards every message.
    /// </summary>
    public void Log(MessageType messageType, string message)
    {
    }

    #endregion
  }

  public class MessageLogCollector : IMessage
  {
    public MessageLogCollector(IMessage log, bool collectAll)
    {
      _log = log;
      _collectAll = collectAll;
    }
    public MessageLogCollector(IMessage log)
    {
      _log = log;
      _collectAll = false;
    }

    /// <summary>
    /// Clears stored lines and all five counters; the inner log and the collectAll setting are
    /// kept.
    /// </summary>
    public void Reset()
    {
      _messages.Clear();
      _countError = _countFatal = _countWarning = _countInfo = _countDebug = 0;
    }

    public int Debugs
    {
      get { return _countDebug; }
    }

    public int Infos
    {
      get { return _countInfo; }
    }

    public int Errors
    {
      get { return _countError; }
    }

    public int Warnings
    {
      get { return _countWarning; }
    }

    public int Fatals
    {
      get { return _countFatal; }
    }

    #region IMessage Members

    public void Log(MessageType messageType, string message)
    {
      // Forwarding happens first and for every level, whatever collectAll says.
      if (_log != null)
        _log.Log(messageType, message);

      switch (messageType)
      {
        case MessageType.Debug:
          {
            if (_collectAll)
            {
              ++_countDebug;
              // Each stored line is the resource prefix, a space and the message, and the level's
              // counter moves with it.
              _messages.Add(Resources.MessageDebug + " " + message);
            }
            break;
          }
        case MessageType.Info:
          {
            if (_collectAll)
            {
              ++_countInfo;
              _messages.Add(Resources.MessageInfo + " " + message);
            }
            break;
          }
        case MessageType.Warn:
          {
            ++_countWarning;
            _messages.Add(Resources.MessageWarning + " " + message);
            break;
          }
        case MessageType.Error:
          {
            ++_countError;
            _messages.Add(Resources.MessageError + " " + message);
            break;
          }
        case MessageType.Fatal:
          {
            ++_countFatal;
            _messages.Add(Resources.MessageFatal + " " + message);
            break;
          }
      }
    }

    #endregion

    /// <summary>
    /// Returns the live list, so callers see later messages and Reset clears it in place.
    /// </summary>
    public List<string> Messages
    {
      get { return _messages; }
    }

    private IMessage _log;
    private List<string> _messages = new List<string>();
    private int _countDebug;
    private int _countInfo;
    private int _countError;
    private int _countWarning;
    private int _countFatal;
    private bool _collectAll;
  };
}
