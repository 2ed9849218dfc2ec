namespace Singlechips
{
    /// <summary>
    /// 指令回调
    /// </summary>
    public class Result<T>
    {
        /// <summary>
        /// Success and Value are set independently; a failed result may still carry a value.
        /// </summary>
        public Result(bool success, T value)
        {
            this.Success = success;
            this.Value = value;
        }

        /// <summary>
        /// 指令执行是否返回成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 指令回调有返回值的对象
        /// </summary>
        public T Value { get; set; }
    }
}
