/*
 * Popup display: CurrentPopup holds the shown popup, ShowDialogPopup returns a task with a typed
 * result, and ClosePopup closes the popup.
 */
using System.Threading.Tasks;

namespace Installer.Core.ViewModels.Popup
{
    public interface IPopuper
    {
        PopupViewModelBase CurrentPopup { get; }
        void ShowPopup(PopupViewModelBase popup);
        Task<T> ShowDialogPopup<T>(PopupViewModelBase popup);
        void ClosePopup();
    }
}
