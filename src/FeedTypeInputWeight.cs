#region using directives
using System.ComponentModel;
#endregion
namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Container class for storing regression weights for feedstock types
    /// </summary>
    public class FeedTypeInputWeight : RegressionInputWeight
    {
        #region Private Member Variables
        BindingList<FeedstockInputWeight> _feedstockWeights;
        #endregion
        #region Constructors
        /// <summary>
        /// Construction from parameters
        /// </summary>
        /// <param name="feedTypeName">The feedstock name matching that in the DB</param>
        /// <param name="regressionSet">The parent regression set</param>
        public FeedTypeInputWeight(string feedTypeName, RegressionDataSet regressionSet)
        {
            WeightType = Common.WeightType.FeedstockType;
            // Null or empty names become "Unknown", so Name is never empty from this constructor.
            if (!string.IsNullOrEmpty(feedTypeName))
            {
                Name = feedTypeName;
            }
            else
            {
                Name = "Unknown";
            }
            ParentRegressionSet = regressionSet;
        }
        #endregion

        #region IsDirty
        /// <summary>
        /// Is member variables are dirty or not
        /// </summary>
        public override bool IsDirty
        {
            // Dirty if this weight or any feedstock weight is dirty.
            get { return (base.IsDirty || AreWeightsDirty()); }
            set
            {
                // Unlike FurnaceHeaderInfo, both true and false are pushed down to the children.
                base.IsDirty = value;
                // Apply the same state to all the child objects
                foreach (FeedstockInputWeight feedStck in FeedstockWeights)
                {
                    feedStck.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Check feedstock weight list for any member is dirty or not
        /// </summary>
        /// <returns>bool weightsDirty - true if atleast one is dirty</returns>
        private bool AreWeightsDirty()
        {
            foreach (FeedstockInputWeight feedStck in FeedstockWeights)
            {
                if (feedStck.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region ParentRegressionSet Property
        /// <summary>
        /// Parent set of feedstock type weights
        /// </summary>
        public RegressionDataSet ParentRegressionSet
        {
            get
            {
                // Throws InvalidCastException if ParentObject is not a RegressionDataSet.
                return ((Common.RegressionDataSet)ParentObject);
            }
            set
            {
                ParentObject = value;
            }
        }
        #endregion

        #region Feedstock Weights Property
        /// <summary>
        /// The set of feedstock weights for this type of feedstock
        /// </summary>
        public BindingList<FeedstockInputWeight> FeedstockWeights
        {
            get
            {
                // Created on first access, so FeedstockWeights never returns null.
                if (_feedstockWeights == null)
                {
                    _feedstockWeights = new BindingList<FeedstockInputWeight>();
                }
                return _feedstockWeights;
            }
        }
        #endregion

        #region Get Feedstock Weight
        /// <summary>
        /// Method for getting a specific feedstock from within a feedstock type weights container
        /// </summary>
        /// <param name="feedstockName">Name for the feedstock to be used</param>
        /// <returns>A FeedstockInputWeight object if found, otherwise null</returns>
        public FeedstockInputWeight GetFeedstockWeight(string feedstockName)
        {
            foreach (FeedstockInputWeight feedstockWeight in FeedstockWeights)
            {
                // Exact, case-sensitive match; the first match wins.
                if (feedstockWeight.Name == feedstockName)
                {
                    return feedstockWeight;
                }
            }
            return null;
        }
        #endregion
    }
}
