/*
 * Lets a control inside a host be moved into a separate floating tool window and be put back where
 * it was when that window closes. DockExtender only remembers the host and hands out a Floaty for
 * each attached container. The Floaty does the move: it records the container's place, reparents
 * the container into a new window, and restores it in that window's FormClosing handler.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OBDAFEN.FloatControl
{
    /// <summary>
    /// 可以浮动的控件
    /// </summary>
    public interface IFloaty
    {
        /// <summary>
        /// 是否停靠在宿主内部
        /// </summary>
        bool DockOnInside { get; set; }

        /// <summary>
        /// 是否只停靠在宿主上
        /// </summary>
        bool DockOnHostOnly { get; set; }

        /// <summary>
        /// 将控件移到指定屏幕位置的浮动窗口中，关闭窗口时放回原处
        /// </summary>
        void MakeFloatable(int left, int top, int width, int height);
    }

    /// <summary>
    /// 使宿主中的控件可以浮动
    /// </summary>
    public class DockExtender
    {
        private readonly Control _host;

        /// <summary>
        /// 创建宿主的浮动扩展
        /// </summary>
        /// <param name="host">宿主控件</param>
        public DockExtender(Control host)
        {
            _host = host;
        }

        /// <summary>
        /// 使容器可以浮动
        /// </summary>
        /// <param name="container">浮动的控件</param>
        /// <param name="handle">拖动的控件</param>
        /// <param name="splitter">分隔条</param>
        public IFloaty Attach(Control container, Control handle, Control splitter)
        {
            // Each call makes a new Floaty, so two calls for the same container give independent
            // objects.
            return new Floaty(_host, container);
        }

        private class Floaty : IFloaty
        {
            private readonly Control _host;
            private readonly Control _container;

            public Floaty(Control host, Control container)
            {
                _host = host;
                _container = container;
                DockOnInside = true;
            }

            public bool DockOnInside { get; set; }

            public bool DockOnHostOnly { get; set; }

            public void MakeFloatable(int left, int top, int width, int height)
            {
                // Already floating in this Floaty's window.
                Control parent = _container.Parent;
                // The floating window's Tag points back at its Floaty, which is how a repeated
                // call is recognised and ignored.
                if (parent is Form && ((Form)parent).Tag == this)
                    return;
                // Dock, bounds and child index are captured before removal so that FormClosing can
                // restore the container exactly; the container must already have a parent here.
                DockStyle dock = _container.Dock;
                Rectangle bounds = _container.Bounds;
                int index = parent.Controls.GetChildIndex(_container);

                Form window = new Form();
                window.Tag = this;
                window.Text = _container.Text;
                window.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                window.ShowInTaskbar = false;
                window.StartPosition = FormStartPosition.Manual;
                window.Bounds = new Rectangle(left, top, width, height);
                // Owning the window by the host's form keeps it above that form; if the host is on
                // no form, FindForm gives null and the window has no owner.
                window.Owner = _host.FindForm();
                window.FormClosing += (sender, e) =>
                {
                    // Put the container back before the window disposes its children.
                    window.Controls.Remove(_container);
                    _container.Dock = dock;
                    _container.Bounds = bounds;
                    parent.Controls.Add(_container);
                    // Adding puts the control at the end of the collection, so SetChildIndex is
                    // needed to restore its earlier place in the docking and z-order.
                    parent.Controls.SetChildIndex(_container, index);
                };
                parent.Controls.Remove(_container);
                // Fill makes the container take the whole client area of the floating window.
                _container.Dock = DockStyle.Fill;
                window.Controls.Add(_container);
                window.Show();
            }
        }
    }
}
