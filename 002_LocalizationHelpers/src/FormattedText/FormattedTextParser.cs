/*
 * Turns localized text holding written line-break escapes and bracket tags into Line objects made
 * of fragments, each with its text and the tag names around it. Parse turns several spellings of a
 * line break into one marker, splits on it, then cuts each line at every '['. The pieces are
 * rebuilt in order: an opening tag borrows its closing tag from the next piece, the regex extracts
 * the tag names and inner text, and the next piece then drops that closing tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Localization.Helpers.FormattedText
{
    public class FormattedTextParser
    {
        /// <summary>
        /// This is a verbatim string, so the marker is the four literal characters backslash, r,
        /// backslash, n, not a carriage return and line feed.
        /// </summary>
        private const string NewLine = @"\r\n";

        public IEnumerable<Line> Parse(string input)
        {
            // Each alternative is a written spelling of a line break (\r\n, \r, /r/n, /r/n/, r/n/
            // and r\n\), and each one becomes the single marker.
            var formated = Regex.Replace(input, @"r\\n\\|\/?r\/n\/|\\r\\n?|\/r\/n", NewLine, RegexOptions.Compiled);
            // Empty entries are dropped, so consecutive breaks produce no empty Line.
            var lines = formated.Split(new[] { NewLine }, StringSplitOptions.RemoveEmptyEntries);

            var textLines = new List<Line>();

            for (var index = 0; index < lines.Count(); index++)
            {
                var element = lines[index].Trim();
                var oneLine = new Line();

                // Splitting on '[' removes every open bracket, so a piece that held a tag looks
                // like 'b]text' or '/b]text' until the bracket is put back.
                var elementParts = element.Split('[');

                for (int i = 0; i < elementParts.Length; i++)
                {
                    var s = elementParts[i];
                    var builder = new StringBuilder(s);

                    RestoreRemovedOpenBracket(s, builder);

                    // For example, 'Hello [b]world[/b]!' splits into 'Hello ', 'b]world' and
                    // '/b]!'. The third piece becomes '[/b]!' and is cut to '!' here, because its
                    // closing tag was already attached to the second piece.
                    RemovePreviousTagClosingPart(builder);

                    s = builder.ToString();

                    if (string.IsNullOrEmpty(s))
                        continue;

                    if (!s.StartsWith("["))
                    {
                        oneLine.AddFragment(s);
                        continue;
                    }

                    s = AddClosingTag(builder, elementParts, i);

                    // Without a matching closing tag, the bracketed text, brackets included, is
                    // kept as plain content.
                    if (!_regex.IsMatch(s))
                    {
                        oneLine.AddFragment(s);
                    }
                    else
                    {
                        var match = _regex.Match(s);

                        string allTags = match.Groups["allTag"].Value;
                        string tagData = match.Groups["tagData"].Value;


                        // allTag may hold comma-separated names, as in '[b,i]x[/b]', which gives
                        // the tags 'b' and 'i'. Only the first name has to reappear in the closing
                        // tag.
                        oneLine.AddFragment(new LineFragment(tagData, allTags.Split(',')));
                    }
                }
                textLines.Add(oneLine);
            }
            return textLines;
        }

        /// <summary>
        /// A ']' in a piece means it began with a tag whose '[' was consumed by the split.
        /// </summary>
        private static void RestoreRemovedOpenBracket(string currentPart, StringBuilder builder)
        {
            if (currentPart.IndexOf(']') != -1)
            {
                builder.Insert(0, '[');
            }
        }

        /// <summary>
        /// Drops everything up to and including the first ']' when the piece contains '[/', which
        /// discards a closing tag at its start.
        /// </summary>
        private static void RemovePreviousTagClosingPart(StringBuilder builder)
        {
            var currentPart = builder.ToString();

            if (currentPart.IndexOf("[/", StringComparison.Ordinal) != -1)
            {
                var indexOfClosingBracket = currentPart.IndexOf(']');
                builder.Remove(0, indexOfClosingBracket + 1);
            }
        }

        /// <summary>
        /// Appends the tag at the start of the following piece only when it is a closing tag. If
        /// that piece has no ']', the extracted tag is empty and nothing is added.
        /// </summary>
        private static string AddClosingTag(StringBuilder builder, string[] allParts, int currentPartIndex)
        {
            var nextPartIndex = currentPartIndex + 1;
            if (allParts.Length > nextPartIndex)
            {
                string nextPart = allParts[nextPartIndex];
                nextPart = '[' + nextPart;
                var endIndex = nextPart.IndexOf(']');
                var tag = nextPart.Substring(0, endIndex + 1);
                if (IsCorrectClosingTag(tag))
                {
                    builder.Append(tag);
                }
            }
            return builder.ToString();
        }

        private static bool IsCorrectClosingTag(string closingTag)
        {
            return closingTag.StartsWith("[/");
        }


        private static readonly Regex _regex = new Regex(@"\[(?<allTag>(?<tag>.+)(\:.+)*(\,.+)*)\](?<tagData>.*?)\[\/\k<tag>\]",
                                                        RegexOptions.ExplicitCapture);
    }

    public class Line
    {
        private readonly List<LineFragment> _lineFragments;

        public Line()
        {
            _lineFragments = new List<LineFragment>();
        }

        public void AddFragment(string fragment)
        {
            AddFragment(new LineFragment(fragment));
        }

        public void AddFragment(LineFragment fragment)
        {
            _lineFragments.Add(fragment);
        }

        public IEnumerable<LineFragment> Fragments
        {
            get { return _lineFragments.AsReadOnly(); }
        }

        public override string ToString()
        {
            // Each fragment's content is followed by ';', for example 'Hello ;world;!;'.
            return _lineFragments.Aggregate(string.Empty, (current, lineFragment) => current + (lineFragment + ";"));
        }
    }

    public class LineFragment
    {
        public LineFragment(string content)
            : this(content, new List<string>()) { }

        public LineFragment(string content, IEnumerable<string> tags)
        {
            Content = content;
            Tags = tags;
        }

        public string Content { get; private set; }

        public IEnumerable<string> Tags { get; private set; }

        public override string ToString()
        {
            return Content;
        }
    }
}
