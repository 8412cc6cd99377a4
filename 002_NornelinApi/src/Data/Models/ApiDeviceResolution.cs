/*
 * Device resolution given as an integer width and height.
 */
namespace Nornelin.Api.Data.Models
{
    public sealed class ApiDeviceResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
