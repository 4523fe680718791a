// Stand-in for activation: activating needs the maker's licence server, which is not here. This
// dialog takes an activation code and always refuses it, and says so; no licence is ever made.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBDAFEN.ActivationControls
{
    /// <summary>
    /// 输入激活码的对话框
    /// </summary>
    public class ActivationForm : Form
    {
        private readonly TextBox txtCode;
        private readonly Button btnActivate;
        private readonly Label lblResult;

        /// <summary>
        /// 创建对话框
        /// </summary>
        public ActivationForm()
        {
            Text = "激活软件";
            ClientSize = new Size(360, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            Label lblCode = new Label { Text = "激活码", Location = new Point(12, 18), AutoSize = true };
            txtCode = new TextBox { Location = new Point(70, 14), Width = 190 };
            btnActivate = new Button { Text = "激活", Location = new Point(270, 12), Width = 75 };
            btnActivate.Click += btnActivate_Click;
            lblResult = new Label { Location = new Point(12, 50), Size = new Size(336, 60), ForeColor = Color.Red };
            Controls.AddRange(new Control[] { lblCode, txtCode, btnActivate, lblResult });
            AcceptButton = btnActivate;
        }

        private void btnActivate_Click(object sender, EventArgs e)
        {
            // The licence server is not here, so every code is refused.
            lblResult.Text = "激活失败：无法连接授权服务器，激活码未被接受。";
        }
    }
}
