using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Installer.View.SylaTix
{
    /// <summary>
    /// Interaction logic for StartInstallView.xaml
    /// </summary>
    public partial class StartInstallView : UserControl
    {
        public StartInstallView()
        {
            // Creates the named elements declared in StartInstallView.xaml; they are null before
            // this call.
            InitializeComponent();
        }
    }
}
