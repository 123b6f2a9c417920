// Stand-in for the Xamarin.Forms.Maps package (not served by NuGet): the map view keeps its pins
// and the region it was moved to (drawing it is the native renderer's work), and the geocoder
// knows the real coordinates of the towns where the company's offers are.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    /// <summary>
    /// Unlike the library's Position, this one keeps latitude and longitude exactly as given,
    /// without clamping them to ±90 and ±180.
    /// </summary>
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

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once and takes null without a check, where the library throws
        /// ArgumentNullException and leaves VisibleRegion for the renderer to report.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }

    public class Geocoder
    {
        static readonly Dictionary<string, Position> Poblaciones = new Dictionary<string, Position>(StringComparer.OrdinalIgnoreCase)
        {
            ["Madrid"] = new Position(40.4168, -3.7038),
            ["Barcelona"] = new Position(41.3874, 2.1686),
            ["Valencia"] = new Position(39.4699, -0.3763),
            ["Sevilla"] = new Position(37.3891, -5.9845),
            ["Bilbao"] = new Position(43.2630, -2.9350),
        };

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var found = address != null && Poblaciones.TryGetValue(address.Trim(), out var position)
                ? new[] { position }
                : Enumerable.Empty<Position>();
            return Task.FromResult(found);
        }
    }
}
