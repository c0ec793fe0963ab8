namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Container class for storing all the weights of a given feedstock
    /// </summary>
    public class FeedstockInputWeight : RegressionInputWeight
    {
        #region Constructors
        /// <summary>
        /// Construction from parameters
        /// </summary>
        /// <param name="feedstockName">The feedstock name matching that in the DB</param>
        /// <param name="feedstockTypeWeight">The parent object of this class, the set of feedstock type weights</param>
        public FeedstockInputWeight(string feedstockName, FeedTypeInputWeight feedstockTypeWeight)
        {
            // Setters run in the base class, so the new object starts dirty.
            WeightType = Common.WeightType.Feedstock;
            Name = feedstockName;
            ParentFeedstockTypeWeight = feedstockTypeWeight;
        }
        #endregion

        #region Parent Feedstock Type Weight Property
        /// <summary>
        /// Parent feedstock type weight object
        /// </summary>
        public FeedTypeInputWeight ParentFeedstockTypeWeight
        {
            get
            {
                // Throws InvalidCastException if ParentObject was set to something other than a
                // FeedTypeInputWeight.
                return ((Common.FeedTypeInputWeight)ParentObject);
            }
            set
            {
                ParentObject = value;
            }
        }
        #endregion

        #region Total Weight Property
        /// <summary>
        /// Total weight from parent feed type and this feed type which will be applied to data
        /// </summary>
        public double TotalWeight
        {
            get
            {
                // Product of the feedstock and feed type weights, e.g. 0.5 * 2.0 = 1.0. Throws if
                // there is no parent.
                return (Weight * ParentFeedstockTypeWeight.Weight);
            }
        }
        #endregion
    }
}
