/*
 * Contract for a disposable component that queues script resources, runs JavaScript through a
 * supplied evaluator delegate, and tracks the current URL and site load outcome.
 */
using System;
using System.Threading.Tasks;

namespace DravaVo.Base.Hybrid
{
    public interface IScriptManager : IDisposable
    {
        event EventHandler SiteLoaded;
        event EventHandler SiteLoadFailed;

        IScriptLoader ScriptLoader { get; }

        Func<string, Task<string>> EvaluateJavaScript { get; set; }

        string CurrentUrl { get; set; }

        bool IsRunning { get; }
        int LeftInQueue { get; }

        void AddToQueue(string scriptResource);

        Task<string> Execute(string script);
    }
}
