/*
 * Asks UserManager for the email-change property and waits for the matching completion event.
 * Execute subscribes to OperationCompleted and then stores the request id that GetUserProperty
 * returns. The handler ignores events with other ids, maps the status to Result, unsubscribes and
 * sets JobComplete.
 */
using System;
using System.Net;
using Real.MELBENO.Events;

namespace Real.MELBENO.Jobs
{
    public class GetEmailChangeJob : IGetResultJob, IDisposable
    {
        private string _jobId;
        public string JobId => _jobId;

        private bool _jobComplete;
        public bool JobComplete => _jobComplete;

        private UserManager _rosso;

        private bool _result;
        public bool Result => _result;

        public GetEmailChangeJob()
        {
            _rosso = UserManager.Instance;
            _jobComplete = false;       
        }

        public void Execute()
        {          
            _rosso.OperationCompleted += OnOperationCompleted;
            _jobId = _rosso.GetUserProperty("/.emailChangeJob");
        }

        private void OnOperationCompleted(object sender, OperationCompleteEventArgs e)
        {
            if (e.RequestId.Equals(JobId))
            {
                // A 200 gives true and a 204 gives false; any other status leaves Result at its
                // previous value but still completes the job.
                if (e.StatusCode == (int)HttpStatusCode.OK)
                {
                    _result = true;
                } else if (e.StatusCode == (int)HttpStatusCode.NoContent)
                {
                    _result = false;
                }


                _rosso.OperationCompleted -= OnOperationCompleted;
                _jobComplete = true;
            }
        }

        public void Dispose()
        {
            _jobId = null;
            _rosso = null;
        }
    }
}
