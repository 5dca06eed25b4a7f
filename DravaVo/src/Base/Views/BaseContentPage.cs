using System;
using DravaVo.Base.ViewModels;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Base.Views
{
    /// <summary>
    /// Base of the app's pages. Its title bar is a CustomTitleView that shows Title and TitleImage (tinted with
    /// TitleImageColor); FrameContent becomes the page body inside a rounded frame on the primary colour, while
    /// a page may still set Content itself. The view model is wired by name through ViewModelLocator
    /// (Views.XPage -> ViewModels.XPageViewModel); a BindingContext set in the page's XAML replaces it.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        public static readonly BindableProperty FrameContentProperty =
            BindableProperty.Create(nameof(FrameContent), typeof(View), typeof(BaseContentPage), propertyChanged: OnFrameContentChanged);
        public static readonly BindableProperty TitleImageProperty =
            BindableProperty.Create(nameof(TitleImage), typeof(string), typeof(BaseContentPage), propertyChanged: OnTitleImageChanged);
        public static readonly BindableProperty TitleImageColorProperty =
            BindableProperty.Create(nameof(TitleImageColor), typeof(Color), typeof(BaseContentPage), Color.White);

        public View FrameContent
        {
            get => (View)GetValue(FrameContentProperty);
            set => SetValue(FrameContentProperty, value);
        }

        public string TitleImage
        {
            get => (string)GetValue(TitleImageProperty);
            set => SetValue(TitleImageProperty, value);
        }

        public Color TitleImageColor
        {
            get => (Color)GetValue(TitleImageColorProperty);
            set => SetValue(TitleImageColorProperty, value);
        }

        public BaseContentPage()
        {
            string tag = $"{this}.BaseContentPage";
            try
            {
                SetDynamicResource(BackgroundColorProperty, "PrimaryColor");
                var titleView = new CustomTitleView();
                titleView.SetBinding(CustomTitleView.TitleProperty, new Binding(nameof(Title), source: this));
                titleView.SetBinding(CustomTitleView.TitleImageColorProperty, new Binding(nameof(TitleImageColor), source: this));
                Shell.SetTitleView(this, titleView);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

            try
            {
                ViewModelLocator.SetAutoWireViewModel(this, true);
            }
            catch (Exception ex)
            {
                // A view model that cannot be built (one that needs constructor arguments) leaves the
                // page without one; the page or its XAML sets it.
                Track.Exception(tag, ex);
            }
        }

        private static void OnTitleImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (Shell.GetTitleView(bindable) is CustomTitleView titleView)
            {
                titleView.TitleImage = (string)newValue;
                titleView.SetupImageSize();
            }
        }

        private static void OnFrameContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (BaseContentPage)bindable;
            var frame = new Frame
            {
                Content = (View)newValue,
                Padding = 0,
                Margin = new Thickness(0, 8, 0, 0),
                CornerRadius = 16,
                HasShadow = false,
                IsClippedToBounds = true
            };
            frame.SetDynamicResource(BackgroundColorProperty, "ForegroundColor");
            page.Content = frame;
        }
    }
}
