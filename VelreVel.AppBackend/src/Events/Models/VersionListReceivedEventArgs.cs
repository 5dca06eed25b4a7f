/*
 * Copies the given versions into a new list when constructed, so later changes to the source are
 * not seen; a null sequence throws.
 */
using VelreVel.AppBackend.Model;
using System;
using System.Collections.Generic;

namespace VelreVel.AppBackend.Events.Models
{
    public class VersionListReceivedEventArgs
       : EventArgs
    {
        public VersionListReceivedEventArgs(IEnumerable<VersionInfo> list)
        {
            Versions = new List<VersionInfo>();
            Versions.AddRange(list);
        }

        public List<VersionInfo> Versions { get; set; }
    }
}
