/*
 * Defines the conversion contract. Each call takes a list of input files and an output path, and
 * returns the native result code. A progress callback can be passed, and cancellation is a
 * separate call.
 */
using System;
using System.Collections.Generic;
using CmConvertService.Enum;

namespace CmConvertService
{
    public interface ICmConvertService
    {
        /// <summary>
        /// 将文件转换为tif
        /// </summary>
        int ConvertToTif(List<string> imageList,String dstPath, ConvertProcessCallBack.ProgressCallBack processCallBack);
        /// <summary>
        /// 将文件转换为pdf
        /// </summary>
        /// <param name="compression">压缩因子</param>
        int ConvertToPdf(List<string> imageList, String dstPath, ImageCompressionEnum compression, ConvertProcessCallBack.ProgressCallBack processCallBack);
        /// <summary>
        /// 取消转换
        /// </summary>
        int CancelConvert();
    }
}
