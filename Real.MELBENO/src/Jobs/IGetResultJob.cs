/*
 * Disposable job with an id, a completion flag and a single Execute entry point.
 */
using System;

namespace Real.MELBENO.Jobs
{
    public interface IGetResultJob : IDisposable
    {
        string JobId { get; }
        bool JobComplete { get; }        

        void Execute();
    }
}
