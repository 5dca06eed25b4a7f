/*
 * Extends the operation-complete event arguments with an untyped Content payload; the first four
 * constructors forward to the base unchanged and leave Content null.
 */
using Real.MELBENO.Schemas;

namespace Real.MELBENO.Events
{
    public class DataReceivedEventArgs : OperationCompleteEventArgs
    {
        public object Content { get; set; }

        public DataReceivedEventArgs(string id) : base(id) { }
        public DataReceivedEventArgs(string id, int statusCode, string message) : base(id, statusCode, message) { }
        public DataReceivedEventArgs(string id, int statusCode, string message, ErrorSchema error) : base(id, statusCode, message, error) { }
        public DataReceivedEventArgs(string id, int statusCode, string message, string rawData, ErrorSchema error = null) : base(id, statusCode, message, rawData, error) { }
        /// <summary>
        /// Only this overload sets Content; RawData and Error stay null here.
        /// </summary>
        public DataReceivedEventArgs(string id, int statusCode, string message, object content) : base(id, statusCode, message) { this.Content = content; }
    }
}
