/*
 * Evaluates by recursive descent, one method per precedence level. Expression handles + and -,
 * Term handles * and /, Unary handles signs and ^, and Primary handles numbers, parentheses and
 * names. Each level calls the next tighter one, and parentheses and arguments call back into
 * Expression. All methods share the text and a cursor, which Value resets before each parse, so
 * one instance parses one equation at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// Evaluates an arithmetic expression: numbers (invariant culture, with exponents), + - * / ^,
  /// unary minus, parentheses and names. A name, with an optional argument list, is resolved
  /// through OnCheck and then OnValue, which are handed CallbackData. A name that is refused, or
  /// text that does not parse, throws an ArithmeticException.
  /// </summary>
  public class Arithmetic
  {
    /// <summary>
    /// Gets the name and the number of arguments; returning false refuses the name, and checkData
    /// is handed on unchanged to the value delegate.
    /// </summary>
    public delegate bool ArithmeticCheckDelegate(object callbackData, string name, int noParam, out object checkData);
    public delegate bool ArithmeticValueDelegate(object callbackData, object checkData, object[] parameters, out object result);

    private string _equation = string.Empty;
    private object _callbackData;
    private ArithmeticCheckDelegate _onCheck;
    private ArithmeticValueDelegate _onValue;
    private string _text;
    private int _pos;

    public string Equation
    {
      get { return _equation; }
      // Null becomes empty text, which Primary rejects with "unexpected end".
      set { _equation = value ?? string.Empty; }
    }

    public object CallbackData
    {
      set { _callbackData = value; }
    }

    public ArithmeticCheckDelegate OnCheck
    {
      set { _onCheck = value; }
    }

    public ArithmeticValueDelegate OnValue
    {
      set { _onValue = value; }
    }

    /// <summary>
    /// Evaluates Equation.
    /// </summary>
    public double Value
    {
      get
      {
        // Value keeps a copy of the equation, so error messages quote the text that was actually
        // parsed.
        _text = _equation;
        _pos = 0;
        double value = Expression();
        SkipBlanks();
        // Catches trailing text that no level consumed: for "2 3", Expression stops after 2 and
        // this throws "unexpected '3'".
        if (_pos < _text.Length)
          throw Error("unexpected '" + _text[_pos] + "'");
        return value;
      }
    }

    /// <summary>
    /// Evaluates text that names nothing.
    /// </summary>
    public static double Evaluate(string text)
    {
      Arithmetic arithmetic = new Arithmetic();
      arithmetic.Equation = text;
      return arithmetic.Value;
    }

    private ArithmeticException Error(string message)
    {
      return new ArithmeticException(string.Format(CultureInfo.CurrentCulture, "Cannot evaluate '{0}': {1}", _text, message));
    }

    private void SkipBlanks()
    {
      while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
        _pos++;
    }

    private bool Accept(char c)
    {
      SkipBlanks();
      if (_pos < _text.Length && _text[_pos] == c)
      {
        _pos++;
        return true;
      }
      return false;
    }

    private double Expression()
    {
      // The loop applies the operators left to right: 8 - 3 - 2 is (8 - 3) - 2 = 3.
      double value = Term();
      while (true)
      {
        if (Accept('+'))
          value += Term();
        else if (Accept('-'))
          value -= Term();
        else
          return value;
      }
    }

    private double Term()
    {
      double value = Unary();
      while (true)
      {
        if (Accept('*'))
          value *= Unary();
        else if (Accept('/'))
          value /= Unary();
        else
          return value;
      }
    }

    private double Unary()
    {
      // Signs may repeat: "--2" is 2. The exponent after ^ is parsed by Unary, so 2^-1 is 0.5.
      if (Accept('-'))
        return -Unary();
      if (Accept('+'))
        return Unary();
      double value = Primary();
      // The power binds tighter than unary minus and to the right: -2^2 is -4, 2^3^2 is 512.
      if (Accept('^'))
        value = Math.Pow(value, Unary());
      return value;
    }

    private double Primary()
    {
      SkipBlanks();
      if (_pos >= _text.Length)
        throw Error("unexpected end");
      char c = _text[_pos];
      if (Accept('('))
      {
        double value = Expression();
        if (!Accept(')'))
          throw Error("')' expected");
        return value;
      }
      // A number may start with a digit or a dot, and a name with a letter or an underscore;
      // anything else is an error.
      if (char.IsDigit(c) || c == '.')
        return Number();
      if (char.IsLetter(c) || c == '_')
        return Name();
      throw Error("unexpected '" + c + "'");
    }

    private double Number()
    {
      int start = _pos;
      // Digits and dots are taken together, so "1.2.3" is read whole and then fails to parse as a
      // bad number.
      while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
        _pos++;
      if (_pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E'))
      {
        int mantissaEnd = _pos++;
        if (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
          _pos++;
        if (_pos < _text.Length && char.IsDigit(_text[_pos]))
        {
          while (_pos < _text.Length && char.IsDigit(_text[_pos]))
            _pos++;
        }
        else
          _pos = mantissaEnd;
      }
      double value;
      // The invariant culture makes the dot the only decimal mark; a lone "." fails here.
      if (!double.TryParse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        throw Error("bad number '" + _text.Substring(start, _pos - start) + "'");
      return value;
    }

    private double Name()
    {
      int start = _pos;
      while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
        _pos++;
      string name = _text.Substring(start, _pos - start);
      List<object> parameters = new List<object>();
      // "f" and "f()" both reach the callbacks with zero arguments.
      if (Accept('('))
      {
        if (!Accept(')'))
        {
          do
            parameters.Add(Expression());
          while (Accept(','));
          if (!Accept(')'))
            throw Error("')' expected");
        }
      }
      object checkData;
      // A callback that was never set counts as a refusal.
      if (_onCheck == null || !_onCheck(_callbackData, name, parameters.Count, out checkData))
        throw Error("unknown name '" + name + "'");
      object result;
      if (_onValue == null || !_onValue(_callbackData, checkData, parameters.ToArray(), out result))
        throw Error("no value for '" + name + "'");
      return Convert.ToDouble(result, CultureInfo.InvariantCulture);
    }
  }
}
