namespace VelvaRia.Events
{
    /// <summary>
    /// Is an AppLifecycleEventStart, so a test for that type also matches this one.
    /// </summary>
    public class AppLifecycleEventResume : AppLifecycleEventStart
    {
        public AppLifecycleEventResume(string desc) : base(desc)
        {
        }
    }
}
