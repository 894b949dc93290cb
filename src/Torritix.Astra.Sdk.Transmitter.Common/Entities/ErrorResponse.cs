/*
 * Shapes for service error bodies: a list of errors or a single error, with an optional period
 * during which API calls are disabled.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    public class ApiErrorResponse
    {
        public List<Error> Errors { get; set; }

        public Error Error { get; set; }
        /// <summary>
        /// Null when the service sends no duration.
        /// </summary>
        public int? DisableNextApiCallDurationInSec { get; set; }
    }

    public class Error
    {
        public long? Code { get; set; }
        public string Message { get; set; }
    }

    public class AuthErrorResponse
    {
        public Error Error { get; set; }
    }
}
