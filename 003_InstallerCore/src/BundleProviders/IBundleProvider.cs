/*
 * Contract for loading, replacing and saving the installer Bundle, with a check on whether it can
 * be loaded.
 */
using Installer.Core.XmlContracts;

namespace Installer.Core.BundleProviders
{
    public interface IBundleProvider
    {
        bool CanLoadBundle { get; }
        Bundle GetBundle();
        void UpdateBundle(Bundle newBundle);
        void SaveBundleTo(string path);
    }
}
