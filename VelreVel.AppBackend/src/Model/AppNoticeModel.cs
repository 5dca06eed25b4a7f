namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// A notice shown to the users of one app and platform.
    /// </summary>
    public class AppNoticeModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
