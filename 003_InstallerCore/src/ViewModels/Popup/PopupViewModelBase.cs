namespace Installer.Core.ViewModels.Popup
{
    /// <summary>
    /// Base of the view models that an <see cref="IPopuper"/> shows.
    /// </summary>
    public abstract class PopupViewModelBase : ViewModelBase
    {
    }
}
