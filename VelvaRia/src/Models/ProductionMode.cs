namespace VelvaRia.Models
{
    /// <summary>
    /// Production is the only member, so its value is 0, the enum's default.
    /// </summary>
    public enum ProductionMode
    {
        Production
    }
}
