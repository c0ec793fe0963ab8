/*
 * Checks a feedstock's PINA analysis against ranges from an XML correlations file in the
 * executable's folder, and turns that analysis into a full component composition using equations
 * from the same file. Both public methods choose the file by the analysis's PinaType. CheckPINA
 * compares selected analysis values with each parameter node's bounds. ConvertPINAToFull stores
 * the analysis in _pinaData, zeroes the composition, evaluates each component's equation through
 * the lazily built Arithmetic evaluator, and then normalises the result. The evaluator reads
 * variables through ArithmeticCheck and ArithmeticValue, which read _pinaData, so that field must
 * be set before any equation is evaluated.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Converts feedstocks from one form to another.
    /// </summary>
    public class PINAConversion
    {
        /// <summary>
        /// The analysis that ArithmeticValue reads. ConvertPINAToFull sets it and it is not cleared
        /// afterwards.
        /// </summary>
        private PinaCharacterisation _pinaData = null;

        /// <summary>
        /// File names only; both methods combine them with the executable's directory when loading.
        /// </summary>
        private const string NAPHTHA_CORRELATIONS = "PINACorrelations.xml";
        private const string GASOIL_CORRELATIONS = "";
        private const string WIDEBOILING_CORRELATIONS = "";
        /// <summary>
        /// Built on first use by the Function property, which also attaches the callbacks.
        /// </summary>
        private Arithmetic _function = null;

        /// <summary>
        /// Checks that the PINA analysis of a feedstock is valid.
        /// </summary>
        /// <param name="log">The logging interface.</param>
        /// <param name="feedstock">The feedstock to check.</param>
        /// <returns>True if the feedstock is valid; False otherwise.</returns>
        public bool CheckPINA(IMessage log, SRFeedstock feedstock)
        {
            // A null feedstock throws here, whereas ConvertPINAToFull returns false for null.
            if (feedstock == null)
            {
                throw new ArgumentNullException("feedstock", Resources.InvalidFeedstock);
            }

            string correlationsFile = "";
                     // A PinaType not listed here leaves the name empty, which makes the check
                     // fail below.
                     switch (feedstock.PinaAnalysis.Type)
                     {
                         case PinaType.Naphtha:
                             correlationsFile = NAPHTHA_CORRELATIONS;
                             break;
                         case PinaType.GasOil:
                             correlationsFile = GASOIL_CORRELATIONS;
                             break;
                         case PinaType.WideBoiling:
                             correlationsFile = WIDEBOILING_CORRELATIONS;
                             break;
                     }

            if (string.IsNullOrEmpty(correlationsFile))
            {
                return false;
            }

            // The file is loaded on every call. Load or parse exceptions are not caught in this
            // method and reach the caller.
            XPathDocument correlationsDocument = new XPathDocument(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), correlationsFile));

            XPathNodeIterator allDataNodes = correlationsDocument.CreateNavigator().Select("//parameter");
            while (allDataNodes.MoveNext())
            {
                XPathNavigator node = allDataNodes.Current;
                string name = node.GetAttribute("name", "");
                double minValue = XmlConvert.ToDouble(node.GetAttribute("minValue", ""));
                double maxValue = XmlConvert.ToDouble(node.GetAttribute("maxValue", ""));
                // A parameter name matched by none of the branches below keeps 0.0, so that node
                // passes only if its range contains zero.
                double val = 0.0;

                // Names are matched without regard to case here, unlike the case-sensitive
                // matching in ArithmeticCheck.
                if (string.Compare(name, "astmInitialBP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.AstmInitBP;
                }
                else if (string.Compare(name, "astm10BP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Astm10BP;
                }
                else if (string.Compare(name, "astm30BP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Astm30BP;
                }
                else if (string.Compare(name, "astm50BP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Astm50BP;
                }
                else if (string.Compare(name, "astm70BP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Astm70BP;
                }
                else if (string.Compare(name, "astm90BP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Astm90BP;
                }
                else if (string.Compare(name, "astmFinalBP", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.AstmFinalBP;
                    // For a naphtha whose 95% point is above the constant, the 95% point is
                    // checked against the final-point bounds instead of the final point.
                    if (feedstock.PinaAnalysis.Type == PinaType.Naphtha && feedstock.PinaAnalysis.Astm95BP > Constants.C102_ZEROCELSIUSINKELVIN)
                    {
                        val = feedstock.PinaAnalysis.Astm95BP;
                    }
                }
                else if (string.Compare(name, "astm50BPDelta", true, CultureInfo.InvariantCulture) == 0)
                {                            
                    // Spread from initial to 50% point, e.g. 370 - 310 = 60.
                    val = feedstock.PinaAnalysis.Astm50BP - feedstock.PinaAnalysis.AstmInitBP;
                }
                else if (string.Compare(name, "astmFinalBPDelta", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.AstmFinalBP;
                    if (feedstock.PinaAnalysis.Type == PinaType.Naphtha && feedstock.PinaAnalysis.Astm95BP > Constants.C102_ZEROCELSIUSINKELVIN)
                    {
                        val = feedstock.PinaAnalysis.Astm95BP;
                    }
                    // With the same substitution as the final point, e.g. a naphtha with a 95%
                    // point of 440 and a 50% point of 370 gives 70.
                    val -= feedstock.PinaAnalysis.Astm50BP;
                }
                else if (string.Compare(name, "normalParaffins", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.PinaNormalParaffins;
                }
                else if (string.Compare(name, "isoParaffins", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.PinaIsoParaffins;
                }
                else if (string.Compare(name, "naphthenics", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.PinaNaphthenics;
                }
                else if (string.Compare(name, "specificGravity", true, CultureInfo.InvariantCulture) == 0)
                {
                    val = feedstock.PinaAnalysis.Density;
                }

                // Bounds are inclusive, and the first parameter out of range ends the check.
                if ((val < minValue) || (val > maxValue))
                {
                    return false;
                }
            }

            // Reached when every parameter node is in range, which includes a file with no
            // parameter nodes.
            return true;
        }

        /// <summary>
        /// Converts the Pona feedstock to a Full type feedstock.
        /// </summary>
        /// <param name="log">Logging interface.</param>
        /// <param name="feedstock">Feedstock to convert.</param>
        /// <returns>True if converted, false otherwise.</returns>
        public bool ConvertPINAToFull(IMessage log, SRFeedstock feedstock)
        {
            if (feedstock == null)
            {
                return false;
            }

            // Stored before the validity check because the equation callbacks read this field, not
            // the feedstock.
            _pinaData = feedstock.PinaAnalysis;

            if (!_pinaData.IsValid)
            {
                if (log != null)
                {
                    log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.PinaConversionError1, feedstock.Name));
                }
                return false;
            }

            // Same file choice as in CheckPINA. A type with no file name returns false without
            // logging.
            string correlationsFile = "";
            switch (feedstock.PinaAnalysis.Type)
            {
                case PinaType.Naphtha:
                    correlationsFile = NAPHTHA_CORRELATIONS;
                    break;
                case PinaType.GasOil:
                    correlationsFile = GASOIL_CORRELATIONS;
                    break;
                case PinaType.WideBoiling:
                    correlationsFile = WIDEBOILING_CORRELATIONS;
                    break;
            }
            if (string.IsNullOrEmpty(correlationsFile))
            {
                return false;
            }

            try
            {
                // Reset first so that a component with no correlation ends at zero after
                // normalisation.
                foreach (ComponentEntry component in feedstock.FullAnalysis.Composition)
                {
                    component.ComponentFraction = 0.0;
                }

                XPathDocument correlationsDocument = new XPathDocument(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), correlationsFile));

                XPathNodeIterator allDataNodes = correlationsDocument.CreateNavigator().Select("//pinaCorrelation");
                while (allDataNodes.MoveNext())
                {
                    XPathNavigator node = allDataNodes.Current;
                    string name = node.GetAttribute("component", "");
                    // The element's text, trimmed, is the equation; the component attribute
                    // selects the target component.
                    string equation = node.Value.Trim();

                    // Setting the equation and then reading Value evaluates it, with variables
                    // resolved through ArithmeticCheck and ArithmeticValue.
                    Function.Equation = equation;
                    // Negative results are clamped, e.g. -0.3 becomes 0.0.
                    feedstock.FullAnalysis.GetComponentByName(name).ComponentFraction = Math.Max(0.0, Function.Value);
                }

                // The composition is normalised over these four component groups. The
                // characterisation type is switched only after every step has succeeded.
                feedstock.FullAnalysis.ProtectedNormalise(ComponentType.Paraffin | ComponentType.Isoparaffin | ComponentType.Naphthenic | ComponentType.Aromatic);
                feedstock.CharacterisationType = CharacterisationType.Full;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from loading the file, is logged and turns into
                // false. Fractions already written, or zeroed above, stay changed, but the
                // characterisation type does not.
                if (log != null)
                {
                    log.Log(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Resources.PinaConversionError2, ex.Message));
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the evaluator once and attaches both callbacks, so later calls reuse the same
        /// instance with a new Equation.
        /// </summary>
        internal Arithmetic Function
        {
            get
            {
                if (_function == null)
                {
                    _function = new Arithmetic();
                    _function.OnCheck = ArithmeticCheck;
                    _function.OnValue = ArithmeticValue;
                }

                return _function;
            }
        }

        /// <summary>
        /// Accepts only these seven exact, case-sensitive variable names. The accepted name is
        /// passed on as checkData so that ArithmeticValue can select the value.
        /// </summary>
        public bool ArithmeticCheck(object callbackData, string name, int noParam, out object checkData)
        {
            checkData = "";

            if (name != "astmInitialBP" && name != "astm50BPDelta" && name != "astmFinalBPDelta" &&
               name != "normalParaffins" && name != "isoParaffins" && name != "naphthenics" && name != "specificGravity")
            {
                return false;
            }
            checkData = name;

            return true;
        }

        /// <summary>
        /// Returns the value as a boxed double from _pinaData. An unknown name leaves result null,
        /// and the method returns false.
        /// </summary>
        public bool ArithmeticValue(object callbackData, object checkData, object[] parameters, out object result)
        {
            result = null;

            string s = (string)checkData;

            if (s == "astmInitialBP")
            {
                result = _pinaData.AstmInitBP;
            }
            else if (s == "astm50BPDelta")
            {
                result = _pinaData.Astm50BP - _pinaData.AstmInitBP;
            }
            else if (s == "astmFinalBPDelta")
            {
                // As in CheckPINA, a naphtha's 95% boiling point above 0 °C stands in for the final
                // boiling point.
                result = (_pinaData.Type == PinaType.Naphtha && _pinaData.Astm95BP > Constants.C102_ZEROCELSIUSINKELVIN ? _pinaData.Astm95BP : _pinaData.AstmFinalBP) - _pinaData.Astm50BP;
            }
            else if (s == "normalParaffins")
            {
                result = _pinaData.PinaNormalParaffins;
            }
            else if (s == "isoParaffins")
            {
                result = _pinaData.PinaIsoParaffins;
            }
            else if (s == "naphthenics")
            {
                result = _pinaData.PinaNaphthenics;
            }
            else if (s == "specificGravity")
            {
                result = _pinaData.Density;
            }            

            return result != null;
        }
    }
}
