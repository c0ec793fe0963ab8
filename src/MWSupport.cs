/*
 * Reads element counts and molecular weights out of formulas such as C2H6, where each symbol
 * starts with an uppercase letter and may be followed by a count. Two private helpers consume the
 * formula from the front: ExtractString removes the next symbol and ExtractNumber removes its
 * count, which defaults to 1. Element weights are read once from the XML specification supplied by
 * ECSupport into a static dictionary that every call shares.
 */
using System.Xml.XPath;
using System.Collections.Generic;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// MWSupport class continues the molecular weight support found in ECSupport.cs. It has been moved
    /// to a separate class to support file dependencies
    /// </summary>
    public static class MWSupport
    {
        /// <summary>
        /// Maps each element symbol to its weight. It is filled on the first MolecularWeight call
        /// that has a non-empty formula.
        /// </summary>
        static private Dictionary<string, double> _molecularWeights = new Dictionary<string, double>();

        static private string ExtractString(ref string formula)
        {
            string element = "";
            for (int s = 0; s <= formula.Length; s++)
            {
                // Stops at a digit, at an uppercase letter after the first character, or at the
                // end. So "CH4" yields "C" and leaves "H4", while a leading digit yields an empty
                // symbol and consumes nothing.
                if (s == formula.Length || char.IsDigit(formula[s]) || (s > 0 && char.IsUpper(formula[s])))
                {
                    element = formula.Substring(0, s);
                    formula = formula.Substring(s);
                    break;
                }
            }
            return element;
        }

        static private int ExtractNumber(ref string formula)
        {
            int count = 1;

            // With no leading digit the count is 1 and nothing is consumed, as for the C in CH4.
            if (!string.IsNullOrEmpty(formula) && char.IsDigit(formula[0]))
            {
                for (int s = 0; s <= formula.Length; s++)
                {
                    if (s == formula.Length || !char.IsDigit(formula[s]))
                    {
                        count = int.Parse(formula.Substring(0, s), CultureInfo.InvariantCulture);
                        formula = formula.Substring(s);
                        break;
                    }
                }
            }
            return count;
        }

        static public double ElementContent(string formula, string element)
        {
            int elementCount = 0;
            while (!string.IsNullOrEmpty(formula))
            {
                // Matching symbols are summed wherever they appear, so H in CH3OH counts 3 + 1 =
                // 4. Counts of other elements are still consumed so the loop moves on.
                if (ExtractString(ref formula) == element)
                {
                    elementCount += ExtractNumber(ref formula);
                }
                else
                {
                    ExtractNumber(ref formula);
                }
            }
            return elementCount;
        }

        static public double HydrogenContent(string formula)
        {
            return ElementContent(formula, "H");
        }

        static public double CarbonContent(string formula)
        {
            return ElementContent(formula, "C");
        }

        static public double OxygenContent(string formula)
        {
            return ElementContent(formula, "O");
        }

        static public double MolecularWeight(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return 0.0;
            }

            double molecularWeight = 0;
            while (!string.IsNullOrEmpty(formula))
            {
                if (_molecularWeights.Count == 0)
                {
                    XPathNodeIterator iterator = ECSupport.CreateSpyroSpecificationXPathNavigator().Select("//molecularWeights/molecularWeight");
                    if (iterator != null)
                    {
                        while (iterator.MoveNext())
                        {
                            // Weights are parsed with the invariant culture, and Dictionary.Add
                            // throws if two entries share an element attribute.
                            _molecularWeights.Add(iterator.Current.GetAttribute("element", string.Empty), double.Parse(iterator.Current.GetAttribute("weight", string.Empty), CultureInfo.InvariantCulture));
                        }
                    }
                }
                string element = ExtractString(ref formula);
                if (!_molecularWeights.ContainsKey(element))
                {
                    // A single symbol without a known weight makes the whole result 0 rather than
                    // a partial sum.
                    return 0;
                }
                // Each symbol adds its weight times its count; C2H6 gives 2 × weight(C) + 6 ×
                // weight(H).
                molecularWeight += _molecularWeights[element] * ExtractNumber(ref formula);
            }
            return molecularWeight;
        }
    }
}
