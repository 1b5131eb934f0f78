namespace SevenZip
{
    /// <summary>
    /// Provides the fields that represent properties idenitifiers for compressing.
    /// </summary>
    public interface ISetCoderProperties
    {
        /// <summary>
        /// The two arrays are paired by index, so each property value must sit at the same position
        /// as its CoderPropID.
        /// </summary>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }
}
