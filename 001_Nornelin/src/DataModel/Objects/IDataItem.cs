/*
 * Describes a list item with an identifier, a fill status (Empty, RequestSent, FilledIn), a header
 * flag, and an optional custom template and action id.
 */
using Windows.UI.Xaml;

namespace Nornelin.DataModel.Objects
{
    public enum Status
    {
        Empty,
        RequestSent,
        FilledIn
    }

    public interface IDataItem
    {
        string UniqueIdentifier { get; set; }
        Status Status { get; set; }
        bool IsHeader { get; set; }
        string CustomActionId { get; set; }
        DataTemplate CustomTemplate { get; set; }
    }
}
