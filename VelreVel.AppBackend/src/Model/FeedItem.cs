namespace VelreVel.AppBackend.Model
{
    /// <summary>
    /// A teaser of a store's news feed.
    /// </summary>
    public class FeedItem
    {
        public string Id { get; set; }
        public string FeedItemTitle { get; set; }
        public string FeedItemText { get; set; }
        public string FeedItemAnnotation { get; set; }
        public string FeedItemImageUrl { get; set; }
        public TeaserFont FeedItemTitleFont { get; set; }
        public double FeedItemTitleSize { get; set; }
        public TeaserFontColor FeedItemFontColor { get; set; }
        public FeedItemLayoutVariant ItemLayout { get; set; }
        public bool IsPreview { get; set; }
    }

    /// <summary>
    /// The feed view and the ad view name the same fonts, colours and layouts differently.
    /// </summary>
    public enum TeaserFont
    {
        Headline,
        Default = Headline,
        Signature,
        Payback = Signature,
        SignPainter
    }

    public enum TeaserFontColor
    {
        Grey,
        Dark = Grey,
        White,
        Orange,
        Blue
    }

    public enum FeedItemLayoutVariant
    {
        Standard,
        Default = Standard,
        Overlay,
        TextOverlay = Overlay,
        Banner = Standard
    }

    public enum FeedItemType
    {
        Link,
        DeepLink,
        ExternalLink,
        DiscountRedeemable
    }
}
