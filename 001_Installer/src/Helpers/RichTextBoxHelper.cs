/*
 * Provides an attached DocumentText property so a binding can supply plain text to a RichTextBox.
 * Each change builds a new FlowDocument from the text and replaces the control's document.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Installer.Helpers
{
    public class RichTextBoxHelper : DependencyObject
    {

        public static string GetDocumentText(DependencyObject obj)
        {
            return (string)obj.GetValue(DocumentTextProperty);
        }

        public static void SetDocumentText(DependencyObject obj, string value)
        {
            obj.SetValue(DocumentTextProperty, value);
        }

        public static readonly DependencyProperty DocumentTextProperty =
            DependencyProperty.RegisterAttached("DocumentText", typeof(string), typeof(RichTextBoxHelper), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = (obj, e) =>
                {
                    // The cast throws if the property is attached to anything other than a
                    // RichTextBox.
                    var richTextBox = (RichTextBox)obj;

                    string text = GetDocumentText(richTextBox);
                    // Null, empty or whitespace-only text leaves the current document as it is, so
                    // a blank value never clears it.
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        var doc = new FlowDocument();

                        // Load the plain text into the document
                        var textRange = new TextRange(doc.ContentStart, doc.ContentEnd);
                        // Loading as DataFormats.Text inserts the UTF-8 bytes as plain text, not
                        // parsed as RTF or XAML.
                        textRange.Load(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(text)), DataFormats.Text);

                        richTextBox.Document = doc;
                    }
                }
            });
    }

}
