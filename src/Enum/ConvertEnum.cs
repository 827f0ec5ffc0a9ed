namespace CmConvertService.Enum
{
    /// <summary>
    /// 转换图片类型
    /// </summary>
    public enum OutTypeEnum
    {
        /// <summary>
        /// pdf
        /// </summary>
        PdfImage,
        /// <summary>
        /// tif
        /// </summary>
        Tif
    }

    /// <summary>
    /// 转换pdf的压缩因子
    /// </summary>
    public enum ImageCompressionEnum
    {
        /// <summary>
        /// 标准
        /// </summary>
        Standard,
        /// <summary>
        /// 低
        /// </summary>
        Low,
        /// <summary>
        /// 高
        /// </summary>
        High,
    }
}
