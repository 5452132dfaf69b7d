namespace CoCheckApp
{
    /// <summary>
    /// A value type, so assignment copies both fields. A default instance has both strings null.
    /// </summary>
    public struct DriverStoreEntry
    {
        /// <summary>
        /// Entry path in Driver Store
        /// </summary>
        public string DriverPublishedName;
        /// <summary>
        /// Name of the original Driver INF file when it was added to Driver Store
        /// </summary>
        public string DriverInfName;
    }
}
