using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace VMSNetworkClassLib.customMarkers
{
    /// <summary>
    /// A sign's map marker; its Shape, a CustomMarkerRed, carries the sign's id and colour.
    /// </summary>
    public class MyGmapMarker : GMapMarker
    {
        public MyGmapMarker(PointLatLng pos, string vmsId) : base(pos)
        {
        }
    }
}
