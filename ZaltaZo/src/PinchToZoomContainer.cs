using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Holds a view, such as a full-screen image, that the user can zoom with two fingers. The
    /// zoom stays between 1 and 4 times and centres on the pinch; the content cannot be moved out
    /// of the container.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        private const double MAX_SCALE = 4;

        private double _currentScale = 1;
        private double _startScale = 1;
        private double _xOffset;
        private double _yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;

            if (e.Status == GestureStatus.Started)
            {
                // Scale from the top-left corner, so the offsets below place the pinch centre.
                _startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            else if (e.Status == GestureStatus.Running)
            {
                _currentScale += (e.Scale - 1) * _startScale;
                _currentScale = Math.Max(1, Math.Min(MAX_SCALE, _currentScale));

                // The pinch centre within the content, in pixels, before this step.
                double renderedX = Content.X + _xOffset;
                double deltaX = renderedX / Width;
                double deltaWidth = Width / (Content.Width * _startScale);
                double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                double renderedY = Content.Y + _yOffset;
                double deltaY = renderedY / Height;
                double deltaHeight = Height / (Content.Height * _startScale);
                double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                double targetX = _xOffset - (originX * Content.Width) * (_currentScale - _startScale);
                double targetY = _yOffset - (originY * Content.Height) * (_currentScale - _startScale);

                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (_currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (_currentScale - 1)));
                Content.Scale = _currentScale;
            }
            else if (e.Status == GestureStatus.Completed)
            {
                _xOffset = Content.TranslationX;
                _yOffset = Content.TranslationY;
            }
        }
    }
}
