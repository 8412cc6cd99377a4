/*
 * Holds two flags: whether the app is paid and whether sharing is on.
 */
namespace Nornelin.SharingContent
{
    public class SharingCondition
    {
        public bool IsPaidApp { get; set; }

        public bool IsSharingOn { get; set; }
    }
}
