/*
 * Declares a source of an affiliate id that may be absent.
 */
using Installer.Core.Helpers;

namespace Installer.Core.Affid
{
    public interface IAffidProvider
    {
        Maybe<string> GetAffid();
    }
}
