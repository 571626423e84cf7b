/*
 * Holds the ResourceManager that every lookup uses. Initialize must run before LocExtension or
 * ResourceManagerHelper is first used, because their static constructors read it only once.
 * Reading ResourceManager before that, or after passing null, throws InvalidOperationException.
 */
#region USING

using System.Resources;

#endregion

namespace Localization.Helpers
{
    public static class LocConfig
    {
        #region FIELDS

        private static ResourceManager _resource;

        #endregion

        #region PROPERTIES

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resource == null)
                {
                    throw new System.InvalidOperationException("LocConfig not initialized yet! Call LocConfig.Initialize and pass actual ResourceManager.");
                }

                return _resource;
            }
        }

        #endregion

        #region METHODS

        public static void Initialize(ResourceManager resource)
        {
            _resource = resource;
        }

        #endregion
    }
}
