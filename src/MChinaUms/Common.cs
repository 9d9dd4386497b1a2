using System.IO;

namespace PaymentLib.MChinaUms
{
    /// <summary>
    /// 银商公用方法
    /// </summary>
    public class Common
    {
        /// <summary>
        /// 读取文本文件(如PEM密钥)的全部内容
        /// </summary>
        public static string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
