/*
 * A CollectionView subclass whose setup lives in its paired XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.WeeklyOffers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsCollectionView : CollectionView
    {
        public ProductsCollectionView()
        {
            // Applies the compiled XAML to this instance; anything it sets is unset before this
            // call.
            InitializeComponent();
        }
    }
}
