namespace Nornelin.Settings
{
    /// <summary>
    /// Fixed settings of the reader.
    /// </summary>
    public static class ReaderSettings
    {
        /// <summary>
        /// The length of a page-turn animation, in milliseconds.
        /// </summary>
        public static int GetAnimationSpeedInt()
        {
            return 600;
        }
    }
}
