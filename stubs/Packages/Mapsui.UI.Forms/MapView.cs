// Stand-in for Mapsui.UI.Forms (not served): the map view with its pins, the device's location and navigation; the
// headless host reads the pins instead of seeing them drawn.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Mapsui.UI.Forms
{
    public enum PinType
    {
        Pin,
        Icon,
        Svg
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Pin
    {
        private readonly MapView _mapView;

        public Pin(MapView mapView)
        {
            _mapView = mapView;
        }

        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }

        public Color Color { get; set; }

        public float Transparency { get; set; }

        public float Scale { get; set; }

        public byte[] Icon { get; set; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }

        public bool Handled { get; set; }
    }

    public class MyLocationLayer
    {
        public Position MyLocation { get; private set; }

        /// <summary>
        /// The animated flag is ignored and the location changes at once, whereas Mapsui moves the
        /// marker smoothly when it is set.
        /// </summary>
        public void UpdateMyLocation(Position newLocation, bool animated = false)
        {
            MyLocation = newLocation;
        }
    }

    public class MapView : ContentView
    {
        public event EventHandler<PinClickedEventArgs> PinClicked;

        public Map Map { get; set; }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MyLocationLayer MyLocationLayer { get; } = new MyLocationLayer();

        public Navigator Navigator { get; } = new Navigator();

        public bool MyLocationEnabled { get; set; }

        public bool IsMyLocationButtonVisible { get; set; }

        public bool IsNorthingButtonVisible { get; set; }

        public bool IsZoomButtonVisible { get; set; }
    }
}
