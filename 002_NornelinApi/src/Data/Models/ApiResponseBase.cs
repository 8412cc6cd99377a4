/*
 * Common envelope for the response types: a success flag, field validation errors and the API
 * version.
 */
using System.Collections.Generic;

namespace Nornelin.Api.Data.Models
{
    public abstract class ApiResponseBase
    {
        public bool Success { get; set; }

        public IReadOnlyCollection<ApiValidationError> ValidationErrors { get; set; }

        public string ApiVersion { get; set; }
    }
}
