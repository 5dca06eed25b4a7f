/*
 * Subclasses CollectionView without adding members, so it behaves just as the base control does.
 */
using Xamarin.Forms;

namespace DravaVo.Base.Views
{
    public class CustomCollectionView : Xamarin.Forms.CollectionView
    {
        public CustomCollectionView()
        {
        }
    }
}
