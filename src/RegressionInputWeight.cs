namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Wrapper class for holding weight information of a Regression
    /// </summary>
    public class RegressionInputWeight
    {
        #region Private Variables
        private WeightType _weightType;
        private object _parentObject;
        private string _name;
        /// <summary>
        /// New weights start dirty, so they count as unsaved until cleared.
        /// </summary>
        private bool _isDirty = true;
        /// <summary>
        /// Defaults to 1.0, so a weight left unset does not scale a product of weights.
        /// </summary>
        private double _weight = 1.0;
        #endregion

        #region Public Methods
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RegressionInputWeight()
        {

        }
        #endregion

        #region IsDirty Property
        /// <summary>
        /// Weights are dirty if feedfrom data has changed
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                // Only this flag; subclasses may extend it to children.
                _isDirty = value;
            }
        }
        #endregion

        #region Weight Type Property
        /// <summary>
        /// Weight type specified by the enum WeightType
        /// </summary>
        public WeightType WeightType
        {
            get
            {
                return _weightType;
            }
            set
            {
                // Every setter marks the object dirty, even when the value is unchanged.
                _weightType = value;
                _isDirty = true;
            }
        }
        #endregion

        #region Parent Object Property
        /// <summary>
        /// Parent object to for this weight
        /// </summary>
        public object ParentObject
        {
            get
            {
                return _parentObject;
            }
            set
            {
                _parentObject = value;
                _isDirty = true;
            }
        }
        #endregion

        #region Weight Property
        /// <summary>
        /// Weight relative to the parent object
        /// </summary>
        public double Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                _weight = value;
                _isDirty = true;
            }
        }
        #endregion

        #region Name Property
        /// <summary>
        /// Name of the weighting object - could be the feedstock name 
        /// for a FeedstockWeights object whose parent is a FeedTypeWeights
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                _isDirty = true;
            }
        }
        #endregion
    }
}
