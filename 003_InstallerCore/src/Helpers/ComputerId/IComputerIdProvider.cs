/*
 * Contract for one call that returns the computer id as a string.
 */
namespace Installer.Core.Helpers.ComputerId
{
    public interface IComputerIdProvider
    {
        string GetComputerId();
    }
}
