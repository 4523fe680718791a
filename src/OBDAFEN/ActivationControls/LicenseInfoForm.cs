/*
 * Builds a fixed-size dialog that shows a license's day count and activation date in one
 * auto-sized label.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OBDAFEN.ActivationControls
{
    /// <summary>
    /// 显示授权信息的对话框
    /// </summary>
    public class LicenseInfoForm : Form
    {
        /// <summary>
        /// 显示授权的天数和激活日期
        /// </summary>
        /// <param name="license">授权</param>
        public LicenseInfoForm(License license)
        {
            Text = "激活信息";
            ClientSize = new Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The license must not be null; the CR-LF splits the text into two lines, and the date
            // is written as year, month and day joined by hyphens.
            Controls.Add(new Label
            {
                Location = new Point(12, 12),
                AutoSize = true,
                Text = "授权天数：" + license.Days + "\r\n激活日期：" + license.ActivationDate.ToString("yyyy-MM-dd")
            });
        }
    }
}
