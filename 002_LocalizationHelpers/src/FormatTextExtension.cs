/*
 * Renders a marked-up string as the inline content of a TextBlock, driven by attached properties.
 * Setting FormattedText clears the TextBlock and has FormattedTextParser split the text into lines
 * of tagged fragments. Each fragment becomes a styled Run, or a Hyperlink wrapping one, and lines
 * are separated by LineBreaks. The same text without markup becomes the tooltip. Hyperlinks are
 * matched by their Tag against string-keyed dictionaries of commands and of command parameters.
 * Those are applied whenever either dictionary changes and again after every rebuild, so they can
 * be set before or after the text. Converter and ConverterValue only serve the Convertible tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using Localization.Helpers.FormattedText;

namespace Localization.Helpers
{
    public static class FormatTextExtension
    {
        /// <summary>
        /// Shared converter used only for the fixed default hyperlink colour; GetInline creates its
        /// own converters for F: tags.
        /// </summary>
        private static BrushConverter brushConverter = new BrushConverter();

        /// <summary>
        /// Changing this value rebuilds every inline of the TextBlock; setting it to null leaves
        /// the TextBlock empty.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(FormatTextExtension),
                                                                                       new UIPropertyMetadata(null, FormattedTextPropertyChanged));

        /// <summary>
        /// Neither converter property has a change callback, so changing them alone does not
        /// rebuild the text; they are read only while a Convertible tag is processed.
        /// </summary>
        public static readonly DependencyProperty ConverterProperty = DependencyProperty.RegisterAttached("Converter", typeof(IValueConverter), typeof(FormatTextExtension));
        public static readonly DependencyProperty ConverterValueProperty = DependencyProperty.RegisterAttached("ConverterValue", typeof(object), typeof(FormatTextExtension));

        /// <summary>
        /// Keys are hyperlink tags, such as c1 from a Hyperlink:c1 fragment, matching the keys
        /// MultiComamndConverter produces.
        /// </summary>
        public static readonly DependencyProperty HyperlinkCommandsProperty = DependencyProperty.RegisterAttached("HyperlinkCommands", typeof(Dictionary<string, ICommand>), typeof(FormatTextExtension),
                                                                                                        new PropertyMetadata(null, HyperlinkCommandsPropertyChanged));

        /// <summary>
        /// Uses the same keys as the commands dictionary; each value becomes the CommandParameter
        /// of the hyperlink with that tag.
        /// </summary>
        public static readonly DependencyProperty HyperlinkCommandsParametersProperty = DependencyProperty.RegisterAttached("HyperlinkCommandsParameters", typeof(Dictionary<string, object>), typeof(FormatTextExtension),
                                                                                                                             new PropertyMetadata(null, HyperlinkCommandsParametersPropertyChanged));

        #region Public methods

        public static string GetFormattedText(TextBlock textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(TextBlock textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static IValueConverter GetConverter(TextBlock textBlock)
        {
            return (IValueConverter)textBlock.GetValue(ConverterProperty);
        }

        public static void SetConverter(TextBlock textBlock, IValueConverter value)
        {
            textBlock.SetValue(ConverterProperty, value);
        }

        public static object GetConverterValue(TextBlock textBlock)
        {
            return textBlock.GetValue(ConverterValueProperty);
        }

        public static void SetConverterValue(TextBlock textBlock, object value)
        {
            textBlock.SetValue(ConverterValueProperty, value);
        }

        public static Dictionary<string, ICommand> GetHyperlinkCommands(TextBlock textBlock)
        {
            return (Dictionary<string, ICommand>)textBlock.GetValue(HyperlinkCommandsProperty);
        }

        public static void SetHyperlinkCommands(TextBlock textBlock, Dictionary<string, ICommand> value)
        {
            textBlock.SetValue(HyperlinkCommandsProperty, value);
        }

        public static Dictionary<string, object> GetHyperlinkCommandsParameters(TextBlock textBlock)
        {
            return (Dictionary<string, object>)textBlock.GetValue(HyperlinkCommandsParametersProperty);
        }

        public static void SetHyperlinkCommandsParameters(TextBlock textBlock, Dictionary<string, object> value)
        {
            textBlock.SetValue(HyperlinkCommandsParametersProperty, value);
        }

        #endregion


        #region Event handlers

        /// <summary>
        /// Applies new commands to the hyperlinks already built; if the text is set later,
        /// FormattedTextPropertyChanged applies them again to the new hyperlinks.
        /// </summary>
        public static void HyperlinkCommandsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            HyperlinkAttributesChanged(textBlock, e.NewValue);
        }

        /// <summary>
        /// Handled like the commands change; the runtime type of the new value, not which property
        /// changed, decides in HyperlinkAttributesChanged whether commands or parameters are set.
        /// </summary>
        public static void HyperlinkCommandsParametersPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            HyperlinkAttributesChanged(textBlock, e.NewValue);
        }

        /// <summary>
        /// Walks only the top-level inlines, which is where GetInline puts each Hyperlink. A null
        /// dictionary, as when the property is cleared, leaves existing commands and parameters in
        /// place. A dictionary of ICommand sets Command; any other value is treated as the
        /// parameters dictionary.
        /// </summary>
        private static void HyperlinkAttributesChanged(TextBlock textBlock, object newValue)
        {
            if (newValue == null)
            {
                return;
            }

            foreach (var inline in textBlock.Inlines)
            {
                var hyperlink = inline as Hyperlink;
                if (hyperlink != null)
                {
                    // A hyperlink without a style gets a fixed default colour and an underline
                    // drawn one pixel below the text; a styled hyperlink keeps its own look.
                    if (hyperlink.Style == null)
                    {
                        hyperlink.Foreground = (Brush)brushConverter.ConvertFrom("#2b7de1");
                        var textDecoration = new TextDecoration
                        {
                            Location = TextDecorationLocation.Underline,
                            PenOffset = 1,
                            PenOffsetUnit = TextDecorationUnit.Pixel,
                            PenThicknessUnit = TextDecorationUnit.FontRecommended
                        };
                        hyperlink.TextDecorations = new TextDecorationCollection { textDecoration };
                    }

                    if (newValue is Dictionary<string, ICommand>)
                    {
                        ICommand command;
                        // A hyperlink whose tag has no entry keeps its current command.
                        if (((Dictionary<string, ICommand>)newValue).TryGetValue(hyperlink.Tag.ToString(), out command))
                        {
                            hyperlink.Command = command;
                        }
                    }
                    else
                    {
                        object commandParameter;
                        if (((Dictionary<string, object>)newValue).TryGetValue(hyperlink.Tag.ToString(), out commandParameter))
                        {
                            hyperlink.CommandParameter = commandParameter;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inlines are rebuilt from scratch on every change, while the StringBuilder gathers the
        /// same fragments as plain text for the tooltip.
        /// </summary>
        public static void FormattedTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // Clear the content
            textBlock.Inlines.Clear();
            var sb = new StringBuilder();

            // A null value leaves the TextBlock empty and does not touch the tooltip.
            if (e.NewValue == null)
            {
                return;
            }

            var parser = new FormattedTextParser();
            // The lines are listed once so that the First comparison below and the loop work on
            // the same line objects.
            var lines = parser.Parse(e.NewValue.ToString()).ToList();

            foreach (var line in lines)
            {
                // add a line break between Lines
                if (line != lines.First())
                {
                    textBlock.Inlines.Add(new LineBreak());
                    sb.Append(Environment.NewLine);
                }

                foreach (var item in line.Fragments)
                {
                    // Each fragment becomes one inline; for example, tags B and FS:14 with the
                    // content Total give a bold Run of size 14, and the tooltip gets the bare word
                    // Total.
                    textBlock.Inlines.Add(GetInline(item.Tags, item.Content, textBlock));
                    sb.Append(item.Content);
                }
            }

            // Parsing creates new hyperlinks, so commands and parameters already attached must be
            // reapplied.
            var hyperlinkCommands = GetHyperlinkCommands(textBlock);
            if (hyperlinkCommands != null && hyperlinkCommands.Count > 0)
            {
                HyperlinkAttributesChanged(textBlock, hyperlinkCommands);
            }
            var hyperlinkCommandsParameters = GetHyperlinkCommandsParameters(textBlock);
            if (hyperlinkCommandsParameters != null && hyperlinkCommandsParameters.Count > 0)
            {
                HyperlinkAttributesChanged(textBlock, hyperlinkCommandsParameters);
            }

            // The tooltip holds the text without markup, with lines joined by Environment.NewLine.
            textBlock.ToolTip = sb.ToString();
        }

        #endregion

        /// <summary>
        /// Looks the style up from the main window's resources; a missing key makes FindResource
        /// throw, and an empty name throws InvalidDataException. A style for another target type is
        /// rebuilt as a Run style. It keeps only setters whose property Run also exposes, found
        /// through a public static field named after the property plus Property, such as
        /// FontSizeProperty.
        /// </summary>
        private static Style GetStyle(string styleName)
        {
            Style style = string.IsNullOrEmpty(styleName) ? null : (Style)Application.Current.MainWindow.FindResource(styleName);
            if (style == null)
            {
                throw new InvalidDataException("Invalid style name.");
            }

            if (style.TargetType != typeof(Run))
            {
                var runStyle = new Style(typeof(Run));
                foreach (var setter in style.Setters)
                {
                    if (typeof(Run).GetField(((Setter)setter).Property.Name + "Property", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy) != null)
                    {
                        runStyle.Setters.Add(setter);
                    }
                }

                style = runStyle;
            }

            return style;
        }

        /// <summary>
        /// Applies the tags in order to one Run, so a later weight tag overrides an earlier one; B
        /// followed by L gives Light. A Hyperlink tag wraps the Run and returns at once, so any
        /// tags listed after it are ignored. Tags that match no branch are skipped.
        /// </summary>
        private static Inline GetInline(IEnumerable<string> tagCollection, string text, TextBlock textBlock)
        {
            var run = new Run(text);

            foreach (var tag in tagCollection)
            {
                // Bold
                if (tag.Equals("B"))
                {
                    run.FontWeight = FontWeights.Bold;
                }
                else if (tag.Equals("SB"))
                {
                    run.FontWeight = FontWeights.SemiBold;
                }
                else if (tag.Equals("DB"))
                {
                    run.FontWeight = FontWeights.DemiBold;
                }
                else if (tag.Equals("L"))
                {
                    run.FontWeight = FontWeights.Light;
                }
                else if (tag.Equals("N"))
                {
                    run.FontWeight = FontWeights.Normal;
                }
                else if (tag.StartsWith("Convertible:"))
                {
                    // Data bound property (will be transformed by a given converter)
                    var converter = GetConverter(textBlock);
                    if (converter == null)
                    {
                        throw new InvalidDataException(string.Format("Declare converter is XAML to use tag {0}", tag));
                    }

                    // The text between the first and any second colon is the property name;
                    // Convertible:Foreground sets Run.Foreground from the converter result. The
                    // converter receives ConverterValue, or the fragment text when that is null.
                    var name = tag.Split(':')[1];
                    var propertyDescriptor = DependencyPropertyDescriptor.FromName(name, run.GetType(), run.GetType());
                    run.SetValue(propertyDescriptor.DependencyProperty, converter.Convert(GetConverterValue(textBlock) ?? text, run.GetType(), null, CultureInfo.CurrentCulture));
                }
                else if (tag.StartsWith("FS:"))
                {
                    double size;
                    // Parsed with the invariant culture, so FS:14.5 gives 14.5 whatever the UI
                    // language; a value that is not a number throws.
                    if (!double.TryParse(tag.Split(':')[1], NumberStyles.Any, CultureInfo.InvariantCulture, out size))
                    {
                        throw new InvalidDataException("Invalid font-size tag data");
                    }
                    run.FontSize = size;
                }
                else if (tag.StartsWith("F:"))
                {
                    // Hex values go through ConvertFrom and named colours through
                    // ConvertFromString; both give a SolidColorBrush.
                    var color = tag.Split(':')[1];
                    if (color.StartsWith("#"))
                    {
                        // #233223
                        run.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(color);
                    }
                    else
                    {
                        // dark green
                        run.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(color);
                    }
                }
                else if (tag.StartsWith("Style:"))
                {
                    var style = GetStyle(tag.Split(':')[1]);
                    run.Style = style;
                }
                else if (tag.StartsWith("Hyperlink:"))
                {
                    // The tag text after the colon, such as c1 from Hyperlink:c1, becomes the key
                    // looked up in the command and parameter dictionaries.
                    var link = new Hyperlink(run);

                    link.Tag = tag.Split(':')[1];
                    return link;
                }
            }

            return run;
        }
    }
}
