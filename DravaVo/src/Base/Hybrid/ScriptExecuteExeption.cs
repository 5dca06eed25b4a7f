/*
 * Exception carrying a failed script's name, numeric error code, message, type and a wrapped
 * exception.
 */
using System;

namespace DravaVo.Base.Hybrid
{
    public class ScriptExecuteExeption : Exception
    {
        public string ScriptName { get; set; }             
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorType { get; set; }
        public Exception OuterException { get; set; }
    }
}
