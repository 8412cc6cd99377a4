/*
 * Describes a client device by its id, type and resolution.
 */
using System;

namespace Nornelin.Api.Data.Models
{
    public class ApiDevice
    {
        public Guid Id { get; set; }
        public ApiDeviceType Type { get; set; }
        public ApiDeviceResolution Resolution { get; set; }
    }
}
