// Stands in for the NuGet package Xam.Plugin.Geolocator: the device's position is the one the host
// set (CurrentPosition); none set means no fix (null).
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

        Task<Position> GetLastKnownLocationAsync();
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation : IGeolocator
    {
        /// <summary>The device's position as the host sets it; null while there is no fix.</summary>
        public Position CurrentPosition { get; set; }

        /// <summary>In metres.</summary>
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// Always true in this stub, unlike the plugin, which reports the device's location
        /// hardware and settings.
        /// </summary>
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        /// <summary>
        /// The timeout, token and includeHeading are ignored here; the plugin waits for a real fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            return Task.FromResult(Copy(CurrentPosition));
        }

        public Task<Position> GetLastKnownLocationAsync()
        {
            return Task.FromResult(Copy(CurrentPosition));
        }

        static Position Copy(Position position)
        {
            return position == null ? null : new Position(position.Latitude, position.Longitude);
        }
    }

    public static class CrossGeolocator
    {
        static readonly GeolocatorImplementation _current = new GeolocatorImplementation();

        public static IGeolocator Current => _current;
    }
}
