/*
 * Contract for loading a script resource by name, reporting success or IO failure through events.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DravaVo.Base.Hybrid.EventArgs;

namespace DravaVo.Base.Hybrid
{
    public interface IScriptLoader
    {
        event EventHandler<ScriptLoadedEventArgs> Success;
        event EventHandler<IOException> Fail;

        Task<string> LoadAsync(string script);
    }
}
