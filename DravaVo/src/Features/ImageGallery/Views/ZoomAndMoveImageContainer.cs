using System;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Features.ImageGallery.Views
{
    /// <summary>
    /// Holds one image that is zoomed by pinching (1x to 4x, around the pinch point) and moved by panning while
    /// zoomed, never beyond its edges.
    /// </summary>
    public class ZoomAndMoveImageContainer : ContentView
    {
        private const double MaxScale = 4;
        private double _scale = 1;
        private double _startX;
        private double _startY;

        public ZoomAndMoveImageContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            string tag = $"{this}.OnPinchUpdated";
            try
            {
                if (Content == null)
                {
                    return;
                }
                if (e.Status == GestureStatus.Started)
                {
                    // e.Scale is the change since the previous update, so each pinch multiplies
                    // into the scale the content already has.
                    _scale = Content.Scale;
                    // ScaleOrigin and the anchors are both fractions (0 to 1) of the element, so
                    // the zoom grows around the pinch point.
                    Content.AnchorX = e.ScaleOrigin.X;
                    Content.AnchorY = e.ScaleOrigin.Y;
                }
                else if (e.Status == GestureStatus.Running)
                {
                    // Clamped to 1..4. For example, 3.5 times an update of 1.5 gives 5.25, which
                    // is held at 4.
                    _scale = Math.Min(MaxScale, Math.Max(1, _scale * e.Scale));
                    Content.Scale = _scale;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            string tag = $"{this}.OnPanUpdated";
            try
            {
                // Pans are ignored unless the content is zoomed in.
                if (Content == null || Content.Scale <= 1)
                {
                    return;
                }
                if (e.StatusType == GestureStatus.Started)
                {
                    // TotalX and TotalY count from the start of the pan, so the translation at
                    // that moment is kept as the base.
                    _startX = Content.TranslationX;
                    _startY = Content.TranslationY;
                }
                else if (e.StatusType == GestureStatus.Running)
                {
                    // Limits the translation to ±size·(scale−1)/2. For example, width 400 at scale
                    // 2 allows ±200.
                    var maxX = Width * (Content.Scale - 1) / 2;
                    var maxY = Height * (Content.Scale - 1) / 2;
                    Content.TranslationX = Math.Min(maxX, Math.Max(-maxX, _startX + e.TotalX));
                    Content.TranslationY = Math.Min(maxY, Math.Max(-maxY, _startY + e.TotalY));
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
