using System;
using System.IO;
using System.Windows.Forms;
using OBDAFEN.MitsubishiPlc;

namespace Example
{
    /// <summary>
    /// A host for the vmMelsecClient control, as a user's program would be.
    /// Arguments: [ip address] [port], by default 127.0.0.1 5000.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 5000;

            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "vmMelsecClient";
            form.ClientSize = new System.Drawing.Size(320, 480);

            vmMelsecClient client = new vmMelsecClient();
            client.Name = "melsecClient";
            client.Dock = DockStyle.Fill;
            client.EnableLog = true;
            client.LogFilePath = Path.Combine(Application.StartupPath, "log");
            client.OnDataChanged += (sender, e) =>
            {
                foreach (Variable v in e.Variables)
                    Console.WriteLine(v.Name + "=" + v.Value);
            };
            form.Controls.Add(client);

            form.Load += (sender, e) =>
            {
                client.LoadSettings();
                // The arguments win over the saved address, so the control never dials its
                // built-in one.
                client.IpAddr = ip;
                client.PortNum = port;
            };
            form.FormClosing += (sender, e) => client.SaveSettings();

            Application.Run(form);
        }
    }
}
