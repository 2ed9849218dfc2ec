/*
 * Reads an enum value's Description attribute by reflection, falling back to the value's name.
 */
using System;
using System.ComponentModel;

namespace Tools
{
    /// <summary>
    /// 枚举工具
    /// </summary>
    public static class EnumTool
    {
        /// <summary>
        /// 返回枚举值的 [Description]，没有时返回其名称
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            // For undefined numbers or combined flags, ToString gives no single field name (for
            // example, (EnumLanguage)5 gives "5"), so GetField returns null and that string is
            // returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}
