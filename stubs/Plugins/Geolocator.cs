// Stand-in for the Xam.Plugin.Geolocator plug-in (the phone's GPS): the position is the one the
// KYC_POSITION environment variable gives as "latitude,longitude" (invariant culture, e.g.
// "51.5,-0.12"). Unset, a request fails at once, as a phone without a fix does after its timeout.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    /// <summary>
    /// Entry point of the geolocator plug-in.
    /// </summary>
    public static class CrossGeolocator
    {
        /// <summary>
        /// The one geolocator.
        /// </summary>
        public static IGeolocator Current { get; } = new SettingGeolocator();
    }

    /// <summary>
    /// Answers the position from KYC_POSITION, read at each call.
    /// </summary>
    internal class SettingGeolocator : IGeolocator
    {
        private const string Variable = "KYC_POSITION";

        public double DesiredAccuracy { get; set; } = 100;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null,
            bool includeHeading = false)
        {
            try
            {
                return Task.FromResult(ReadSetting());
            }
            catch (Exception e)
            {
                return Task.FromException<Position>(e);
            }
        }

        private static Position ReadSetting()
        {
            var setting = Environment.GetEnvironmentVariable(Variable);

            if (string.IsNullOrWhiteSpace(setting))
                throw new TimeoutException($"No position fix ({Variable} is not set)");

            var parts = setting.Split(',');

            if (parts.Length != 2)
                throw new FormatException($"{Variable} must be \"latitude,longitude\", not \"{setting}\"");

            return new Position
            {
                Latitude = double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture)
            };
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A point on the earth, in degrees.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// The phone's GPS.
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>
        /// The accuracy asked for, in meters.
        /// </summary>
        double DesiredAccuracy { get; set; }

        /// <summary>
        /// The current position; throws when there is no fix.
        /// </summary>
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null,
            bool includeHeading = false);
    }
}
