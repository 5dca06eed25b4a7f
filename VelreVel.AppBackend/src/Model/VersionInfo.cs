namespace VelreVel.AppBackend.Model
{
    public class VersionInfo
    {
        /// <summary>
        /// Version and build are strings, so text order is not version order: "10" sorts before
        /// "9".
        /// </summary>
        public string VersionNumber { get; set; }
        public string BuildNumber { get; set; }
        public string ReleaseNotes { get; set; }
        /// <summary>
        /// Nullable: null means no value was sent, as distinct from false.
        /// </summary>
        public bool? Mandatory { get; set; }
    }

    /// <summary>
    /// What a device reports of itself.
    /// </summary>
    public class DeviceData
    {
        public string AppId { get; set; }
        public string Platform { get; set; }
        public string Model { get; set; }
        public string OsVersion { get; set; }
        public string AppVersion { get; set; }
    }
}
