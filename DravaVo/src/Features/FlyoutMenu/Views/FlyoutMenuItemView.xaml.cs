using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.FlyoutMenu.Views
{
    /// <summary>
    /// One flyout menu row: an svg icon and the text of a translation key, which follows the
    /// loaded language.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutMenuItemView : ContentView
    {
        /// <summary>
        /// Each callback pushes the new value straight into the named XAML child. The getters
        /// return only the stored value, not the child's state.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FlyoutMenuItemView), null,
            propertyChanged: (b, o, n) => ((FlyoutMenuItemView)b).MenuIcon.Source = (string)n);

        /// <summary>
        /// With Color.Default as default, the callback runs only once a different colour is set, so
        /// the icon keeps its own tint until then.
        /// </summary>
        public static readonly BindableProperty ImageColorProperty = BindableProperty.Create(nameof(ImageColor), typeof(Color), typeof(FlyoutMenuItemView), Color.Default,
            propertyChanged: (b, o, n) => ((FlyoutMenuItemView)b).MenuIcon.TintColor = (Color)n);

        /// <summary>
        /// The key is bound as a dynamic resource, not read once. Replacing the resource under that
        /// key changes the label text without setting TranslationKey again.
        /// </summary>
        public static readonly BindableProperty TranslationKeyProperty = BindableProperty.Create(nameof(TranslationKey), typeof(string), typeof(FlyoutMenuItemView), null,
            propertyChanged: (b, o, n) => ((FlyoutMenuItemView)b).MenuLabel.SetDynamicResource(Label.TextProperty, (string)n));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(FlyoutMenuItemView), Color.Default,
            propertyChanged: (b, o, n) => ((FlyoutMenuItemView)b).MenuLabel.TextColor = (Color)n);

        public FlyoutMenuItemView()
        {
            InitializeComponent();
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Color ImageColor
        {
            get => (Color)GetValue(ImageColorProperty);
            set => SetValue(ImageColorProperty, value);
        }

        public string TranslationKey
        {
            get => (string)GetValue(TranslationKeyProperty);
            set => SetValue(TranslationKeyProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }
}
