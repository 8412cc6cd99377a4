/*
 * A client-side position value with its local version stamp.
 */
namespace Nornelin.Api.Data.Models
{
    public class PositionEditor
    {
        public long Value { get; set; }

        public LocalVersion Version { get; set; }
    }
}
