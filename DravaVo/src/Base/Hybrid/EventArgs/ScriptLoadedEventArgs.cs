/*
 * Carries a loaded script's resource name and its text.
 */
using System;

namespace DravaVo.Base.Hybrid.EventArgs
{
    public class ScriptLoadedEventArgs : System.EventArgs
    {
		public string Source { get; set; }
		public string Name { get; set; }
	}
}
