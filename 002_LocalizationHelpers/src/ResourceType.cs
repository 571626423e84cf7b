/*
 * Lists kinds of localizable value: strings, margins, alignments and font size.
 */
using System;

namespace Localization.Helpers
{
    public enum ResourceType
    {
        String,
        Margin,
        HorizontalAlignment,
        VerticalAlignment,
        FontSize,
    }
}
