/*
 * XAML markup extension that turns a resource key into a value. By default the value is a
 * formatted string; with a resource type it becomes a Thickness, an alignment or a font size. The
 * raw text comes from ResourceManagerHelper, falling back to the markup's default, and the
 * target's Loc.Parameter supplies the format arguments. Loc reuses the static ProvideValue to
 * rebuild text later.
 */
#region USING

using System;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;
using System.Resources;
using System.Globalization;

#endregion

namespace Localization.Helpers
{
    public class LocExtension : LocExtensionBase
    {
        #region Fields

        private static readonly ThicknessConverter _thicknessConverter;
        private static readonly ResourceManager _resourceManager;

        #endregion

        #region Constructors

        public LocExtension(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Reads LocConfig.ResourceManager when the type is first used, so LocConfig must be
        /// initialized before the first LocExtension is created.
        /// </summary>
        static LocExtension()
        {
            _thicknessConverter = new ThicknessConverter();
            _resourceManager = LocConfig.ResourceManager;
        }

        #endregion

        #region Methods

        protected override object OnProvideValue(LocExtensionProvidedValue locExtensionProvidedValue)
        {
            return ProvideValue(locExtensionProvidedValue);
        }

        /// <summary>
        /// The resource value is cast to string, so the key must name a string resource or fall
        /// back to a string default.
        /// </summary>
        public static object ProvideValue(LocExtensionProvidedValue locExtensionProvidedValue)
        {
            var resourceValue = (string)ResourceManagerHelper.GetValue(locExtensionProvidedValue.ResourceKey, locExtensionProvidedValue.DefaultValue);   
         
            object extendedValue = null;
             
            if (locExtensionProvidedValue.TargetObject is DependencyObject)
            {
                extendedValue = Loc.GetParameter((DependencyObject)locExtensionProvidedValue.TargetObject);
            }
            // For example, the resource {0} of {1} with Parameter new object[] { 3, 10 } gives 3
            // of 10, while a single value such as 5 is wrapped into a one-element array.
            if (locExtensionProvidedValue.ResourceType == ResourceType.String)
            {
                // A text without placeholders is returned unchanged.
                // An array parameter gives one format argument per element.
                return string.Format(resourceValue, extendedValue as object[] ?? new[] { extendedValue }); // works both with or without null formatting arguments
            }
            return ConvertNonStringResource(resourceValue, locExtensionProvidedValue.ResourceType);
        }


        /// <summary>
        /// Margin text that ThicknessConverter rejects yields UnsetValue, so the target property
        /// keeps its default. Alignment names are parsed case-sensitively by Enum.Parse, and an
        /// unknown name throws. Font size is parsed with the invariant culture and falls back to
        /// 12, so 14.5 gives 14.5 and abc gives 12. Any other type returns the text unchanged.
        /// </summary>
        private static object ConvertNonStringResource(string resourceValue, ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Margin:
                    if (_thicknessConverter.IsValid(resourceValue))
                    {
                        return _thicknessConverter.ConvertFrom(null, CultureInfo.InvariantCulture, resourceValue);
                    }
                    else
                    {
                        return DependencyProperty.UnsetValue;
                    }
                case ResourceType.HorizontalAlignment:
                    return Enum.Parse(typeof(HorizontalAlignment), resourceValue);
                case ResourceType.VerticalAlignment:
                    return Enum.Parse(typeof(VerticalAlignment), resourceValue);
                case ResourceType.FontSize:
                    double fontSize;
                    return double.TryParse(resourceValue, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out fontSize) ? fontSize : 12D;
                default:
                    return resourceValue;
            }
        }
        #endregion
    }
}
