/*
 * Converts between strings and bytes using one lazily created, shared GBK Encoding. Each method
 * creates the encoding if it is still null, so any of them may be called first. Concurrent first
 * calls may each create an instance, and they behave the same.
 */
using System.Text;

namespace update
{
    /// <summary>
    /// 工具类
    /// </summary>
    public sealed class ToolUtil
    {
        private static Encoding MyEncoding = null;
        private static string encoding = "GBK";

        public static Encoding GetEncoding()
        {
            if (MyEncoding == null)
            {
                MyEncoding = Encoding.GetEncoding(ToolUtil.encoding);
            }
            return MyEncoding;
        }

        /// <summary>
        /// 字符串转换为字节
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string str)
        {
            if (MyEncoding == null)
                MyEncoding = Encoding.GetEncoding(ToolUtil.encoding);

            // A null str makes GetBytes throw ArgumentNullException.
            return MyEncoding.GetBytes(str);
        }

        /// <summary>
        /// 字节转换为字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetString(byte[] str)
        {
            if (MyEncoding == null)
                MyEncoding = Encoding.GetEncoding(ToolUtil.encoding);

            return MyEncoding.GetString(str);
        }
    }
}
