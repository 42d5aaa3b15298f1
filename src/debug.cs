namespace libUtilCommon
{
    /// <summary>
    /// Debug tag.
    /// </summary>
    static class debug
    {
        /// <summary>
        /// Log tag used by the pipe client as well.
        /// </summary>
        public const string strLogTag = "-SERIALIZER-";
    }
}
