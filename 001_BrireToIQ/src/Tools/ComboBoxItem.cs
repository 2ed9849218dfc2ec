/*
 * A combo-box item pairing an integer value with its display text, and an extension that replaces
 * a DevExpress ComboBoxEdit's items and selects one by position.
 */
using DevExpress.XtraEditors;

namespace Tool
{
    /// <summary>
    /// 下拉框选项：Index 为选项的值，Value 为显示文字
    /// </summary>
    public class ComboBoxItem
    {
        public int Index { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The editor shows each item by its ToString, so this is the text the user sees.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// 下拉框扩展
    /// </summary>
    public static class ComboBoxEditExtensions
    {
        /// <summary>
        /// 填充选项并选中第 selectedIndex 项（-1 为不选）
        /// </summary>
        public static void BindItems(this ComboBoxEdit comboBox, ComboBoxItem[] items, int selectedIndex)
        {
            comboBox.Properties.Items.Clear();
            comboBox.Properties.Items.AddRange(items);
            // selectedIndex is a position in items, not an item's Index value.
            comboBox.SelectedIndex = selectedIndex;
        }
    }
}
