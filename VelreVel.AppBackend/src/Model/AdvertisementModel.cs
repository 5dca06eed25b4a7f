namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// TitleSize stays 0 when the backend sends none.
    /// </summary>
    public class AdvertisementModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Annotation { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }
        public string Position { get; set; }
        public TeaserFont TitleFont { get; set; }
        public double TitleSize { get; set; }
        public TeaserFontColor FontColor { get; set; }
        public FeedItemLayoutVariant Layout { get; set; }
        public FeedItemType FeedItemType { get; set; }
    }

    /// <summary>
    /// Position holds the page's name, such as "offers" or "payback" as used by AdsApiService.
    /// </summary>
    public class AdRequest
    {
        public string AppId { get; set; }
        public string Position { get; set; }
        public string StoreBkz { get; set; }
        public string LangCode { get; set; }
    }
}
