using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalraVia.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the calling member unless a name is given.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
