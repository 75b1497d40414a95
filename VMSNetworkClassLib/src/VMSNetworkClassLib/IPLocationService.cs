/*
 * Looks up the machine's public IP address and its approximate coordinates from web services over
 * HTTP, and geocodes a street address to latitude and longitude. Each method makes its own
 * blocking request and parses the reply as text or XML. All methods except GetPublicIpAddress
 * catch every exception and return an empty or zero result.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using GMap.NET;
using VMSNetworkClassLib;
using LedmatrixControl;

namespace VMSNetworkClassLib
{
   public  class IPLocationService
    {
        public IPLocationService() { }
        public string GetPublicIpAddress()
        {
            var request = (HttpWebRequest)WebRequest.Create("http://checkip.dyndns.org");

            request.Method = "GET";
            using (var response = request.GetResponse())
            using (var stream = new StreamReader(response.GetResponseStream()))
            {
                // Takes the text after the first colon, drops its first character and cuts at the
                // next '<'. Network or parse errors are not caught here and reach the caller.
                return stream.ReadToEnd().Trim().Split(':')[1].Substring(1).Split('<')[0];
            }
        }

        public string GetLocation(string ip)
        {
            string loc = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ipinfo.io");
                using (WebResponse wr = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(wr.GetResponseStream()))
                    {
                        string line;
                        // The loop does not stop at a match, so if several lines qualify the last
                        // one wins.
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] item = line.Split(':');
                            // Matches only a line that begins with exactly two spaces and the
                            // quoted key, as in indented JSON output.
                            if (item[0] == "  \"loc\"")
                                loc = item[1].Replace("\"", "");
                        }
                    }
                }
                return loc;
            }
            catch
            {
                // Returns whatever was found before the failure, which is the empty string if
                // nothing matched.
                return loc;
            }
        }

           public PointLatLng GetMyLatLngLocation()
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ipinfo.io");
                    using (WebResponse wr = request.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(wr.GetResponseStream()))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] item = line.Split(':');
                                if (item[0] == "  \"loc\"")
                                {
                                    // For " 1.5,2.5," the split gives " 1.5", "2.5" and an empty
                                    // part. Invariant-culture parsing allows the leading space and
                                    // always uses '.' as the decimal point, giving (1.5, 2.5).
                                    string[] loc = item[1].Replace("\"", "").Split(',');
                                    return new PointLatLng(Convert.ToDouble(loc[0], CultureInfo.InvariantCulture), Convert.ToDouble(loc[1], CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    }
                    // Reached when no line matches; callers get the default PointLatLng, as they
                    // do on any exception.
                    return new PointLatLng();
                }
                catch
                {
                return new PointLatLng();
                }
            }


        public bool address2LatLng(string address, out PointLatLng yourLatLng)
        {
            try
            {
                XElement xele;
                // The address is escaped so spaces and '&' cannot break the query string.
                using (WebResponse response = WebRequest.Create(string.Format("http://maps.googleapis.com/maps/api/geocode/xml?address={0}&sensor=false", Uri.EscapeDataString(address))).GetResponse())
                    xele = XDocument.Load(response.GetResponseStream()).Element("GeocodeResponse").Element("result").Element("geometry").Element("location");
                XElement targetLat = xele.Element("lat");
                XElement targetLong = xele.Element("lng");
                // The explicit XElement-to-double cast parses with XML number rules, independent
                // of the current culture.
                yourLatLng = new PointLatLng((double)targetLat, (double)targetLong);
                return true;
            }
            catch (Exception)
            {
                // Every failure, network or parse, reports false with (0, 0).
                yourLatLng = new PointLatLng(0, 0);
                return false;
            }
        }
    }
}
