/*
 * Wrapper for the native Micr.dll cheque MICR recognizer. SelectModel passes a model folder to
 * the library, and DoMicr(string) runs recognition on an image file. The result comes back as a
 * string that the library writes into a 512-character buffer. TIFF and GIF files are turned away
 * before the native call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DaltaTix
{
    /// <summary>
    /// 调用金融凭证识别动态连接库
    /// </summary>
    public class Micr
    {
        /// <summary>
        /// 金融凭证识别动态连接库的API接口方法
        /// </summary>
        /// <param name="filename">图像文件名</param>
        /// <param name="result">编码识别的结果</param>
        [DllImport("Micr.dll", EntryPoint = "micr")]
        static extern void DoMicr(string filename, StringBuilder result);

        /// <summary>
        /// 金融凭证识别动态连接库的API接口方法
        /// </summary>
        /// <param name="folder">模型数据库的文件夹</param>
        [DllImport("Micr.dll", EntryPoint = "selectModel")]
        public static extern void SelectModel(string folder);
        /// <summary>
        /// 调用金融凭证识别动态连接库的方法
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string DoMicr(string filename)
        {
            // The check is by extension only, case-insensitive. A file with no extension still
            // goes to the library.
            switch (System.IO.Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".tif":
                case ".tiff":
                case ".gif":
                    // These formats return an empty string without calling the library. This is
                    // the same value a blank recognition result gives.
                    return string.Empty;
            }
            // A capacity of 512 sets the size of the buffer handed to the native call.
            StringBuilder strBuilder = new StringBuilder(512);         
            DoMicr(filename, strBuilder);
            return strBuilder.ToString();
        }
    }
}
