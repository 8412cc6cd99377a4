namespace Reader.Shared.Objects.Epub
{
    /// <summary>
    /// Тег NCX описывающий одну тему оглавления.
    /// </summary>
    public class NavPoint
    {
        /// <summary>
        /// 	The visible text as used in the navigational guide.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The location within the target document. None implies "top of file."
        /// </summary>
        public string ContentSource { get; set; }

        /// <summary>
        /// Index of the word where this contents entry begins in the laid-out text.
        /// </summary>
        public int StartingWordIndex { get; set; }

        /// <summary>
        /// The location within the target document. None implies "top of file."
        /// </summary>
        public string Anchor { get; set; }

        /// <summary>
        /// -1 means no child index has been set.
        /// </summary>
        int childIndex = -1;
        public int ChildIndex { get { return childIndex; } set { childIndex = value; } }

        public int AnchorIndex { get; set; }
    }
}
