// Stand-in for SkiaSharp.Views.Forms (not served): a view whose PaintSurface handlers draw with SkiaSharp on a surface
// of the view's size in pixels, each time the view gets a size and whenever InvalidateSurface is called.
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size of the last surface drawn, in pixels.</summary>
        public SKSize CanvasSize { get; private set; }

        public void InvalidateSurface()
        {
            var density = DeviceDisplay.MainDisplayInfo.Density;
            var info = new SKImageInfo((int)Math.Round(Width * density), (int)Math.Round(Height * density));
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(info.Width, info.Height);
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
