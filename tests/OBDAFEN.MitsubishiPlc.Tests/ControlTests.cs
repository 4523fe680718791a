/*
 * Exercises a vmMelsecClient control end to end inside a shown Form, against loopback TCP
 * listeners and settings files written beside the test executable. A test builds a Host, often
 * writes a .cfg (and sometimes a .bak) through Harness.WriteSettings first, and calls
 * LoadSettings. It then drives the control through its public members or, by reflection, its
 * private fields and handlers. It pumps the Windows message loop so queued UI work runs before it
 * asserts. Settings files are named after the control, so each test uses its own name and deletes
 * its files when it ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OBDAFEN.PubVarFuncs;
using SourceGrid;
using Xunit;

namespace OBDAFEN.MitsubishiPlc.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Variable lines are comma-separated, and Harness keys each one by its third field. Speed
        /// has an eighth field, which GetGivesCachedValueOrEmpty shows comes back from Get as the
        /// cached value "42" before any read. Level has no eighth field.
        /// </summary>
        private const string Speed = "D,100,speed,Int16,NONE,0,1,42";
        private const string Level = "D,200,level,Int16,NONE,0,1";

        [Fact]
        public void StartConnectsToListenerAndStopDisconnects()
        {
            // FakePlc is given no answer function, so it accepts the connection and records
            // requests but never replies; only the TCP connect and disconnect are tested here.
            using (var plc = new FakePlc())
            using (var host = new Host("connect"))
            {
                host.Client.IpAddr = "127.0.0.1";
                host.Client.PortNum = plc.Port;
                Assert.True(host.Client.Start());
                Assert.True(host.Client.IsConnected);
                host.Client.Stop();
                Assert.False(host.Client.IsConnected);
            }
        }

        [Fact]
        public void StartAfterADroppedConnectionEndsTheOldWorkThread()
        {
            // A bare listener is used so the test controls the server side: accepting one socket
            // and closing it drops the control's connection on demand.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            using (var host = new Host("reconnect"))
            {
                host.Client.IpAddr = "127.0.0.1";
                host.Client.PortNum = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(host.Client.Start());
                // The work thread is captured before the drop so the check after the second Start
                // can show that this thread has ended.
                System.Threading.Thread oldWork = Harness.Get<System.Threading.Thread>(host.Client, "_tdWork");
                listener.AcceptSocket().Close();
                Assert.True(Harness.WaitFor(() => !host.Client.IsConnected, 3000));

                // The listener is still listening, so this connect succeeds through its backlog
                // even though nothing accepts it again.
                Assert.True(host.Client.Start());
                Assert.False(oldWork.IsAlive);
                Assert.True(Harness.Get<System.Threading.Thread>(host.Client, "_tdWork").IsAlive);
                host.Client.Stop();
            }
            listener.Stop();
        }

        [Fact]
        public void StartFailsWhereNothingListens()
        {
            // Binding port 0 gets a free port from the OS, and stopping the listener at once
            // leaves that port with nothing listening, so the connect made by Start is refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var host = new Host("noListener"))
            {
                host.Client.IpAddr = "127.0.0.1";
                host.Client.PortNum = port;
                Assert.False(host.Client.Start());
                Assert.False(host.Client.IsConnected);
            }
        }

        [Fact]
        public void WriteButtonQueuesValueForChosenRow()
        {
            // The file holds speed, then level, and the grid shows them in that order below its
            // header row, so speed is row 1 and level is row 2.
            Harness.WriteSettings("writeTarget", ".cfg", null, Speed, Level);
            using (var plc = new FakePlc())
            using (var host = new Host("writeTarget"))
            {
                vmMelsecClient c = host.Client;
                c.LoadSettings();
                c.PortNum = plc.Port;
                // Index 1 is the tab that holds srcgrid; selecting it and pumping lets the grid
                // lay out before a cell is focused.
                Harness.Get<TabControl>(c, "tabControl").SelectedIndex = 1;
                Harness.Pump(100);
                // Focusing row 2 chooses level, and the control records its name and the address
                // made of device letter and start address, D plus 200.
                c.srcgrid.Selection.Focus(new Position(2, 1), true);
                Assert.Equal("level", c._strSelectedVariableName);
                Assert.Equal("D200", c._strAddr);

                Harness.Get<TextBox>(c, "txtValue").Text = "7";
                Button write = Harness.Get<Button>(c, "btnWrite");
                write.PerformClick();
                // Before Start, the click is turned down with the error asking the user to start
                // the connection first.
                Assert.Equal("请先启动连接", c.ErrMsg);

                Assert.True(c.Start());
                write.PerformClick();
                var vars = Harness.Get<Dictionary<string, Variable>>(c, "_dicVars");
                // The typed value lands only in the chosen row's remark, and speed's remark stays
                // empty, which shows the write targets the focused row.
                Assert.Equal("7", vars["level"].remark);
                Assert.Equal("", vars["speed"].remark);

                // The write is refused (no device address parses here), so it is tried, dropped
                // after the fifth failure, and the value is not taken as written.
                var queue = Harness.Get<List<Variable>>(c, "_arrVariablesToWrite");
                // The queue is read under a lock on itself, because it may change on another
                // thread while this waits.
                Assert.True(Harness.WaitFor(() => { lock (queue) return queue.Count == 0; }, 3000));
                // Get still returns empty, so a write that fails does not update the cached value.
                Assert.Equal("", c.Get("level"));
            }
            Harness.DeleteSettings("writeTarget");
        }

        [Fact]
        public void ChevronsFloatTheGridAndClosingDocksItBack()
        {
            using (var host = new Host("float"))
            {
                vmMelsecClient c = host.Client;
                Harness.Get<TabControl>(c, "tabControl").SelectedIndex = 1;
                Harness.Pump(100);
                // The grid's parent panel is kept so the dock-back below can be checked by
                // identity.
                Control panel = c.srcgrid.Parent;
                // _rectExpandInfo is the hit area of the chevrons drawn on the panel; a point 2 px
                // inside its top-left corner hits it without the drawing coordinates being known
                // here.
                Rectangle rect = Harness.Get<Rectangle>(c, "_rectExpandInfo");
                // The private mouse handler is invoked directly, with the panel as sender, instead
                // of simulating a real click.
                Harness.Call(c, "splitContainer1_Panel1_MouseClick", panel, new MouseEventArgs(MouseButtons.Left, 1, rect.X + 2, rect.Y + 2, 0));
                Harness.Pump(100);

                // Once floated, the grid sits in a new window, not the host form, and that window
                // takes the grid's Text as its title.
                Form window = c.srcgrid.FindForm();
                Assert.NotSame(host.Form, window);
                Assert.Equal(c.srcgrid.Text, window.Text);

                // Closing the floating window must put the grid back in the same panel with Fill
                // docking.
                window.Close();
                Harness.Pump(100);
                Assert.Same(panel, c.srcgrid.Parent);
                Assert.Equal(DockStyle.Fill, c.srcgrid.Dock);
            }
        }

        [Fact]
        public void SettingsSavedAreLoadedByControlOfSameName()
        {
            string logDir = Path.Combine(Path.GetTempPath(), "plcRoundTripLog");
            Harness.WriteSettings("roundTrip", ".cfg", null, Speed, Level);
            using (var host = new Host("roundTrip"))
            {
                vmMelsecClient c = host.Client;
                c.LoadSettings();
                // Every setting is moved off the file's default, so the reload below can only pass
                // if the saved file carries the new values.
                c.IpAddr = "127.0.0.2";
                c.PortNum = 5123;
                c.CycleTime = 250;
                c.CommProtocol = "3E";
                c.EnableLog = true;
                c.SaveToLogFile = true;
                c.LogFilePath = logDir;
                c.MaxLogShownLines = 40;
                // Pumping lets the UI updates from the property changes run before SaveSettings
                // writes the file.
                Harness.Pump(100);
                c.SaveSettings();
            }
            // A second control with the same name reads the same file, much as a restarted program
            // would.
            using (var host = new Host("roundTrip"))
            {
                vmMelsecClient c = host.Client;
                c.LoadSettings();
                Assert.Equal("127.0.0.2", c.IpAddr);
                Assert.Equal(5123, c.PortNum);
                Assert.Equal(250, c.CycleTime);
                Assert.Equal("3E", c.CommProtocol);
                Assert.True(c.EnableLog);
                Assert.True(c.SaveToLogFile);
                Assert.Equal(logDir, c.LogFilePath);
                Assert.Equal(40, c.MaxLogShownLines);
                var vars = Harness.Get<Dictionary<string, Variable>>(c, "_dicVars").Values.ToArray();
                // Variables come back in file order, with sequence numbered from 1 in that order.
                Assert.Equal(new[] { "speed", "level" }, vars.Select(v => v.Name));
                Assert.Equal(new[] { 1, 2 }, vars.Select(v => v.sequence));
            }
            Harness.DeleteSettings("roundTrip");
        }

        [Fact]
        public void The3EReadPassSurvivesReloadsAndReportsNoFailedReadAsAChange()
        {
            // The read pass runs every 20 ms tick; for two seconds, loads rebuild the table it
            // enumerates.
            // No address parses here, so every read fails and no value may change.
            string[] variables = Enumerable.Range(0, 100).Select(i => "D," + i + ",v" + i + ",Int16,NONE,0,1").ToArray();
            using (var plc = new FakePlc())
            {
                // The overrides point the control at the listener and select the MC3E frame; the
                // other keys keep the Harness defaults.
                Harness.WriteSettings("reload", ".cfg", new Dictionary<string, string>
                {
                    { "tcpport", plc.Port.ToString() }, { "protocol", "MC3E" }, { "cycle", "20" }
                }, variables);
                using (var host = new Host("reload"))
                {
                    int changes = 0;
                    // The counter sees every OnDataChanged raised while the pass runs.
                    host.Client.OnDataChanged += (sender, e) => changes++;
                    host.Client.LoadSettings();
                    Assert.True(host.Client.Start());
                    var work = Harness.Get<System.Threading.Thread>(host.Client, "_tdWork");
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    // LoadSettings runs back to back for two seconds, and DoEvents lets UI work
                    // posted by the control still run between loads.
                    while (watch.ElapsedMilliseconds < 2000)
                    {
                        host.Client.LoadSettings();
                        Application.DoEvents();
                    }
                    // The work thread captured after Start must still be alive, which shows the
                    // read pass came through the reloads.
                    Assert.True(work.IsAlive);
                    host.Client.Stop();
                    Assert.Equal(0, changes);
                }
            }
            Harness.DeleteSettings("reload");
        }

        [Fact]
        public void LoadSettingsTakesTheLargerOfCfgAndBak()
        {
            // Both files are written after the control exists, since only LoadSettings reads them.
            using (var host = new Host("larger"))
            {
                Harness.WriteSettings("larger", ".cfg", new Dictionary<string, string> { { "tcpport", "1111" } }, Speed);
                // The .bak holds two variables and the .cfg one, so the .bak is the larger file
                // and its port 2222 is taken.
                Harness.WriteSettings("larger", ".bak", new Dictionary<string, string> { { "tcpport", "2222" } }, Speed, Level);
                host.Client.LoadSettings();
                Assert.Equal(2222, host.Client.PortNum);

                // Rewriting the .cfg with three variables makes it the larger file again, so its
                // port 3333 is taken.
                Harness.WriteSettings("larger", ".cfg", new Dictionary<string, string> { { "tcpport", "3333" } }, Speed, Level, "D,300,more,Int16,NONE,0,1");
                host.Client.LoadSettings();
                Assert.Equal(3333, host.Client.PortNum);
            }
            Harness.DeleteSettings("larger");
        }

        [Fact]
        public void GetGivesCachedValueOrEmpty()
        {
            Harness.WriteSettings("getValue", ".cfg", null, Speed);
            using (var host = new Host("getValue"))
            {
                host.Client.LoadSettings();
                // Speed's eighth field gives 42 with no connection, and an unknown name yields an
                // empty string rather than an exception.
                Assert.Equal("42", host.Client.Get("speed"));
                Assert.Equal("", host.Client.Get("unknown"));
            }
            Harness.DeleteSettings("getValue");
        }

        [Fact]
        public void LogGoesToListAndDailyFileOnlyWhileEnabled()
        {
            // A unique directory keeps log files from earlier runs from satisfying the asserts.
            string dir = Path.Combine(Path.GetTempPath(), "plcLog" + Guid.NewGuid().ToString("N"));
            using (var host = new Host("logger"))
            {
                vmMelsecClient c = host.Client;
                c.LogFilePath = dir;
                c.EnableLog = true;
                c.SaveToLogFile = true;
                // Pumping after the property changes lets the control apply the log settings
                // before the first message.
                Harness.Pump(100);
                // Setting ErrMsg is what sends a message to the log.
                c.ErrMsg = "first message";
                Harness.Pump(200);
                // The daily file name is the control name, a hyphen, today's date as yyyy-MM-dd,
                // and .txt.
                string file = Path.Combine(dir, "logger-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
                ListBox list = Harness.Get<ListBox>(c, "lstLog");
                Assert.Contains("first message", File.ReadAllText(file));
                Assert.Contains(list.Items.Cast<string>(), s => s.Contains("first message"));

                // With EnableLog off, neither the list nor the file gets the second message, even
                // though SaveToLogFile stays on.
                c.EnableLog = false;
                Harness.Pump(100);
                c.ErrMsg = "second message";
                Harness.Pump(200);
                Assert.DoesNotContain("second message", File.ReadAllText(file));
                Assert.DoesNotContain(list.Items.Cast<string>(), s => s.Contains("second message"));
            }
            // Removes the unique directory along with the log file inside it.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PingAnswersForLoopbackAndNotForBadAddress()
        {
            using (var host = new Host("ping"))
            {
                // used takes the out value from Ping; only the boolean result is checked here.
                long used;
                host.Client.IpAddr = "127.0.0.1";
                Assert.True(host.Client.Ping(out used));
                // A string that is no IP address makes Ping return false rather than throw.
                host.Client.IpAddr = "not an address";
                Assert.False(host.Client.Ping(out used));
            }
        }

        [Fact]
        public void UnlicensedControlRunsAsTrial()
        {
            using (var host = new Host("licence"))
            {
                // With no licence present, the log carries the trial-version notice.
                ListBox list = Harness.Get<ListBox>(host.Client, "lstLog");
                Assert.Contains(list.Items.Cast<string>(), s => s.Contains("你使用的软件为试用版本"));
                // Index 3 is the tab holding the activation button; selecting it and pumping makes
                // the button part of a shown tab, since Visible reads false while a parent is
                // hidden.
                Harness.Get<TabControl>(host.Client, "tabControl").SelectedIndex = 3;
                Harness.Pump(100);
                Button activate = Harness.Get<Button>(host.Client, "btnActivate");
                Assert.True(activate.Visible);
                // The button offers to activate the software.
                Assert.Equal("激活软件", activate.Text);
            }
        }

        [Fact]
        public void HexDisplayAndCollapseToggleBack()
        {
            // The file turns on showcontenttransaction, and the test then switches hex display at
            // run time through ShowContentsInHex.
            Harness.WriteSettings("hexCollapse", ".cfg", new Dictionary<string, string> { { "showcontenttransaction", "True" } }, Speed);
            using (var host = new Host("hexCollapse"))
            {
                vmMelsecClient c = host.Client;
                Harness.Get<TabControl>(c, "tabControl").SelectedIndex = 1;
                Harness.Pump(100);
                c.LoadSettings();
                Harness.Pump(100);
                c.ShowContentsInHex = true;
                Harness.Pump(100);
                // In hex mode, column 2 of row 1 shows speed's cached 42 as converted by
                // StringValuesToHexString, while address column 0 still reads D100; switching back
                // restores the plain 42.
                Assert.Equal(vmPubVarFuncs.StringValuesToHexString("42"), c.srcgrid[1, 2].Value);
                Assert.Equal("D100", c.srcgrid[1, 0].Value);
                c.ShowContentsInHex = false;
                Harness.Pump(100);
                Assert.Equal("42", c.srcgrid[1, 2].Value);

                int height = c.Height;
                // The collapsed height is the bottom of the first tab header plus the status
                // strip, so only the tab headers and the status bar stay in view.
                int collapsed = Harness.Get<TabControl>(c, "tabControl").GetTabRect(0).Bottom + Harness.Get<StatusStrip>(c, "statusStrip1").Height;
                c.Collapse = true;
                Harness.Pump(100);
                Assert.Equal(collapsed, c.Height);
                c.Collapse = false;
                Harness.Pump(100);
                // Uncollapsing restores the height the control had before it collapsed.
                Assert.Equal(height, c.Height);
            }
            Harness.DeleteSettings("hexCollapse");
        }

        [Fact]
        public void AutoRecoverConnectsAndDisconnectsWhenPingFails()
        {
            using (var plc = new FakePlc())
            {
                // monitorconnection turns on automatic recovery and pingtimeout 200 keeps each
                // ping short; the file lists no variables.
                Harness.WriteSettings("recover", ".cfg", new Dictionary<string, string>
                {
                    { "tcpport", plc.Port.ToString() }, { "monitorconnection", "True" }, { "pingtimeout", "200" }
                });
                using (var host = new Host("recover"))
                {
                    host.Client.LoadSettings();
                    // Start is never called here: the control connects by itself, with up to ten
                    // seconds allowed.
                    Assert.True(Harness.WaitFor(() => host.Client.IsConnected, 10000));
                    // A broken address makes the pings fail, and the connection must drop within
                    // five seconds.
                    host.Client.IpAddr = "not an address";
                    Assert.True(Harness.WaitFor(() => !host.Client.IsConnected, 5000));
                }
            }
            Harness.DeleteSettings("recover");
        }
    }
}
