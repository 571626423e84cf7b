/*
 * Subclass of Loc that adds only a public parameterless constructor.
 */
#region USING

using System.Windows;

#endregion

namespace Localization.Helpers
{
    public class LocNum : Loc
    {
        #region CONSTRUCTORS

        public LocNum()
        {
        }

        #endregion
    }
}
