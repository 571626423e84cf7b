/*
 * Reads localized resources by key from the ResourceManager captured from LocConfig when the type
 * is first used. A missing key yields the given default. GetInt32 converts the result, so a stored
 * "7" gives 7.
 */
#region USING

using System;
using System.Resources;

#endregion

namespace Localization.Helpers
{
    public static class ResourceManagerHelper
    {
        #region FIELDS

        private static readonly ResourceManager _resourceManager;

        #endregion

        #region CONSTRUCTORS

        static ResourceManagerHelper()
        {
            _resourceManager = LocConfig.ResourceManager;
        }

        #endregion

        #region METHODS

        public static object GetValue(string key, object defaultValue)
        {
            return _resourceManager.GetObject(key) ?? defaultValue;
        }

        public static int GetInt32(string key, int defaultValue)
        {
            return Convert.ToInt32(GetValue(key, defaultValue));
        }

        #endregion
    }
}
