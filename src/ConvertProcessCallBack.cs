/*
 * Holds the delegate the native library calls to report conversion progress.
 */
namespace CmConvertService
{
    /// <summary>
    /// 转换进度回调类
    /// </summary>
    public class ConvertProcessCallBack
    {
        public delegate void ProgressCallBack(int page, int pageCount);
    }
}
