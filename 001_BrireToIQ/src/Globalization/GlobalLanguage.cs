/*
 * Holds the interface language and the translation data loaded for it. Load picks English only for
 * LCID 1033 and Chinese otherwise, then replaces LanguageLibrary: an empty library for Chinese, or
 * the parsed Languages/<lcid>.json for English. ToMultiLanguage looks strings up in the current
 * library's Messages at call time. With Chinese, or after a failed load, every text is therefore
 * returned unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Log;
using Newtonsoft.Json;

namespace BrireTo.IQ.Globalization
{
    /// <summary>
    /// 界面语言（值为 LCID）
    /// </summary>
    public enum EnumLanguage
    {
        [Description("简体中文")]
        ZH_CN = 2052,
        [Description("English")]
        EN_US = 1033,
    }

    /// <summary>
    /// 翻译条目：窗口或控件的名称与译文；窗口条目的 Controls 为其控件条目
    /// </summary>
    public class Item
    {
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Initialized empty so that a JSON entry without Controls still yields a non-null list.
        /// </summary>
        public List<Item> Controls { get; set; } = new List<Item>();
    }

    /// <summary>
    /// 语言库：Languages/&lt;lcid&gt;.json 的内容
    /// </summary>
    public class LanguageLibrary
    {
        /// <summary>
        /// 窗口译文，按窗口 Name 查找
        /// </summary>
        public List<Item> Forms { get; set; } = new List<Item>();

        /// <summary>
        /// 提示文字译文，键为中文原文
        /// </summary>
        public Dictionary<string, string> Messages { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// 当前语言与其语言库
    /// </summary>
    public static class GlobalLanguage
    {
        public static EnumLanguage Language { get; private set; } = EnumLanguage.ZH_CN;

        public static LanguageLibrary LanguageLibrary { get; private set; } = new LanguageLibrary();

        /// <summary>
        /// 加载语言；中文为界面设计文字，无需文件，其他语言读取程序目录下的 Languages/&lt;lcid&gt;.json。
        /// 未知的值（如 0）按中文处理。
        /// </summary>
        public static void Load(int lcid)
        {
            // Any value other than 1033 maps to Chinese, so 0 and 1041 alike load no file.
            Language = lcid == (int)EnumLanguage.EN_US ? EnumLanguage.EN_US : EnumLanguage.ZH_CN;
            // Reset before reading, so a failed read does not keep the previous language's texts
            // and lookups fall back to the original text.
            LanguageLibrary = new LanguageLibrary();
            if (Language == EnumLanguage.ZH_CN)
            {
                return;
            }
            var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Languages", lcid + ".json");
            try
            {
                LanguageLibrary = JsonConvert.DeserializeObject<LanguageLibrary>(File.ReadAllText(path));
            }
            catch (System.Exception ex)
            {
                // A missing or malformed file is only logged, leaving the empty library, so
                // English mode then shows the Chinese texts.
                LogTool.WriteLog("读取语言文件失败 " + path, ex);
            }
        }
    }

    /// <summary>
    /// 文字翻译
    /// </summary>
    public static class MultiLanguage
    {
        /// <summary>
        /// 返回当前语言的译文，没有译文时返回原文
        /// </summary>
        public static string ToMultiLanguage(this string text)
        {
            // Null passes through as null; keys are the exact Chinese source strings, so any
            // difference in wording misses the lookup.
            return text != null && GlobalLanguage.LanguageLibrary.Messages.TryGetValue(text, out var value) ? value : text;
        }
    }
}
