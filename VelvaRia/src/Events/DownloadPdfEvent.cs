using EventBus.Interfaces;

namespace VelvaRia.Events
{
    /// <summary>
    /// With no constructor, every property keeps its default until set, so IsOnMainThread is false.
    /// </summary>
    public class DownloadPdfEvent : IMessage
    {
        public string FileName { get; set; }
        public byte[] PdfAsByte { get; set; }
        public bool IsOnMainThread { get; set; }
    }
}
