using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Installer.Core.ViewModels
{
    /// <summary>
    /// Base of the view models that the installer's views bind to.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
