/*
 * Which message box button was chosen: LeftButton 0, RightButton 1, Noting 2.
 */
namespace Nornelin.Controls.Popups
{
    public enum CustomMessageBoxResult
    {
        LeftButton = 0,
        RightButton,
        Noting
    }
}
