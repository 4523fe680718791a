using System;
using System.IO;

namespace OBDAFEN.ActivationControls
{
    /// <summary>
    /// 授权信息
    /// </summary>
    public class License
    {
        /// <summary>
        /// 授权的天数
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// 激活日期
        /// </summary>
        public DateTime ActivationDate { get; set; }
    }

    /// <summary>
    /// 授权验证
    /// </summary>
    public static class vmLicenseVerification
    {
        /// <summary>
        /// 已验证的授权，没有验证时为null
        /// </summary>
        public static License License { get; private set; }

        /// <summary>
        /// 将今天的日期作为试用的开始写入文件
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void ResetLicenseDate(string path)
        {
            File.WriteAllText(path, DateTime.Today.ToString("yyyy-MM-dd"));
        }
    }
}
