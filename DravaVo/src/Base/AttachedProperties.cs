using Xamarin.Forms;

namespace DravaVo.Base
{
    /// <summary>
    /// Attached marks read by the platform renderers; AccessibilityChangeableFontSize="False" keeps a label at
    /// its set size when the system font scale changes. Shared code only stores the mark.
    /// </summary>
    public static class AttachedProperties
    {
        public static readonly BindableProperty AccessibilityChangeableFontSizeProperty =
            BindableProperty.CreateAttached("AccessibilityChangeableFontSize", typeof(bool), typeof(AttachedProperties), true);

        public static bool GetAccessibilityChangeableFontSize(BindableObject view)
        {
            return (bool)view.GetValue(AccessibilityChangeableFontSizeProperty);
        }

        public static void SetAccessibilityChangeableFontSize(BindableObject view, bool value)
        {
            view.SetValue(AccessibilityChangeableFontSizeProperty, value);
        }
    }
}
