using System;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// BlendModel enum enumerates the possibilities to blend lump components
    /// </summary>
    /// <remarks>
    /// If there is only one component in the lump, it is 'Individual'
    /// 'Global' model results when there is more than one, and the model is determined
    /// by Spyro at the time or feedstock characterisation
    /// </remarks>
    public enum BlendModel
    {
        /// <summary>
        /// Individual means the lump has only one component. Global is used when it has more than
        /// one.
        /// </summary>
        Individual,
        Global,
        Absolute
    }

    /// <summary>
    /// BlendSource enum enumerates the possibilities about how blend was derived
    /// </summary>
    public enum BlendSource
    {
        User,
        MidPoint,
        FillIn,
        Bounding,
        Primary
    }

    /// <summary>
    /// CaseType enum enumerates the yield estimates that Spyro can make
    /// </summary>
    /// <remarks>
    /// AllFeeds case means that Spyro produces an a1..a6 yield model,
    /// i.e. it covers ethane->column
    /// SpecifiedFeedType means that Spyro produces 'A', or n feed, yields only
    /// CurrentFeedstock means that Spyro respects a chosen feedstock constraint
    /// and does not produce any other yield model
    /// </remarks>
    public enum CaseType
    {
        /// <summary>
        /// AllFeeds gives the a1..a6 models. SpecifiedFeedType gives only the named feed's yields.
        /// CurrentFeedstock keeps to the chosen feedstock.
        /// </summary>
        AllFeeds,
        SpecifiedFeedType,
        CurrentFeedstock
    }

    /// <summary>
    /// CharacterisationType enum enumerates the ways the feedstock components are characterised
    /// </summary>
    /// <remarks>
    /// If components are Pina they are characterised as Pina, otherwise the feedstock components
    /// are characterised as Paraffins, Naphthenes, Aromatics and Olefins
    /// </remarks>
    public enum CharacterisationType
    {
        /// <summary>
        /// Pina characterises by Pina. Full characterises as paraffins, naphthenes, aromatics and
        /// olefins.
        /// </summary>
        Pina,
        Full
    }

    /// <summary>
    /// ComponentType enum enumerates the types of components that can appear in a lump
    /// </summary>
    public enum ComponentType 
    { 
        /// <summary>
        /// The values are powers of two so they can be combined as bit flags.
        /// </summary>
        Gas=1,
        Paraffin=2,
        Isoparaffin=4,
        Naphthenic=8,
        Aromatic=16,
        Olefin=32,
        Miscellaneous=64
    }

    /// <summary>
    /// FeedStreamType enum enumerates the types of feed an input coil can be configured
    /// with; it is zero based to simplify array access, it was Type-1
    /// </summary>
    public enum FeedStreamType
    {
        /// <summary>Primary feed</summary>
        Feed,
        /// <summary>Ethane recycle feed</summary>
        EthaneRecycle,
        /// <summary>Propane recycle feed</summary>
        PropaneRecycle,
        /// <summary>Other recycle feed</summary>
        OtherRecycle,
        /// <summary>Other fixed feed</summary>
        OtherFixed
    }
}
