namespace Nornelin.DataModel.Objects
{
    /// <summary>
    /// One of the library's sorting choices, with its localized name.
    /// </summary>
    public class SortingOption
    {
        public SortingOptions Id { get; set; }

        public string DisplayName { get; set; }
    }
}
