/*
 * Reads a script embedded as a manifest resource and returns its text, also reporting the outcome
 * through the Success or Fail event.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DravaVo.Base.Hybrid.EventArgs;

namespace DravaVo.Base.Hybrid
{
    public class BaseScriptLoader : IScriptLoader
    {
        public event EventHandler<ScriptLoadedEventArgs> Success;
        public event EventHandler<IOException> Fail;

        public async Task<string> LoadAsync(string scriptResource)
        {
            string result = "";

            try
            {
                // GetType() gives the runtime type, so a subclass defined in another assembly
                // reads resources from that subclass's assembly.
                var assembly = GetType().GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream(scriptResource);

                using (var reader = new StreamReader(stream))
                {
				    result = await reader.ReadToEndAsync();
                }

                Success?.Invoke(this, new ScriptLoadedEventArgs
                {
                    Name = scriptResource,
					Source = result
                });
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; the method then returns the empty string and
                // Success is not raised.
                Fail?.Invoke(this, ex);
            }

            return result;
        }          
    }
}
