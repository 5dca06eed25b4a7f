using System;
using Newtonsoft.Json;

namespace DravaVo.Base.Hybrid.Data
{
    /// <summary>
    /// Properties map to camelCase JSON keys. Missing keys keep defaults: false flags, null
    /// strings, and ErrorCode 0, which matches no named ScriptErrorCode.
    /// </summary>
    public class ScriptResultDataIn
    {
		/// <summary>
		/// Returns the success status of the actual executed script.
		/// </summary>
		[JsonProperty("success")]
		public bool Success { get; set; }

        /// <summary>
        ///  Returns is an error status of the actual executed script.
        /// </summary>
        [JsonProperty("hasError")]
        public bool HasError { get; set; }

        /// <summary>
        /// Returns the error message of the actual script.
        /// </summary>
        [JsonProperty("errorMessage")]
        public String ErrorMessage { get; set; }

        /// <summary>
        /// Returns the error type of the actual script.
        /// </summary>
        [JsonProperty("errorType")]
        public String ErrorType { get; set; }

        /// <summary>
        /// Returns the error code of the actual script.
        /// </summary>
        [JsonProperty("errorCode")]
        public ScriptErrorCode ErrorCode { get; set; }
	}
}
