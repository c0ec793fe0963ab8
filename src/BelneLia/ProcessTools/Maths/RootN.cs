using System;

namespace BelneLia.ProcessTools.Maths
{
  /// <summary>
  /// Minimises a function of several variables by Powell's direction-set method, with a line
  /// search along each direction.
  /// </summary>
  public class RootN
  {
    private const double Golden = 0.381966011250105;
    private double _tolerance = 1.0E-6;
    private int _iterationLimit = 100;

    /// <summary>
    /// The relative decrease of the function over one pass below which the search stops.
    /// </summary>
    public double Tolerance
    {
      set { _tolerance = value; }
    }

    public int IterationLimit
    {
      set { _iterationLimit = value; }
    }

    /// <summary>
    /// Searches from start and returns the smallest function value found.
    /// </summary>
    public double Powell(Func<double[], double> function, double[] start)
    {
      int n = start.Length;
      double[] point = (double[])start.Clone();
      double[][] directions = new double[n][];
      for (int i = 0; i < n; i++)
      {
        directions[i] = new double[n];
        directions[i][i] = 1.0;
      }
      double value = function(point);
      for (int iteration = 0; iteration < _iterationLimit; iteration++)
      {
        double passStart = value;
        double[] pointStart = (double[])point.Clone();
        int biggest = 0;
        double biggestDecrease = 0.0;
        for (int i = 0; i < n; i++)
        {
          double before = value;
          value = LineMinimise(function, point, directions[i], value);
          if (before - value > biggestDecrease)
          {
            biggestDecrease = before - value;
            biggest = i;
          }
        }
        if (2.0 * (passStart - value) <= _tolerance * (Math.Abs(passStart) + Math.Abs(value)) + 1.0E-20)
          break;
        // The overall move of this pass replaces the direction of the largest decrease, so the
        // directions stay independent.
        double[] move = new double[n];
        for (int j = 0; j < n; j++)
          move[j] = point[j] - pointStart[j];
        value = LineMinimise(function, point, move, value);
        directions[biggest] = move;
      }
      return value;
    }

    /// <summary>
    /// Moves point to the smallest value found along direction and returns that value.
    /// </summary>
    private static double LineMinimise(Func<double[], double> function, double[] point, double[] direction, double value)
    {
      Func<double, double> along = delegate(double t)
      {
        double[] trial = new double[point.Length];
        for (int j = 0; j < point.Length; j++)
          trial[j] = point[j] + t * direction[j];
        return function(trial);
      };

      // Bracket a minimum: step downhill, growing the step, until the value rises again.
      double a = 0.0, b = 1.0, fb = along(b), low, high;
      if (fb > value)
      {
        b = -1.0;
        fb = along(b);
      }
      if (fb > value)
      {
        low = -1.0;
        high = 1.0;
      }
      else
      {
        double c = b + (b - a) * 1.618034, fc = along(c);
        for (int i = 0; fc < fb && i < 50; i++)
        {
          a = b;
          b = c;
          fb = fc;
          c = b + (b - a) * 1.618034;
          fc = along(c);
        }
        low = Math.Min(a, c);
        high = Math.Max(a, c);
      }

      // Golden-section search inside the bracket.
      double x1 = low + Golden * (high - low), f1 = along(x1);
      double x2 = high - Golden * (high - low), f2 = along(x2);
      for (int i = 0; i < 100 && high - low > 1.0E-10 * (1.0 + Math.Abs(x1)); i++)
      {
        if (f1 < f2)
        {
          high = x2;
          x2 = x1;
          f2 = f1;
          x1 = low + Golden * (high - low);
          f1 = along(x1);
        }
        else
        {
          low = x1;
          x1 = x2;
          f1 = f2;
          x2 = high - Golden * (high - low);
          f2 = along(x2);
        }
      }
      double best = f1 < f2 ? x1 : x2, fBest = Math.Min(f1, f2);
      if (fBest >= value)
        return value;
      for (int j = 0; j < point.Length; j++)
        point[j] += best * direction[j];
      return fBest;
    }
  }
}
