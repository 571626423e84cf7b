/*
 * Declares how a key stem and a count are turned into a resource key.
 */
using System.Resources;

namespace Localization.Helpers.StringFormatHelper
{
    #region locStringFormatter
    
    internal interface ILocStringFormatter
    {
        string GetResourceKey(string keyCore, long count);
    }

    #endregion locStringFormatter
}
