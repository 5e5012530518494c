// Stand-in for Xamarin.Essentials Geolocation and Geocoding. The device's position is
// DEVICE_LOCATION ("latitude,longitude"); unset means location services are off. A placemark is
// the nearest place of places.csv, embedded beside this file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        public GeolocationAccuracy DesiredAccuracy { get; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    public class Placemark
    {
        public string AdminArea { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string SubAdminArea { get; set; }
        public string SubLocality { get; set; }
        public string SubThoroughfare { get; set; }
        public string Thoroughfare { get; set; }
    }

    public static class Geolocation
    {
        static Location Current()
        {
            var setting = Environment.GetEnvironmentVariable("DEVICE_LOCATION");
            if (string.IsNullOrEmpty(setting))
                return null;
            var parts = setting.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            return new Location { Latitude = parts[0], Longitude = parts[1] };
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        /// <summary>
        /// The requested accuracy is ignored; Xamarin.Essentials uses it to choose how the device
        /// finds its position.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) =>
            Task.FromResult(Current() ?? throw new FeatureNotEnabledException("Location services are not enabled on this device."));
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            using (var reader = new StreamReader(typeof(Geocoding).Assembly.GetManifestResourceStream("Xamarin.Essentials.places.csv")))
            {
                var nearest = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                    .Select(line => line.Trim().Split(','))
                    .OrderBy(place => Math.Pow(double.Parse(place[0], CultureInfo.InvariantCulture) - latitude, 2)
                                    + Math.Pow(double.Parse(place[1], CultureInfo.InvariantCulture) - longitude, 2))
                    .First();
                // Always one placemark from the embedded table, with the country fixed to the
                // United States, where Xamarin.Essentials asks the platform geocoder and may
                // return several.
                IEnumerable<Placemark> placemarks = new[]
                {
                    new Placemark
                    {
                        Locality = nearest[2], AdminArea = nearest[3], SubAdminArea = nearest[4], PostalCode = nearest[5],
                        CountryCode = "US", CountryName = "United States"
                    }
                };
                return Task.FromResult(placemarks);
            }
        }
    }
}
