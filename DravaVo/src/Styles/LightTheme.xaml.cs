/*
 * Builds a resource dictionary whose entries come from its paired, precompiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Styles {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightTheme : ResourceDictionary {
        public LightTheme() {
            // Fills the dictionary from the XAML; without this call it stays empty.
            InitializeComponent();
        }
    }
}
