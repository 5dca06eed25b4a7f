/*
 * Prepares one coupon for the details page by storing it and filling in three disclaimer texts.
 * The default texts come from application resources, chosen by coupon type: Generic, Category, or
 * any other type. Each default is then replaced by the coupon's own disclaimer when that value is
 * non-empty. Errors during construction or setup are logged through Track instead of being thrown.
 */
using System;

using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;


using DravaVo.Base;
using DravaVo.Base.ViewModels;
using VelvaRia;
using VelvaRia.CouponCenter.Models;
using DravaVo.Features.CouponCenter.Helpers;

namespace DravaVo.Features.CouponCenter.ViewModels
{
    public class CouponDetailsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Setup runs inside the constructor, so the properties are filled as soon as the view
        /// model exists.
        /// </summary>
        public CouponDetailsPageViewModel(CouponDetailsModel couponListItem)
        {
            var tag = $"{this}.ctor";

            try
            {
                Initialize(couponListItem);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private CouponDetailsModel _couponItem;
        public CouponDetailsModel CouponItem
        {
            get { return _couponItem; }
            set { SetProperty(ref _couponItem, value, nameof(CouponItem)); }
        }

        private string _disclaimerText1;
        public string DisclaimerText1
        {
            get { return _disclaimerText1; }
            set { SetProperty(ref _disclaimerText1, value, nameof(DisclaimerText1)); }
        }

        private string _disclaimerText2;
        public string DisclaimerText2
        {
            get { return _disclaimerText2; }
            set { SetProperty(ref _disclaimerText2, value, nameof(DisclaimerText2)); }
        }

        private string _disclaimerText3;
        public string DisclaimerText3
        {
            get { return _disclaimerText3; }
            set { SetProperty(ref _disclaimerText3, value, nameof(DisclaimerText3)); }
        }

        private void Initialize(CouponDetailsModel couponListItem)
        {
            var tag = $"{this}.Initialize";

            try
            {
                Device.BeginInvokeOnMainThread(() => LoadingDialog.ShowDialog());

                // A null argument makes the CouponType read below throw. The catch logs that
                // error, and all three texts stay null.
                CouponItem = couponListItem;

                // Any CouponType other than Generic or Category uses the third resource set. Each
                // resource value is cast to string, so a resource that is not a string throws and
                // gets logged.
                if (CouponItem.CouponType == VelreVel.AppBackend.Model.CouponType.Generic)
                {
                    DisclaimerText1 = (string)Application.Current.Resources["ViewsCouponDetailsPagePbGenericDisclaimerText1"];
                    DisclaimerText2 = (string)Application.Current.Resources["ViewsCouponDetailsPagePbGenericDisclaimerText2"];
                    DisclaimerText3 = (string)Application.Current.Resources["ViewsCouponDetailsPagePbGenericDisclaimerText3"];
                }
                else if (CouponItem.CouponType == VelreVel.AppBackend.Model.CouponType.Category)
                {
                    DisclaimerText1 = (string)Application.Current.Resources["ViewsCouponDetailsPagePbCategoryDisclaimerText1"];
                    DisclaimerText2 = (string)Application.Current.Resources["ViewsCouponDetailsPagePbCategoryDisclaimerText2"];
                    DisclaimerText3= (string)Application.Current.Resources["ViewsCouponDetailsPagePbCategoryDisclaimerText3"];
                }
                else
                {
                    DisclaimerText1 = (string)Application.Current.Resources["ViewsCouponDetailsPageRealbarDisclaimerText1"];
                    DisclaimerText2 = (string)Application.Current.Resources["ViewsCouponDetailsPageRealbarDisclaimerText2"];
                    DisclaimerText3 = (string)Application.Current.Resources["ViewsCouponDetailsPageRealbarDisclaimerText3"];
                }

                // Each text is overridden on its own. For example, a coupon with only Disclaimer2
                // set keeps resource texts 1 and 3 and uses its own text for 2. Null and empty
                // both count as not set.
                if(!string.IsNullOrEmpty(CouponItem.Disclaimer1))
                {
                    DisclaimerText1 = CouponItem.Disclaimer1;
                }
                if (!string.IsNullOrEmpty(CouponItem.Disclaimer2))
                {
                    DisclaimerText2 = CouponItem.Disclaimer2;
                }
                if (!string.IsNullOrEmpty(CouponItem.Disclaimer3))
                {
                    DisclaimerText3 = CouponItem.Disclaimer3;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
