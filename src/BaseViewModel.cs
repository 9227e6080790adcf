using System.ComponentModel;

namespace RevitAddinInstall
{
    /// <summary>
    /// Basis-Model-Klasse der neuen Logik nach der grafischen Oberfläche.
    /// Sie stellt die gemeinsamen Methoden zur Verfügung
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler so the event can be raised without any subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        /// <summary>
        /// Meldet die Änderung einer Eigenschaft mit dem angegebenen Namen.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            // Copies the delegate so a handler removed on another thread between check and call
            // does no harm.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(name));
            }
        }

    }

}
