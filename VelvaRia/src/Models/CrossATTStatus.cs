namespace VelvaRia.Models
{
    /// <summary>
    /// The app tracking transparency status.
    /// </summary>
    public enum CrossATTStatus
    {
        NotDetermined,
        Restricted,
        Denied,
        Authorized,
        Unsupported
    }
}
