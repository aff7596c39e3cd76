/*
 * Overlay view for the QR scanner that shows a counter as text and raises its own PropertyChanged
 * notification for CounterString each time the value is set.
 */
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views.CustomElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanOverlay : ContentView, INotifyPropertyChanged
    {
        public string CounterString { get; set; }

        public QRScanOverlay()
        {
            InitializeComponent();

            CounterString = "";

            OnPropertyChanged("CounterString");
        }

        public void SetNewCounterValue(int Counter)
        {
            // Invariant culture keeps the counter text free of locale-specific formatting.
            CounterString = Counter.ToString(System.Globalization.CultureInfo.InvariantCulture);
            OnPropertyChanged("CounterString");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
