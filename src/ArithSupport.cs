/*
 * Turns user-entered text into a double. It first tries culture-aware number parsing and, only if
 * that fails, hands the text to Arithmetic.Evaluate. The Control and cell overloads write an
 * evaluated result back, so a typed expression is replaced by its number. The Parse wrappers
 * return NaN on failure, except Parse(string), which lets Evaluate's exceptions through.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// ArithSupport class supports arithmetic expression evaluation
    /// When a number can't be parsed directly, the Arithmetic class is used to evaluate the expression
    /// </summary>
    public static class ArithSupport
    {
        public static bool TryParse(Control control, out double value)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            // NumberStyles.Any in the current culture accepts signs, thousands separators,
            // exponents and currency symbols, so plain numbers never reach the evaluator and the
            // text is left as typed.
            if (double.TryParse(control.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                return true;
            try
            {
                value = Arithmetic.Evaluate(control.Text);
                // G6 keeps six significant digits: 0.123456789 is shown as 0.123457, while the out
                // value keeps full precision.
                control.Text = value.ToString("G6", CultureInfo.CurrentCulture);
                return true;
            }
            catch
            {
                // The bare catch turns any evaluation failure into false with NaN, and the control
                // text stays as typed.
                value = double.NaN;
                return false;
            }
        }

        public static bool TryParse(DataGridViewCell cell, out double value)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");
            // A null cell value is parsed as an empty string.
            string text = cell.Value == null ? string.Empty : cell.Value.ToString();
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                return true;
            try
            {
                value = Arithmetic.Evaluate(text);
                // Editing convenience, replace text with result
                cell.Value = value.ToString("G6", CultureInfo.CurrentCulture);
                return true;
            }
            catch
            {
                value = double.NaN;
                return false;
            }
        }
 
        public static bool TryParse(string text, out double value)
        {
            if (text == null)
            {
                value = double.NaN;
                return false;
            }
            // remove leading trailing whitespace
            text = text.Trim();
            // Null and whitespace-only text return false without calling the evaluator.
            if (text.Length == 0)
            {
                value = double.NaN;
                return false;
            }
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                return true;
            try
            {
                value = Arithmetic.Evaluate(text);
                return true;
            }
            catch
            {
                value = double.NaN;
                return false;
            }
        }

        public static double Parse(string text)
        {
            double value;
            // Unlike TryParse(string), the text is not trimmed here, and exceptions from Evaluate
            // reach the caller.
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
                return value;
            return Arithmetic.Evaluate(text);
        }

        public static double Parse(TextBox textBox)
        {
            double value;
            if (TryParse(textBox, out value))
                return value;
            return double.NaN;
        }

        public static double Parse(DataGridViewCell cell)
        {
            double value;
            if (TryParse(cell, out value))
                return value;
            return double.NaN;
        }
     }
}
