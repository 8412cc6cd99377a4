/*
 * Names the three page positions used in flipping: current, previous, next.
 */
namespace Nornelin.Controls.PageFlipping
{
    public enum PagePlace
    {
        Current,
        Previous,
        Next
    }
}
