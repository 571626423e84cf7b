/*
 * Attached properties that let a TextBlock be localized again when its parameter changes.
 * LocExtensionBase stores the resource key in Source, and LocNumExtension marks count-dependent
 * text with IsNum. A new Parameter value then either refreshes the TextBlock's Text binding or
 * reruns LocExtension or LocNumExtension for the stored key. In the second case the result is
 * pushed into FormatTextExtension.FormattedText.
 */
using System.Windows;
using System.Windows.Controls;

namespace Localization.Helpers
{
    public class Loc
    {
        #region PARAMETER PROPERTY

        public static readonly DependencyProperty ParameterProperty = DependencyProperty.RegisterAttached(
            "Parameter",
                typeof(object),
                typeof(Loc),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, ParameterValueChanged));

        /// <summary>
        /// Only TextBlocks react; on other elements the parameter is just stored for the extensions
        /// to read.
        /// </summary>
        private static void ParameterValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock))
            {
                return;
            }

            var textBlock = (TextBlock)d;
            var bindingExpression = textBlock.GetBindingExpression(TextBlock.TextProperty);
            if (bindingExpression != null)
            {
                // With a Text binding the target is refreshed from the binding; otherwise the
                // formatted text is rebuilt from the stored key.
                bindingExpression.UpdateTarget();
            }
            else
            {
                RefreshFormattedTextValue(textBlock);
            }
        }
        /// <summary>
        /// Without a stored key there is nothing to rebuild. The rebuilt request carries only the
        /// target and the key, so the resource type and default value from the original markup are
        /// not used.
        /// </summary>
        private static void RefreshFormattedTextValue(TextBlock textBlock)
        {
            var resourceKey = GetSource(textBlock);
            if (resourceKey == null)
            {
                return;
            }
            // IsNum chooses plural formatting, so with IsNum true and Parameter 3 the key goes
            // through LocNumExtension; otherwise the parameter is formatted into the resource
            // string.
            var formattedText = GetIsNum(textBlock)
                                    ? LocNumExtension.ProvideValue(new LocExtensionProvidedValue { TargetObject = textBlock, ResourceKey = resourceKey.ToString() }).ToString()
                                    : LocExtension.ProvideValue(new LocExtensionProvidedValue { TargetObject = textBlock, ResourceKey = resourceKey.ToString() }).ToString();
            FormatTextExtension.SetFormattedText(textBlock, formattedText);
        }
        public static void SetParameter(DependencyObject @object, object value)
        {
            @object.SetValue(ParameterProperty, value);
        }

        public static object GetParameter(DependencyObject @object)
        {
            return @object.GetValue(ParameterProperty);
        }

        #endregion

        #region SOURCE PROPERTY

        /// <summary>
        /// Holds the resource key; it has no change callback, so changing it alone triggers no
        /// refresh.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
            "Source",
                typeof(object),
                typeof(Loc),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        // This is the form WPF expects
        public static void SetSource(DependencyObject @object, object value)
        {
            @object.SetValue(SourceProperty, value);
        }

        public static object GetSource(DependencyObject @object)
        {
            return @object.GetValue(SourceProperty);
        }

        #endregion

        #region ISNUM PROPERTY

        /// <summary>
        /// Defaults to false and is set to true by LocNumExtension each time it provides a value.
        /// </summary>
        public static readonly DependencyProperty IsNumProperty = DependencyProperty.RegisterAttached(
            "IsNum",
                typeof(bool),
                typeof(Loc),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static void SetIsNum(DependencyObject @object, bool value)
        {
            @object.SetValue(IsNumProperty, value);
        }

        public static bool GetIsNum(DependencyObject @object)
        {
            return (bool)@object.GetValue(IsNumProperty);
        }

        #endregion

    }
}
