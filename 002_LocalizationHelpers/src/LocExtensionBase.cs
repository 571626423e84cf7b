/*
 * Common base of the localization markup extensions. ProvideValue resolves the XAML target and
 * records the key on it as Loc.Source, so Loc can rebuild the text when Loc.Parameter changes. It
 * then hands the key, resource type, default and target to the subclass's OnProvideValue.
 */
#region USING

using System;
using System.Windows;
using System.Windows.Markup;

#endregion

namespace Localization.Helpers
{
    public abstract class LocExtensionBase : MarkupExtension
    {
        #region Methods

        protected abstract object OnProvideValue(LocExtensionProvidedValue locExtensionProvidedValue);

        protected LocExtensionBase(string key)
        {
            Key = key;
        }

        protected LocExtensionBase(string key, ResourceType resourceType, string defaultValue)
        {
            Key = key;
            ResourceType = resourceType;
            Default = defaultValue;
        }
        #endregion

        #region Properties

        /// <summary>
        /// ConstructorArgument ties each property to a constructor parameter, so XAML can write the
        /// extension back in constructor form.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key { get; set; }

        [ConstructorArgument("resourceType")]
        public ResourceType ResourceType { get; set; }

        [ConstructorArgument("defaultValue")]
        public string Default { get; set; }


        #endregion

        #region Methods

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Without target information the extension yields null.
            var service = serviceProvider as IProvideValueTarget;
            if (service == null)
            {
                return null;
            }

            var targetObject = service.TargetObject;

            // Returning the extension itself inside a template makes WPF call ProvideValue again
            // for each element the template creates.
            if (service.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                // In a template. Delay binding to Loc.Parameter until template is instantiated
                return this;
            }

            // A target that is not a DependencyObject still gets a value but no Source, so it
            // cannot be refreshed later.
            if (targetObject is DependencyObject)
            {
                Loc.SetSource((DependencyObject)targetObject, Key);
            }

            return OnProvideValue(new LocExtensionProvidedValue {TargetObject = targetObject, ResourceKey = Key, ResourceType = ResourceType, DefaultValue = Default});
        }





        #endregion
    }
}
