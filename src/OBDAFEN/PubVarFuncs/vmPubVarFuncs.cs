/*
 * Holds helpers used across the controls. There are hex-text conversions of bytes and UTF-8
 * strings that round-trip with each other, a check for running inside a designer, and a license
 * check that reads vmLicenseVerification.License.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OBDAFEN.ActivationControls;

namespace OBDAFEN.PubVarFuncs
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class vmPubVarFuncs
    {
        /// <summary>
        /// 授权检查的结果
        /// </summary>
        public enum TrueFalseNotSure { NO, YES, NA, NC }

        /// <summary>
        /// 字节数组转为16进制字符串，每个字节两位大写
        /// </summary>
        /// <param name="bytes">字节数组</param>
        /// <param name="withSpace">是否以空格分隔</param>
        /// <returns></returns>
        public static string BytesToHexString(byte[] bytes, bool withSpace)
        {
            // For example, {0x0A, 0xFF} gives "0A FF" with spaces and "0AFF" without; an empty
            // array gives an empty string.
            return string.Join(withSpace ? " " : "", bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 字符串的UTF-8字节转为16进制字符串
        /// </summary>
        public static string StringToHexString(string text, bool withSpace)
        {
            return BytesToHexString(Encoding.UTF8.GetBytes(text), withSpace);
        }

        /// <summary>
        /// 将字符串显示为16进制，HexStringValuesToString还原
        /// </summary>
        public static string StringValuesToHexString(string text)
        {
            return StringToHexString(text, true);
        }

        /// <summary>
        /// 将StringValuesToHexString得到的16进制字符串还原
        /// </summary>
        public static string HexStringValuesToString(string hex)
        {
            // Splitting on spaces and dropping empty entries tolerates repeated spaces; each token
            // is parsed as base 16 and throws if it is not hex or is above FF.
            byte[] bytes = hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => Convert.ToByte(h, 16)).ToArray();
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 控件是否处于设计器中
        /// </summary>
        public static bool IsDesignerHosted(Control control)
        {
            // Checked first because it covers controls still in their constructor, before any Site
            // is set.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            // Walks up the parent chain because a child may have no site while a sited ancestor is
            // in design mode.
            for (Control ctrl = control; ctrl != null; ctrl = ctrl.Parent)
            {
                if (ctrl.Site != null && ctrl.Site.DesignMode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 授权检查：没有验证过的授权时为NO；有授权时为NA，并给出剩余天数
        /// </summary>
        /// <param name="daysLeft">剩余天数</param>
        public static TrueFalseNotSure IsLegalSoftware(ref int daysLeft)
        {
            ActivationControls.License license = vmLicenseVerification.License;
            // Without a verified license the result is NO and daysLeft keeps its incoming value.
            if (license == null)
                return TrueFalseNotSure.NO;
            // Subtracts the whole days since activation: Days 30 activated 10 days ago gives 20;
            // after expiry the value goes negative, yet NA is still returned.
            daysLeft = license.Days - (int)(DateTime.Today - license.ActivationDate.Date).TotalDays;
            return TrueFalseNotSure.NA;
        }
    }
}
