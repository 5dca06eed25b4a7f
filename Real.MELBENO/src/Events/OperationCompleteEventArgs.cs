/*
 * Adds the raw response text to the update-complete event arguments; only the constructor taking
 * rawData sets it, so RawData stays null after the other three.
 */
using Real.MELBENO.Schemas;

namespace Real.MELBENO.Events
{
    public class OperationCompleteEventArgs : UpdateCompleteEventArgs
    {
        protected string _rawData;

        public OperationCompleteEventArgs(string id) : base(id)
        {
        }

        public OperationCompleteEventArgs(string id, int statusCode, string message) : base(id, statusCode, message)
        {
        }

        public OperationCompleteEventArgs(string id, int statusCode, string message, ErrorSchema error) : base(id, statusCode, message, error)
        {
        }

        /// <summary>
        /// error defaults to null, so callers can pass just the id, status, message and raw text.
        /// </summary>
        public OperationCompleteEventArgs(string id, int statusCode, string message, string rawData, ErrorSchema error = null) : base(id, statusCode, message, error)
        {
            _rawData = rawData;
        }

        public string RawData
        {
            get { return _rawData; }
        }
    }
}
