// Stand-in for Xamarin.Forms.Extensions.Svg.SvgImage (XamExtensionsSvg, not served): it holds the svg name and tint;
// the headless host draws no images.
using System;
using System.Reflection;

namespace Xamarin.Forms.Extensions.Svg
{
    public class SvgImage : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SvgImage), null);

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SvgImage), Color.Default);

        /// <summary>Raised when an svg cannot be loaded.</summary>
        public static event EventHandler<SvgImageExceptionEventArgs> ExceptionEvent;

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        /// <summary>Names the assembly whose embedded svg files the images use.</summary>
        public static void RegisterAssembly(Assembly typeHavingResource = null)
        {
        }
    }

    public class SvgImageExceptionEventArgs : EventArgs
    {
        public SvgImageExceptionEventArgs(Exception exception)
        {
            SvgImageException = exception;
        }

        public Exception SvgImageException { get; }
    }
}
