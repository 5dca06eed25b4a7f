namespace DravaVo.Features.StoreDetail.Views
{
    public partial class StoreDetailPage
    {
    }
}
