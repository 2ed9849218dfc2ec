namespace WebAPI.Tables
{
    /// <summary>
    /// 更新服务返回的版本信息（JSON 字段名同属性名）
    /// </summary>
    public class Versions
    {
        /// <summary>
        /// 版本号，如 V2.0.0.14
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 构建号，大于本程序的 BuildVersion 时为新版本
        /// </summary>
        public int build { get; set; }

        /// <summary>
        /// 更新内容，每行一条
        /// </summary>
        public string log { get; set; }

        /// <summary>
        /// 安装包下载地址
        /// </summary>
        public string download_url { get; set; }

        /// <summary>
        /// 安装包的 MD5（十六进制）
        /// </summary>
        public string md5 { get; set; }
    }
}
