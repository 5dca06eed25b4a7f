/*
 * Event data carrying the RossoToken from a login plus the local time the arguments were created;
 * the fields are protected so the derived refresh arguments can format them.
 */
using System;

namespace Real.MELBENO.Events
{
    public class LoginCompleteEventArgs : EventArgs
    {
        protected RossoToken _token;
        public RossoToken Token { get { return _token; } }

        protected DateTime _timestamp;
        public DateTime Timestamp { get { return _timestamp; } }

        public LoginCompleteEventArgs(RossoToken token)
        {
            _token = token;
            _timestamp = DateTime.Now;
        }

        public override string ToString()
        {
            return string.Format("LoginCompleteEventArgs = [ {0}, Timestamp = {1:G} ]", _token, _timestamp);
        }
    }
}
