/*
 * Checks that ArithSupport turns typed text into a number, whether a plain value or an arithmetic
 * expression, and reports blank or unfinished text with NaN, false or an ArithmeticException. It
 * also checks how MessageFilter and MessageLogCollector pass messages on to an IMessage and keep
 * or count them. Recorder is the downstream IMessage that both checks read back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Typed numbers and expressions, and the message filters and collectors.
  /// </summary>
  public class ArithAndLogTests
  {
    /// <summary>
    /// Keeps the text of every message it is handed, whatever its type, so the test can count what
    /// a filter or collector forwarded.
    /// </summary>
    internal class Recorder : IMessage
    {
      public readonly List<string> Logged = new List<string>();

      public void Log(MessageType messageType, string message)
      {
        Logged.Add(message);
      }
    }

    [Fact]
    public void TypedTextIsANumberOrAnExpression()
    {
      double value;
      Assert.True(ArithSupport.TryParse(" 42 ", out value));
      Assert.Equal(42.0, value);
      Assert.True(ArithSupport.TryParse("2 * (3 + 4)", out value));
      Assert.Equal(14.0, value);
      // Blank text fails and leaves NaN in the out value, as does an expression that stops after
      // an operator.
      Assert.False(ArithSupport.TryParse("  ", out value));
      Assert.True(double.IsNaN(value));
      Assert.False(ArithSupport.TryParse("2 *", out value));
      Assert.True(double.IsNaN(value));

      Assert.Equal(42.0, ArithSupport.Parse("42"));
      Assert.Equal(0.5, ArithSupport.Parse("1/2"));
      Assert.Throws<ArithmeticException>(() => ArithSupport.Parse(""));

      using (TextBox box = new TextBox())
      {
        // Parsing a TextBox evaluates its text and, on success, rewrites the box with the result
        // in "G6" form; text that is not a number gives NaN and is left as typed.
        box.Text = "10/4";
        Assert.Equal(2.5, ArithSupport.Parse(box));
        Assert.Equal((2.5).ToString("G6"), box.Text);
        box.Text = "ten";
        Assert.True(double.IsNaN(ArithSupport.Parse(box)));
        Assert.Equal("ten", box.Text);
      }
    }

    [Fact]
    public void FilterAndCollectorPassOnWhatTheyShould()
    {
      Recorder recorder = new Recorder();
      MessageFilter filter = new MessageFilter(recorder);
      filter.Log(MessageType.Debug, "a");
      // With Debug off, debug messages are dropped but info still passes, so the recorder sees
      // only "a" and "c".
      filter.Debug = false;
      filter.Log(MessageType.Debug, "b");
      filter.Log(MessageType.Info, "c");
      Assert.Equal(new[] { "a", "c" }, recorder.Logged);

      MessageLogCollector quiet = new MessageLogCollector(recorder);
      quiet.Log(MessageType.Debug, "d");
      quiet.Log(MessageType.Error, "e");
      quiet.Log(MessageType.StartTask, "f");
      Assert.Equal(new[] { "Error e" }, quiet.Messages);
      Assert.Equal(new[] { 0, 0, 1 }, new[] { quiet.Debugs, quiet.Infos, quiet.Errors });
      // The recorder held two messages before this collector, so all three of d, e and f were
      // forwarded, though only the error was kept in Messages.
      Assert.Equal(5, recorder.Logged.Count);

      // With no target and true as second argument, every type is kept, prefixed with its full
      // type name; Reset empties the list and zeroes the counters.
      MessageLogCollector all = new MessageLogCollector(null, true);
      all.Log(MessageType.Debug, "g");
      all.Log(MessageType.Info, "h");
      all.Log(MessageType.Warn, "i");
      all.Log(MessageType.Fatal, "j");
      Assert.Equal(new[] { "Debug g", "Information h", "Warning i", "Fatal j" }, all.Messages);
      all.Reset();
      Assert.Empty(all.Messages);
      Assert.Equal(0, all.Warnings + all.Fatals + all.Debugs + all.Infos);
    }
  }
}
