/*
 * Checks helpers from the shared libraries: the expression evaluator with and without named
 * callbacks, Powell minimisation in RootN, enum parsing with a default, comma splitting, and the
 * message collector's counts. The class joins no test collection and uses no ECSupport list.
 */
using System;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using BelneLia.ProcessTools.Maths;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  public class LibraryTests
  {
    [Fact]
    public void ArithmeticKeepsPrecedenceAndUnaryMinus()
    {
      Assert.Equal(7.0, Arithmetic.Evaluate("1 + 2 * 3"));
      // The power binds tighter than the leading minus: −(2²) = −4.
      Assert.Equal(-4.0, Arithmetic.Evaluate("-2^2"));
      Assert.Equal(9.0, Arithmetic.Evaluate("-(1 - 4) * 3"));
      // 2.5E3 is read as 2500, and 2500 / 5 = 500.
      Assert.Equal(2.5e3 / 5, Arithmetic.Evaluate("2.5E3/5"), 9);
      // An unclosed bracket raises ArithmeticException.
      Assert.Throws<ArithmeticException>(() => Arithmetic.Evaluate("2 * (3"));
    }

    [Fact]
    public void ArithmeticResolvesNamesThroughTheCallbacks()
    {
      Arithmetic arithmetic = new Arithmetic();
      arithmetic.CallbackData = 10.0;
      // OnCheck accepts "x" with any argument count and "scale" only with one. The checkData it
      // sets is handed back to OnValue.
      arithmetic.OnCheck = delegate(object data, string name, int noParam, out object checkData)
      {
        checkData = name;
        return name == "x" || (name == "scale" && noParam == 1);
      };
      arithmetic.OnValue = delegate(object data, object checkData, object[] parameters, out object result)
      {
        // "x" gives CallbackData, 10, and scale(p) gives 10 × p, so "x + scale(2 + 1)" = 10 + 10 ×
        // 3 = 40.
        result = (string)checkData == "x" ? (double)data : (double)data * (double)parameters[0];
        return true;
      };
      arithmetic.Equation = "x + scale(2 + 1)";
      Assert.Equal(40.0, arithmetic.Value);

      arithmetic.Equation = "y + 1";
      // OnCheck refuses "y", so reading Value throws.
      Assert.Throws<ArithmeticException>(() => arithmetic.Value);
    }

    [Fact]
    public void PowellFindsTheMinimum()
    {
      // f = (x0 − 3)² + 10(x0 + x1 − 1)² + 0.5 has its minimum of 0.5 at x0 = 3, x1 = −2.
      double minimum = new RootN { Tolerance = 1.0E-10, IterationLimit = 200 }.Powell(
        delegate(double[] x) { return Math.Pow(x[0] - 3.0, 2) + 10.0 * Math.Pow(x[1] + x[0] - 1.0, 2) + 0.5; },
        new double[] { 0.0, 0.0 });
      Assert.Equal(0.5, minimum, 6);
    }

    [Fact]
    public void ParseEnumIgnoresCaseAndFallsBackToTheDefault()
    {
      // Case is ignored, and an unknown text or null gives the supplied default.
      Assert.Equal(IndexType.Ratio, Support.ParseEnum(typeof(IndexType), "ratio", IndexType.Single));
      Assert.Equal(IndexType.Single, Support.ParseEnum(typeof(IndexType), "Unknown", IndexType.Single));
      Assert.Equal(IndexType.Max, Support.ParseEnum(typeof(IndexType), null, IndexType.Max));
    }

    [Fact]
    public void CommaTakesTheFirstField()
    {
      string line = "1.5,2,,3";
      // Comma returns the text before the first comma and leaves the rest, empty fields included,
      // in line.
      Assert.Equal("1.5", StringFunctions.Comma(ref line));
      Assert.Equal("2,,3", line);
      line = "last";
      // Without a comma, the whole text is returned and line is left empty.
      Assert.Equal("last", StringFunctions.Comma(ref line));
      Assert.Equal(string.Empty, line);
    }

    [Fact]
    public void CollectorCountsWarningsLoggedByTheirLongName()
    {
      MessageLogCollector collector = new MessageLogCollector(null);
      collector.Log(MessageType.Warning, "hot");
      collector.Log(MessageType.Information, "dropped");
      collector.Log(MessageType.FatalError, "stop");
      // The information message is dropped. The warning and the fatal error are each counted and
      // kept.
      Assert.Equal(1, collector.Warnings);
      Assert.Equal(1, collector.Fatals);
      Assert.Equal(2, collector.Messages.Count);
    }
  }
}
