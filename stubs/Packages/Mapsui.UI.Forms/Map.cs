// Stand-in for Mapsui (not served): the map, its layers, widgets, projection and navigation, without drawing.
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Widgets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mapsui
{
    public enum ChangeType
    {
        Continuous,
        Discrete
    }

    public class Map
    {
        public string CRS { get; set; }

        public ITransformation Transformation { get; set; }

        public bool RotationLock { get; set; }

        public IList<ILayer> Layers { get; } = new List<ILayer>();

        public IList<IWidget> Widgets { get; } = new List<IWidget>();

        /// <summary>The zoom levels, from the first layer that has any.</summary>
        public IReadOnlyList<double> Resolutions =>
            Layers.Select(l => l.Resolutions).FirstOrDefault(r => r.Count > 0) ?? new List<double>();
    }

    public class Navigator
    {
        public event EventHandler<ChangeType> Navigated;

        public Point Center { get; private set; }

        public double Resolution { get; private set; }

        public void NavigateTo(Point center, double resolution)
        {
            Center = center;
            Resolution = resolution;
            Navigated?.Invoke(this, ChangeType.Discrete);
        }
    }
}

namespace Mapsui.Geometries
{
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }
}

namespace Mapsui.Projection
{
    public interface ITransformation
    {
    }

    /// <summary>
    /// This stub converts nothing, whereas Mapsui's MinimalTransformation converts between WGS84
    /// (EPSG:4326) and spherical mercator (EPSG:3857).
    /// </summary>
    public class MinimalTransformation : ITransformation
    {
    }

    public static class SphericalMercator
    {
        private const double Radius = 6378137;

        public static Point FromLonLat(double lon, double lat)
        {
            var x = lon * Math.PI / 180 * Radius;
            var y = Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)) * Radius;
            return new Point(x, y);
        }
    }
}

namespace Mapsui.Layers
{
    public interface ILayer
    {
        IReadOnlyList<double> Resolutions { get; }
    }

    public class TileLayer : ILayer
    {
        public TileLayer(IReadOnlyList<double> resolutions)
        {
            Resolutions = resolutions;
        }

        public IReadOnlyList<double> Resolutions { get; }
    }
}

namespace Mapsui.Utilities
{
    public static class OpenStreetMap
    {
        /// <summary>The OpenStreetMap tiles' layer: zoom levels 0 to 19 of the web-mercator tile schema (no tiles are fetched).</summary>
        public static TileLayer CreateTileLayer()
        {
            return new TileLayer(Enumerable.Range(0, 20).Select(z => 2 * Math.PI * 6378137 / 256 / Math.Pow(2, z)).ToList());
        }
    }

    public static class StreamExtensions
    {
        public static byte[] ToBytes(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

namespace Mapsui.Widgets
{
    public interface IWidget
    {
    }

    public enum Alignment
    {
        Center,
        Left,
        Right
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}

namespace Mapsui.Widgets.ScaleBar
{
    public class ScaleBarWidget : IWidget
    {
        public ScaleBarWidget(Map map)
        {
            Map = map;
        }

        public Map Map { get; }

        public Alignment TextAlignment { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }
}
