namespace VelvaRia.Events
{
    /// <summary>
    /// Is an AppLifecycleEventStart, so a test for that type also matches this one.
    /// </summary>
    public class AppLifecycleEventFinishedLaunching : AppLifecycleEventStart
    {
        public AppLifecycleEventFinishedLaunching(string desc) : base(desc)
        {
        }
    }
}
