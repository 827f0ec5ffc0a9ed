/*
 * Runs the native library in a fixed order for each conversion: register the progress callback
 * when one is given, add every input path to the native list, set options, convert to the
 * destination, then clear the list. Each path is copied into an unmanaged UTF-8 buffer, which is
 * freed straight after the native call that uses it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using CmConvertService.Enum;

namespace CmConvertService.lmpl
{
    public class CmConvertService:ICmConvertService
    {
        #region Implementation of ICmConvertService

        int ICmConvertService.ConvertToTif(List<string> imageList, string dstPath, ConvertProcessCallBack.ProgressCallBack processCallBack)
        {
            if (processCallBack != null)
            {
                CmConvertHelper.RegConvertProgressCB(processCallBack);
            }
            foreach (string s in imageList)
            {
                IntPtr pImgPath = StringToHGlobalUtf8(s);
                CmConvertHelper.AddFileToTIFList(pImgPath);
                Marshal.FreeHGlobal(pImgPath);
            }
            // This runs after the files are added and before ConvertToTif, and the quality
            // argument takes its default of 75.
            CmConvertHelper.SetTifCodeOption(1);
            IntPtr dstPtr = StringToHGlobalUtf8(dstPath);

            int functionReturn = CmConvertHelper.ConvertToTif(dstPtr);
            Marshal.FreeHGlobal(dstPtr);
            CmConvertHelper.ClearConvert(2);
            return functionReturn;
        }

        int ICmConvertService.ConvertToPdf(List<string> imageList, string dstPath, ImageCompressionEnum compression, ConvertProcessCallBack.ProgressCallBack processCallBack)
        {
            if (processCallBack != null)
            {
                CmConvertHelper.RegConvertProgressCB(processCallBack);
            }
            foreach (string s in imageList)
            {
                IntPtr pImgPath = StringToHGlobalUtf8(s);
                CmConvertHelper.AddFileToPDFList(pImgPath);
                Marshal.FreeHGlobal(pImgPath);
            }
            // Every named case overwrites the starting 50. For example, Low maps to 90 and High to
            // 50, and that number goes to ConvertToPDF as its compression argument.
            var compressionValue = 50;
            switch (compression)
            {
                case ImageCompressionEnum.Standard:
                    compressionValue = 70;
                    break;
                case ImageCompressionEnum.Low:
                    compressionValue = 90;
                    break;
                case ImageCompressionEnum.High:
                    compressionValue = 50;
                    break;
                default:
                    // The files were already added, so the PDF list is cleared before the throw.
                    CmConvertHelper.ClearConvert(1);
                    throw new ArgumentOutOfRangeException("compression", compression, null);
            }
            IntPtr dstPtr = StringToHGlobalUtf8(dstPath);

            int functionReturn = CmConvertHelper.ConvertToPDF(dstPtr, compressionValue);
            Marshal.FreeHGlobal(dstPtr);
            // The PDF list is also cleared on the success path, so the inputs from this call are
            // not carried into the next PDF conversion.
            CmConvertHelper.ClearConvert(1);
            return functionReturn;
        }

        /// <summary>
        /// Forwards to the native cancel and returns its code unchanged; no list is cleared here.
        /// </summary>
        int ICmConvertService.CancelConvert()
        {
           return CmConvertHelper.CancelConvert();
        }
        #endregion

        /// <summary>
        /// Encodes the string as UTF-8 with one zero byte after it. For example, "a.pdf" gives 5
        /// bytes plus the terminator, 6 in all. The caller must free the result with FreeHGlobal.
        /// </summary>
        private IntPtr StringToHGlobalUtf8(String path)
        {
            // A null path makes GetBytes throw here, before any unmanaged memory is allocated.
            byte[] pPath = Encoding.UTF8.GetBytes(path);
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(pPath.Length + 1);
            Marshal.Copy(pPath, 0, unmanagedPointer, pPath.Length);
            // AllocHGlobal does not zero memory, so the terminator is written explicitly at offset
            // Length.
            Marshal.WriteByte(unmanagedPointer, pPath.Length, 0);
            return unmanagedPointer;
        }
    }
}
