/*
 * Read-only event data for a finished request: its id, an HTTP-style status code, a message and an
 * optional ErrorSchema, all fixed at construction.
 */
using Real.MELBENO.Schemas;
using System;

namespace Real.MELBENO.Events
{
    public class UpdateCompleteEventArgs : EventArgs
    {
        private string _requestId;
        private ErrorSchema _error;
        private int _statusCode;
        private string _message;

        /// <summary>
        /// Id-only form: status 0, an empty message and no error, which are the defaults the
        /// derived classes inherit.
        /// </summary>
        public UpdateCompleteEventArgs(string id)
        {
            _requestId = id;
            _error = null;
            _statusCode = 0;
            _message = "";
        }
        
        public UpdateCompleteEventArgs(string id, int statusCode, string message)
        {
            _requestId = id;
            _error = null;
            _statusCode = statusCode;
            _message = message;
        }

        /// <summary>
        /// This is the only constructor that sets Error; the other two always leave it null.
        /// </summary>
        public UpdateCompleteEventArgs(string id, int statusCode, string message, ErrorSchema error)
        {
            _requestId = id;
            _error = error;
            _statusCode = statusCode;
            _message = message;
        }

        public ErrorSchema Error
        {
            get { return _error; }
        }

        public int StatusCode
        {
            get { return _statusCode; }
        }

        public string Message
        {
            get { return _message; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }
    }
}
