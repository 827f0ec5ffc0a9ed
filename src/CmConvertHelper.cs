/*
 * Declares the Cdecl entry points of CmConvert2.dll. The library keeps separate TIF and PDF input
 * lists between calls. Callers add files one at a time, convert the whole list to an output path,
 * and then clear it. Path arguments are raw pointers, so callers build their own null-terminated
 * buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace CmConvertService
{
    class CmConvertHelper
    {
        private const string SDK_PATH = @"\CamSDK\Convert\CmConvert2.dll";

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AddFileToTIFList(IntPtr srcPath);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConvertToTif(IntPtr OutputPath);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AddFileToPDFList(IntPtr srcPath);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConvertToPDF(IntPtr OutputPath, int compression);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ClearConvert(int listType);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegConvertProgressCB(ConvertProcessCallBack.ProgressCallBack callBack);

        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CancelConvert();

        /// <summary>
        /// When nJpegQuality is omitted it is 75, as in the service's TIF call.
        /// </summary>
        [DllImport(SDK_PATH, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTifCodeOption(int nType, int nJpegQuality = 75);
    }
}
