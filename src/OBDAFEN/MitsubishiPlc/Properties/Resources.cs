using System.Drawing;

namespace OBDAFEN.MitsubishiPlc.Properties
{
    /// <summary>
    /// 控件使用的资源
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 关于页面的图标。The art is missing, so this is a blank placeholder made in code.
        /// </summary>
        internal static Bitmap Logo
        {
            get
            {
                Bitmap logo = new Bitmap(50, 45);
                using (Graphics g = Graphics.FromImage(logo))
                    g.Clear(Color.White);
                return logo;
            }
        }
    }
}
