using System.ComponentModel;
using System.Runtime.CompilerServices;
using DravaVo.Base;
using DravaVo.Features.Dashboard.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Dashboard.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponCenterPromoView : ContentView, INotifyPropertyChanged
    {
        public static readonly BindableProperty CouponStatusProperty = BindableProperty.Create(propertyName: nameof(CouponStatus), returnType: typeof(CouponStatusModel), declaringType: typeof(CouponCenterPromoView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: CouponStatusPropertyChanged);

        public static readonly BindableProperty PromoFontSizeProperty = BindableProperty.Create(nameof(PromoFontSize), typeof(double), typeof(double), defaultValue: 12d);

        private string _couponNumberString;

        private double _updatedPromoFontSize;

        /// <summary>
        /// Because the class re-lists INotifyPropertyChanged, bindings subscribe to this event,
        /// which hides the one inherited from BindableObject.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public CouponStatusModel CouponStatus { get; set; }

        public double PromoFontSize
        {
            get { return (double)GetValue(PromoFontSizeProperty); }
            set { SetValue(PromoFontSizeProperty, value); }
        }

        public string CouponNumberString
        {
            get { return _couponNumberString; }
            set { SetProperty(ref _couponNumberString, value); }
        }

        public double UpdatedPromoFontSize
        {
            get { return _updatedPromoFontSize; }
            set { SetProperty(ref _updatedPromoFontSize, value); }
        }

        public CouponCenterPromoView()
        {
            InitializeComponent();
        }

        private static void CouponStatusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CouponCenterPromoView control = (CouponCenterPromoView)bindable;
            // CouponStatus is a plain property, so the bound value is copied into it here before
            // UpdateView reads it.
            control.CouponStatus = (CouponStatusModel)newValue;
            control.UpdateView();
        }

        public void UpdateView()
        {
            // The tile hides itself when the shopper has no coupons.
            IsVisible = CouponStatus?.HasCoupons == true;
            CouponNumberString = $"{CouponStatus?.CouponsAvailable}";
            // The label and the number span bind to this value. With the default PromoFontSize of
            // 12 it is 18.
            UpdatedPromoFontSize = PromoFontSize * 1.5;
        }

        private async void ClickGestureRecognizer_Clicked(System.Object sender, System.EventArgs e)
        {
            // Record the analytics event before navigation starts.
            TortaRex.Analytics.Instance.OnNavigateTo("CouponCenterPage");
            await Shell.Current.GoToAsync("//DashboardPage/CouponCenterPage");
        }

        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Always assigns and raises, even when the value is unchanged.
            storage = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName != null && PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
