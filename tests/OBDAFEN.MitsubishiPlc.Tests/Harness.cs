/*
 * Shared helpers for the UI tests: Host puts one vmMelsecClient on a shown Form; FakePlc is a
 * loopback listener that logs what it receives and may reply; Harness pumps the message loop,
 * reaches private members by reflection and writes settings files. Tests run one at a time, since
 * they share settings files under Application.StartupPath and the application's message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OBDAFEN.MitsubishiPlc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBDAFEN.MitsubishiPlc.Tests
{
    /// <summary>
    /// A shown Form hosting one vmMelsecClient, as a user's program does.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public Host(string name)
        {
            Form = new Form { Width = 400, Height = 560 };
            Client = new vmMelsecClient { Name = name };
            Form.Controls.Add(Client);
            Form.Show();
            // Pumping 200 ms after Show lets the control finish its start-up work on the message
            // loop before a test touches it.
            Harness.Pump(200);
        }

        public Form Form { get; private set; }

        public vmMelsecClient Client { get; private set; }

        /// <summary>
        /// Closing first raises the form's close events before disposal tears the control down, and
        /// the short pump runs what is still queued.
        /// </summary>
        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Harness.Pump(50);
        }
    }

    /// <summary>
    /// A PLC stand-in on 127.0.0.1: records each request and answers it.
    /// </summary>
    internal sealed class FakePlc : IDisposable
    {
        /// <summary>
        /// Port 0 asks the OS for a free port, and the constructor reads the chosen one into Port.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Null means requests are only recorded and never answered.
        /// </summary>
        private readonly Func<byte[], byte[]> _answer;

        public FakePlc(Func<byte[], byte[]> answer = null)
        {
            _answer = answer;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // The thread is a background thread, so an Accept that stays blocked does not keep the
            // test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// Filled on the serve thread; readers lock on the list itself, as Serve does.
        /// </summary>
        public List<byte[]> Requests { get; } = new List<byte[]>();

        private void Serve()
        {
            try
            {
                // Only one connection is accepted, so a second connect is never served.
                using (Socket socket = _listener.AcceptSocket())
                {
                    byte[] buffer = new byte[4096];
                    int count;
                    // Receive returns 0 when the peer closes, which ends the loop and disposes the
                    // socket; each chunk received is recorded as one request, so a request split
                    // across reads is stored in parts.
                    while ((count = socket.Receive(buffer)) > 0)
                    {
                        byte[] request = buffer.Take(count).ToArray();
                        lock (Requests)
                            Requests.Add(request);
                        if (_answer != null)
                            socket.Send(_answer(request));
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped, or the control closed the connection.
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes a waiting AcceptSocket throw, which Serve catches before
            // it returns.
            _listener.Stop();
        }
    }

    internal static class Harness
    {
        public static void Pump(int ms)
        {
            // The do-while runs at least one DoEvents even for 0 ms, and sleeping 10 ms between
            // passes keeps the wait from spinning.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
        }

        public static bool WaitFor(Func<bool> condition, int ms)
        {
            // The condition is checked before any pumping, so one that is already true returns at
            // once; the deadline is checked only after a false result, so the last check can come
            // about one 20 ms pump after ms.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Pump(20);
            }
            return true;
        }

        public static T Get<T>(object target, string field)
        {
            // Looks only for an instance non-public field on the runtime type, so a field declared
            // private in a base class is not found; a wrong name then throws, because GetField
            // returns null.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Call(object target, string method, params object[] args)
        {
            // Any exception from the invoked method comes out wrapped in
            // TargetInvocationException.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// Writes the settings file that LoadSettings reads for a control of that name.
        /// </summary>
        public static string WriteSettings(string name, string extension, IDictionary<string, string> overrides, params string[] variables)
        {
            // Defaults for every key a test does not override; overrides replace these entries or
            // add new ones.
            var values = new Dictionary<string, string>
            {
                { "ipaddr", "127.0.0.1" }, { "tcpport", "5000" }, { "cycle", "500" }, { "savetologfile", "False" },
                { "logfilepath", Path.Combine(Path.GetTempPath(), "plclog") }, { "showcommu", "False" },
                { "maxlogshowncontent", "30" }, { "monitorconnection", "False" }, { "pingtimeout", "3000" },
                { "showcontenttransaction", "False" }, { "protocol", "MC1E" }
            };
            if (overrides != null)
                foreach (var kv in overrides)
                    values[kv.Key] = kv.Value;
            // Each variable line is keyed by its third comma field, the name, so Speed becomes
            // "speed = D,100,speed,Int16,NONE,0,1,42".
            string text = "[regularconfig]\n" + string.Concat(values.Select(kv => kv.Key + " = " + kv.Value + "\n"))
                + "[variables]\n" + string.Concat(variables.Select(v => v.Split(',')[2] + " = " + v + "\n"));
            // The file sits in the test executable's folder and is named after the control, with
            // the given extension.
            string path = Path.Combine(Application.StartupPath, name + extension);
            File.WriteAllText(path, text);
            return path;
        }

        public static void DeleteSettings(string name)
        {
            // Both files are removed, and File.Delete does not throw when a file is absent, so a
            // test that wrote only a .cfg also cleans up.
            File.Delete(Path.Combine(Application.StartupPath, name + ".cfg"));
            File.Delete(Path.Combine(Application.StartupPath, name + ".bak"));
        }
    }
}
