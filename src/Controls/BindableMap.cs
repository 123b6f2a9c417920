/*
 * Map with a bindable position and bindable pins. A new MapPosition recentres the map. The
 * contents of MapPins are copied into the map's own Pins whenever the property is replaced or the
 * collection changes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SolteNo.Controls
{
    /// <summary>
    /// Mapa enlazable: una nueva MapPosition lo mueve allí, y los pins de MapPins se mantienen en
    /// Pins.
    /// </summary>
    public class BindableMap : Map
    {
        /// <summary>
        /// Spans 0.05 degrees of latitude and longitude around the new centre. The callback runs
        /// only on a change, so the default (0, 0) alone does not move the map.
        /// </summary>
        public static readonly BindableProperty MapPositionProperty =
            BindableProperty.Create(nameof(MapPosition), typeof(Position), typeof(BindableMap), new Position(),
                propertyChanged: (b, o, n) => ((BindableMap)b).MoveToRegion(new MapSpan((Position)n, 0.05, 0.05)));

        public static readonly BindableProperty MapPinsProperty =
            BindableProperty.Create(nameof(MapPins), typeof(ObservableCollection<Pin>), typeof(BindableMap),
                propertyChanged: (b, o, n) => ((BindableMap)b).CambiarPins((ObservableCollection<Pin>)o, (ObservableCollection<Pin>)n));

        public Position MapPosition
        {
            get => (Position)GetValue(MapPositionProperty);
            set => SetValue(MapPositionProperty, value);
        }

        public ObservableCollection<Pin> MapPins
        {
            get => (ObservableCollection<Pin>)GetValue(MapPinsProperty);
            set => SetValue(MapPinsProperty, value);
        }

        /// <summary>
        /// Unhooks the replaced collection so its later changes no longer touch this map, then
        /// hooks the new one.
        /// </summary>
        private void CambiarPins(ObservableCollection<Pin> anteriores, ObservableCollection<Pin> nuevos)
        {
            if (anteriores != null)
                anteriores.CollectionChanged -= PinsCambiados;
            if (nuevos != null)
                nuevos.CollectionChanged += PinsCambiados;
            CopiarPins();
        }

        private void PinsCambiados(object sender, NotifyCollectionChangedEventArgs e) => CopiarPins();

        private void CopiarPins()
        {
            // Every change rebuilds Pins from scratch, whatever kind of change it was. A null
            // MapPins leaves the map with no pins.
            Pins.Clear();
            foreach (var pin in MapPins ?? Enumerable.Empty<Pin>())
                Pins.Add(pin);
        }
    }
}
