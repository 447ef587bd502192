/*
 * Fixed option lists for alignment combo boxes, each pairing an alignment value with its Japanese
 * label. Items is built once as a static array shared by every binding, and the private setters
 * let entries be set only inside these classes.
 */
using System.Windows;

namespace Yukarinette.Panel
{
    public class ComboBoxTextHorizontalItem
    {
        public TextAlignment Value { get; private set; }
        public string Display { get; private set; }

        public ComboBoxTextHorizontalItem()
        { }

        /// <summary>
        /// Ordered Left, Center, Right, so indexes 0 to 2 follow that order in the list.
        /// </summary>
        public static ComboBoxTextHorizontalItem[] Items { get; } = {
            new ComboBoxTextHorizontalItem(){Value= TextAlignment.Left,Display = "左" },
            new ComboBoxTextHorizontalItem(){Value=TextAlignment.Center, Display = "中央" },
            new ComboBoxTextHorizontalItem(){Value= TextAlignment.Right,Display = "右" },
        };
    }

    /// <summary>
    /// Same three choices, but as HorizontalAlignment, which places an element instead of aligning
    /// its text.
    /// </summary>
    public class ComboBoxHorizontalItem
    {
        public HorizontalAlignment Value { get; private set; }
        public string Display { get; private set; }

        public ComboBoxHorizontalItem() { }

        //位置揃え用
        public static ComboBoxHorizontalItem[] Items { get; } = {
            new ComboBoxHorizontalItem(){Value= HorizontalAlignment.Left,Display = "左" },
            new ComboBoxHorizontalItem(){Value=HorizontalAlignment.Center, Display = "中央" },
            new ComboBoxHorizontalItem(){Value= HorizontalAlignment.Right,Display = "右" },
        };
    }
}
