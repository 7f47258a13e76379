// Stand-in for Xamarin.Geolocation (Xamarin.Mobile's Geolocator): the position is the host's (Host.Latitude/Longitude).
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidStandIn;

namespace Xamarin.Geolocation
{
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    // Unauthorized when both location permissions are denied; unavailable when the host has no position (NaN).
    public class Geolocator
    {
        public Geolocator(Context context) { }

        public double DesiredAccuracy { get; set; }
        /// <summary>
        /// Both are fixed true here, whatever the device; in Xamarin.Mobile they depend on the
        /// device's location providers.
        /// </summary>
        public bool IsGeolocationAvailable { get { return true; } }
        public bool IsGeolocationEnabled { get { return true; } }
        public event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>
        /// The timeout and DesiredAccuracy are not used here, and the host's position comes back at
        /// once, where Xamarin.Mobile waits at most that many milliseconds for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeout)
        {
            GeolocationError? error = null;
            if (Host.DeniedPermissions.Contains(Android.Manifest.Permission.AccessFineLocation)
                && Host.DeniedPermissions.Contains(Android.Manifest.Permission.AccessCoarseLocation))
                error = GeolocationError.Unauthorized;
            else if (double.IsNaN(Host.Latitude) || double.IsNaN(Host.Longitude))
                error = GeolocationError.PositionUnavailable;
            if (error != null)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(error.Value));
                return Task.FromException<Position>(new GeolocationException(error.Value));
            }
            return Task.FromResult(new Position { Timestamp = DateTimeOffset.Now, Latitude = Host.Latitude, Longitude = Host.Longitude });
        }
    }
}
