using System;
using System.Globalization;
using System.Xml;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Points to a FeedstockType and provides
    /// fractional information for use with a blend set.
    /// </summary>
    public class BlendSetFeedType
    {
        private BlendSet _blendSet;
        private FeedstockType _feedType;


        /// <summary>
        /// To hold countereffect of min flow and min percent.
        /// </summary>
        private double _minFlow = -1;

        /// <summary>
        /// To hold countereffect of max flow and max percent.
        /// </summary>
        private double _maxFlow = -1;

        /// <summary>
        /// To hold countereffect of min flow and min percent.
        /// </summary>
        private double _minPercent = -1;

        /// <summary>
        /// To hold countereffect of max flow and max percent.
        /// </summary>
        private double _maxPercent = -1;

        /// <summary>
        /// BlendSet that owns the BlendSetFeedType.
        /// </summary>
        public BlendSet BlendSet
        {
            get
            {
                return _blendSet;
            }
            set
            {
                _blendSet = value;
            }
        }

        /// <summary>
        /// FeedstockType corresponding to the data in this class.
        /// </summary>
        public FeedstockType FeedType
        {
            get
            {
                return _feedType;
            }
            set
            {
                _feedType = value;
            }
        }

        /// <summary>
        /// Lower end of the flowrange allowed (package).
        /// </summary>
        public double MinFlow
        {
            get
            {
                return _minFlow;
            }
            set
            {
                // -1 is always accepted and clears the limit. Other values must stay within the
                // set's total capacity (MaxFlow × furnaces), be at most MaxFlow, and be consistent
                // with MaxPercent. For example, with capacity 100 and MaxPercent 30, a MinFlow of
                // 40 is rejected.
                if (value == -1 || (value >= 0 &&
                                    value <= _blendSet.MaxFlow * _blendSet.NumberOfFurnaces &&
                                    (value <= _maxFlow || _maxFlow == -1) &&
                                    (value / (_blendSet.MaxFlow * _blendSet.NumberOfFurnaces) <= _maxPercent / 100.0 ||
                                     _maxPercent == -1)))
                {
                    _minFlow = value;
                }
            }
        }

        /// <summary>
        /// Upper end of the flowrange allowed (package).
        /// </summary>
        public double MaxFlow
        {
            get
            {
                return _maxFlow;
            }
            set
            {
                // The percent check divides by the minimum total flow (MinFlow × furnaces). For
                // example, with minimum total 50 and MinPercent 20, MaxFlow must be at least 10.
                if (value == -1 ||
                        (value >= 0 &&
                        value <= _blendSet.MaxFlow * _blendSet.NumberOfFurnaces &&
                        value >= _minFlow &&
                        value / (_blendSet.MinFlow * _blendSet.NumberOfFurnaces) >= _minPercent / 100.0)
                   )
                    _maxFlow = value;
            }
        }

        public double MinPercent
        {
            get
            {
                return _minPercent;
            }
            set
            {
                // The limit is rejected when this percent of the minimum total flow would need
                // more than MaxFlow.
                if (value == -1 || (value >= 0 && value <= 100 &&
                    (value <= _maxPercent || _maxPercent == -1) &&
                    (value / 100.0 <= _maxFlow / (_blendSet.MinFlow * _blendSet.NumberOfFurnaces) ||
                     _maxFlow == -1)))
                {
                    _minPercent = value;
                }
            }
        }

        public double MaxPercent
        {
            get
            {
                return _maxPercent;
            }
            set
            {
                // The limit is rejected when this percent of the maximum capacity could not hold
                // MinFlow.
                if (value == -1 || (value >= 0 &&
                        value <= 100 &&
                        value >= _minPercent &&
                        value / 100.0 >= _minFlow / (_blendSet.MaxFlow * _blendSet.NumberOfFurnaces)))
                    _maxPercent = value;
            }
        }

        /// <summary>
        /// Lower end of the flowrange allowed (package), formatted with Display of MassFlowrate.
        /// </summary>
        public string MinFlowText
        {
            get
            {
                if (_minFlow == -1)
                    return string.Empty;
                return Units.MassFlowrate.Display.External(_minFlow).ToString("N2", CultureInfo.CurrentCulture);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty string clears the limit through the setter. The percent text
                    // setters write the field directly instead.
                    MinFlow = -1;
                    return;
                }

                double val;
                // This parse uses the current culture with default styles, while MaxFlowText
                // passes NumberStyles.Any. Input is converted from display units to internal units
                // before it is validated.
                if (double.TryParse(value, out val))
                {
                    if (val >= 0)
                    {
                        MinFlow = Units.MassFlowrate.Display.Internal(val);
                    }

                }
            }
        }

        /// <summary>
        /// Upper end of the flowrange allowed (package), formatted with Display of MassFlowrate.
        /// </summary>
        public string MaxFlowText
        {
            get
            {
                if (_maxFlow == -1)
                    return string.Empty;
                return Units.MassFlowrate.Display.External(_maxFlow).ToString("N2", CultureInfo.CurrentCulture);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    MaxFlow = -1;
                    return;
                }

                double val;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out val))
                {
                    if (val >= 0)
                    {
                        MaxFlow = Units.MassFlowrate.Display.Internal(val);
                    }

                }
            }
        }

        /// <summary>
        /// Lower end of the percentage range allowed, formatted with the current culture.
        /// </summary>
        public string MinPercentText
        {
            get
            {
                if (_minPercent == -1)
                    return string.Empty;
                return _minPercent.ToString(CultureInfo.CurrentCulture);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // This bypasses the MinPercent checks. Clearing never needs them, since -1 is
                    // always accepted.
                    _minPercent = -1; return;
                }

                double val;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out val))
                {
                    if (val >= 0 && val <= 100)
                        MinPercent = val;
                }
            }
        }

        /// <summary>
        /// Upper end of the percentage range allowed, formatted with the current culture.
        /// </summary>
        public string MaxPercentText
        {
            get
            {
                if (_maxPercent == -1)
                    return string.Empty;
                return _maxPercent.ToString(CultureInfo.CurrentCulture);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _maxPercent = -1; return;
                }

                double val;
                if (double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out val))
                {
                    if (val >= 0 && val <= 100)
                        MaxPercent = val;
                }
            }
        }

        /// <summary>
        /// Convenience property to easily display the FeedstockType name.
        /// </summary>
        public string TypeName
        {
            get
            {
                if (_feedType != null)
                    return _feedType.Name;
                return string.Empty;
            }
        }

        /// <summary>
        /// Convenience property to easily retrieve the mimimum fraction
        /// to aid in calculating blend compositions.
        /// </summary>
        public double MinEffectiveFraction
        {
            get
            {
                // The effective minimum is the stricter of the flow-based and percent-based
                // limits, and never below 0. For example, MinFlow 20 with capacity 100 gives 0.2,
                // and MinPercent 30 gives 0.3, so the result is 0.3.
                return Math.Max(Math.Max(0,
                 this._minFlow / (_blendSet.MaxFlow * _blendSet.NumberOfFurnaces)), this._minPercent / 100);
            }
        }

        /// <summary>
        /// Convenience property to easily retrieve the maximum fraction
        /// to aid in calculating blend compositions.
        /// </summary>
        public double MaxEffectiveFraction
        {
            get
            {
                double maxFrac = 1;
                // A negative limit means unset and is skipped. The result is capped at 1. For
                // example, MaxFlow 40 with minimum total 80 gives 0.5.
                if (_maxFlow >= 0)
                    maxFrac = Math.Min(maxFrac, _maxFlow / (_blendSet.MinFlow * _blendSet.NumberOfFurnaces));
                if (_maxPercent >= 0)
                    maxFrac = Math.Min(maxFrac, _maxPercent / 100);
                return maxFrac;
            }
        }

        /// <summary>
        /// Convenience property to show the effect of
        /// MinEffectiveFraction and MaxEffectiveFraction in percent.
        /// </summary>
        public string EffectivePercent
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:N1} - {1:N1}",
                        MinEffectiveFraction * 100,
                        MaxEffectiveFraction * 100);
            }
        }

        /// <summary>
        /// Prepare an xml snippet from this object, saving to writer parameter.
        /// </summary>
        /// <param name="writer">XmlWriter to write to.</param>
        public void WriteToXml(XmlWriter writer)
        {
            if (writer == null)
                return;

            writer.WriteStartElement("blendSetFeedType");   // BEGIN: blendSetFeedType
            try
            {
                writer.WriteAttributeString("feedstockType", TypeName);
                // Unset limits are written as -1, and ReadFromXml restores that value as unset.
                writer.WriteAttributeString("minimumFlow", (MinFlow).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("maximumFlow", (MaxFlow).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("minimumPercent", (MinPercent).ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("maximumPercent", (MaxPercent).ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                writer.WriteEndElement();   // END: blendSetFeedType
            }
        }
    }
}
