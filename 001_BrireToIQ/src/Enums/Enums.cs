namespace BrireTo.IQ.Enums
{
    /// <summary>
    /// 获取类型
    /// </summary>
    public enum EnumGrabType
    {
        /// <summary>
        /// 获取采集数据
        /// </summary>
        GrabData,
        /// <summary>
        /// 获取白板数据
        /// </summary>
        Whiteboard,
        /// <summary>
        /// 获取黑板数据
        /// </summary>
        Blackboard,
    }

    #region 图像显示

    /// <summary>
    /// 显示模式
    /// </summary>
    enum EnumDisplayMode
    {
        /// <summary>
        /// 原始信号
        /// </summary>
        Original,
        /// <summary>
        /// 反射率
        /// </summary>
        Reflectivity,
        /// <summary>
        /// CIE RGB
        /// </summary>
        CIERGB,
    }

    #endregion

    #region 光谱曲线

    /// <summary>
    /// 光谱曲线类型
    /// </summary>
    enum EnumSpectralCurveType
    {
        /// <summary>
        /// 原始信号
        /// </summary>
        原始信号,
        /// <summary>
        /// 反射率
        /// </summary>
        反射率,
    }

    /// <summary>
    /// 光谱平滑
    /// </summary>
    enum EnumSpectralSmoothing
    {
        /// <summary>
        /// 不处理
        /// </summary>
        不处理,

        /// <summary>
        /// 均值平滑
        /// </summary>
        均值平滑,

        /// <summary>
        /// 滑动平滑
        /// </summary>
        滑动平滑,

        /// <summary>
        /// SG平滑
        /// </summary>
        SG平滑,

    }

    /// <summary>
    /// 光谱特征定标
    /// </summary>
    enum EnumSpectralFeatureScaling
    {
        /// <summary>
        /// 不处理
        /// </summary>
        不处理,

        /// <summary>
        /// 最大归一化
        /// </summary>
        最大归一化,

        /// <summary>
        /// 最大最小归一化
        /// </summary>
        最大最小归一化,

        /// <summary>
        /// 均值归一化
        /// </summary>
        均值归一化,

        /// <summary>
        /// 矢量归一化
        /// </summary>
        矢量归一化,

        /// <summary>
        /// 标准化
        /// </summary>
        标准化,
    }

    #endregion


    #region 光谱数据

    /// <summary>
    /// 光谱坐标
    /// </summary>
    enum EnumSpectralCoordinate
    {
        /// <summary>
        /// 序号
        /// </summary>
        序号,
        /// <summary>
        /// 波长
        /// </summary>
        波长,
    }

    #endregion
}
