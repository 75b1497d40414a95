// Stand-in for the GMap.NET map library (GMap.NET, GMap.NET.MapProviders, GMap.NET.WindowsPresentation).
// Only the members the project calls: a lat/lng value type, a map marker, a map control that keeps its markers
// but draws no tiles, and a reverse geocoder that reaches no network and always answers "not found".
using System.Collections.ObjectModel;
using System.Windows;

namespace GMap.NET
{
    /// <summary>
    /// A latitude/longitude pair with value equality.
    /// </summary>
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng a, PointLatLng b)
        {
            return a.Lat == b.Lat && a.Lng == b.Lng;
        }

        public static bool operator !=(PointLatLng a, PointLatLng b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is PointLatLng other && this == other;
        }

        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ (Lng.GetHashCode() * 397);
        }
    }

    /// <summary>
    /// Outcome of a geocoder request.
    /// </summary>
    public enum GeoCoderStatusCode
    {
        G_GEO_SUCCESS,
        G_GEO_UNKNOWN_ADDRESS
    }

    /// <summary>
    /// An address found for a position.
    /// </summary>
    public struct Placemark
    {
        public string PostalCodeNumber { get; set; }
        public string HouseNo { get; set; }
        public string Address { get; set; }
    }
}

namespace GMap.NET.MapProviders
{
    /// <summary>
    /// Stand-in for the web reverse geocoder: it makes no request and finds no address.
    /// </summary>
    public class OpenStreetMapProvider
    {
        public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider();

        private OpenStreetMapProvider()
        {
        }

        /// <summary>
        /// Returns null with G_GEO_UNKNOWN_ADDRESS (no network here).
        /// </summary>
        public Placemark? GetPlacemark(PointLatLng location, out GeoCoderStatusCode status)
        {
            status = GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS;
            return null;
        }
    }
}

namespace GMap.NET.WindowsPresentation
{
    /// <summary>
    /// A map marker: a position and the WPF element drawn for it.
    /// </summary>
    public class GMapMarker
    {
        public GMapMarker(PointLatLng pos)
        {
            Position = pos;
        }

        public PointLatLng Position { get; set; }
        public UIElement Shape { get; set; }
        public int ZIndex { get; set; }
        public Point Offset { get; set; }
    }

    /// <summary>
    /// Stand-in for the map renderer: a plain WPF control that keeps the markers added to it and draws no tiles.
    /// </summary>
    public class GMapControl : System.Windows.Controls.UserControl
    {
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();
    }
}

namespace GMap.NET.WindowsPresentation.CustomMarkers
{
    // Placeholder so that `using GMap.NET.WindowsPresentation.CustomMarkers;` resolves; the code uses no type from it.
    internal static class CustomMarkersNamespace
    {
    }
}
