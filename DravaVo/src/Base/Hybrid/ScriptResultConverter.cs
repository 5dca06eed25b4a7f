/*
 * Turns a raw script result string into a typed ScriptResultDataIn, substituting an error result
 * when parsing fails.
 */
using System;
using Newtonsoft.Json;
using DravaVo.Base.Hybrid.Data;

namespace DravaVo.Base.Hybrid
{
    public class ScriptResultConverter
    {
        public TType Convert<TType>(string scriptResult) where TType : ScriptResultDataIn
        {
            TType result = default;

            try
            {
                // Unwraps a JSON object returned as an escaped string: "{\"success\":true}" with
                // its outer quotes becomes {"success":true}.
                scriptResult = scriptResult.Replace("\"{", "{").Replace("}\"", "}").Replace("\\", "");
                result = JsonConvert.DeserializeObject<TType>(scriptResult);
            }
            catch (Exception)
            {
                // Any exception, including a null input, yields a fresh instance marked
                // InvalidState.
                result = Activator.CreateInstance<TType>();
                result.ErrorCode = ScriptErrorCode.InvalidState;
                result.ErrorMessage = "No valid result. Check the script";
                result.ErrorType = "noValidResult";
            }

            return result;
        }
    }
}
