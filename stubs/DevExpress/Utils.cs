// Stand-in for the DevExpress utility types: appearances, shared enums and the IndexOf extension.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>
    /// A flag that may also be left to the default.
    /// </summary>
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }

    /// <summary>
    /// Horizontal text alignment; Near is left, the default is centred.
    /// </summary>
    public enum HorzAlignment
    {
        Default,
        Near
    }

    /// <summary>
    /// Where a layout item's text goes.
    /// </summary>
    public enum Locations
    {
        Default,
        Left
    }

    /// <summary>
    /// Colours, font and text options of a control; each one applies only when its Options flag is set.
    /// </summary>
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        internal Color Back(Color other) => Options.UseBackColor ? BackColor : other;

        internal Color Fore(Color other) => Options.UseForeColor ? ForeColor : other;
    }

    /// <summary>
    /// Which appearance values are in use.
    /// </summary>
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    /// <summary>
    /// Text alignment of an appearance.
    /// </summary>
    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    /// <summary>
    /// Options of a find panel.
    /// </summary>
    public class FindOptions
    {
        public string FindNullPrompt { get; set; }
    }
}

namespace DevExpress.Utils.Extensions
{
    /// <summary>
    /// Sequence helpers.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Index of the first element that matches, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
