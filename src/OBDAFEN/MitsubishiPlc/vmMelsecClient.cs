/*
 * Connects a WinForms user control to a PLC over TCP using MC protocol frames (1E, 3E or 4E),
 * keeps a named table of variables, polls their values and writes values queued by Set, reporting
 * changed variables through OnDataChanged. Start pings the address and opens a TcpClient; its
 * receive callback stores the latest reply and signals _eventChangeDataArrived, which
 * SendAndWaitResponse resets, sends on and then waits for, and the two accessor objects are built
 * with this control. _WorkThread wakes every 20 ms, drains the write queue and, once per
 * CycleTime, reads the whole table, picking the MC1E pass or the other pass from m_mcFrame. A
 * separate check thread pings every few seconds and, with AutoRecover on, calls Stop after a
 * failed ping or Start when the link is down. Settings and the variable table persist in paired
 * .cfg and .bak INI files, and worker threads reach the UI only through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using IL.TcpCommunicationLib;
using Microsoft.VisualStudio.Shell;
using Nini.Config;
using OBDAFEN.FloatControl;
using OBDAFEN.PubVarFuncs;
using OBDAFEN.ActivationControls;
using Mc1EProtocol;
using Mc3EProtocol;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// 用于三菱PLC的以太网连接的控件
    /// </summary>
    [ProvideToolboxControl("OBDAFEN Controls", false)]
    public class vmMelsecClient : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// 读写结果中表示标签或地址错误的代码
        /// </summary>
        private const int WRONG_ADDRESS_CODE = 225;

        /// <summary>
        /// 工作线程的轮询间隔(ms)
        /// </summary>
        private const int _iThreadInterval = 20;

        //如果正在编辑变量
        private volatile bool _isEditingVariables;
        /// <summary>
        /// Load sets this while it copies settings into the controls, and the work thread skips its
        /// ticks while it or _isEditingVariables is true, so no PLC traffic runs during either.
        /// </summary>
        private volatile bool _controlUpdating;

        //存储下载到PLC的变量结构
        private Dictionary<string, Variable> _dicVars;

        //最新的响应
        private byte[] _btsResponse;

        //连接用的对象
        private TcpClient _tcpClient;

        /// <summary>
        /// Serves the MC1E read and write passes; the MC3E and MC4E frames use
        /// m_extReadwriteManager instead. Both are created in the constructor and given this
        /// control.
        /// </summary>
        private MelsecDeviceAccessor m_readwriteManager;
        /// <summary>
        /// Serves the read and write passes for every frame other than MC1E. Its calls return 0 on
        /// success, and WRONG_ADDRESS_CODE marks a bad label or address.
        /// </summary>
        private MelsecMcClient m_extReadwriteManager;
        /// <summary>
        /// Backing field for ErrMsg. Write through the property, because the setter also sends the
        /// text to AddLog.
        /// </summary>
        private string _errMsg;
        /// <summary>
        /// Guards _btsResponse, which the TCP receive callback writes on its own thread and
        /// SendAndWaitResponse reads on the work thread.
        /// </summary>
        private object _syncResponse;
        /// <summary>
        /// Auto-reset, so one wait consumes one signal. SendAndWaitResponse resets it before
        /// sending and _OnBytesReceived sets it on every receive.
        /// </summary>
        private AutoResetEvent _eventChangeDataArrived;

        //数值发生变化的变量
        private List<Variable> _arrChangedVariable;

        /// <summary>
        /// btnWrite_Click writes the text box value to the variable with this name. While it is
        /// null or empty, the button and the Enter key do nothing.
        /// </summary>
        public string _strSelectedVariableName;
        public string _strAddr;

        /// <summary>
        /// Counts IdleTimer ticks since btnPing_Click reset it to 0. Continuous ping stops when it
        /// reaches 1000.
        /// </summary>
        private int _pingResponseCount;
        /// <summary>
        /// One Ping instance shared by Ping's callers on the UI thread, the check thread and Start.
        /// Ping locks on it so two sends never overlap.
        /// </summary>
        private System.Net.NetworkInformation.Ping _pingSender;
        /// <summary>
        /// Reply timeout in ms for each Ping call, 5000 by default. The settings file does not
        /// store it; its "pingtimeout" key holds _checkStateInterval.
        /// </summary>
        private int _pingTimeout;
        private bool _isContinuousPing;
        /// <summary>
        /// Load sets this to 0, or to -30 * 60 * 1000 = -1,800,000 ms when the licence check
        /// answers NO.
        /// </summary>
        private int _workingTick;
        /// <summary>
        /// Read on every work-thread tick, so a change made through CommProtocol, the combo box or
        /// LoadSettings applies to the next read or write pass.
        /// </summary>
        private McFrame m_mcFrame;
        private string _strIpAddr;
        private int _nPort;
        private bool _saveToLogFile;
        private bool _enableLog;
        private bool _showTransContents;
        private bool _showContentsInHex;
        private string _logFilePath;
        private int _maxLogShownLines;
        private int _cycleTime;
        /// <summary>
        /// The collapse/restore button drawn on the control itself. It is a 10 x 10 square whose
        /// left edge sits 14 px from the right edge, centred on the height of the first tab header.
        /// Load and Resize recompute it.
        /// </summary>
        private Rectangle _rectCollapseAndScaleUp;
        /// <summary>
        /// The 8 x 8 "&gt;&gt;" hot spot in the bottom-right corner of the upper split panel. A
        /// click on it floats the variable grid out into its own window.
        /// </summary>
        private Rectangle _rectExpandInfo;
        private Point _ptMouseCurPosition;
        /// <summary>
        /// 0 means the control is expanded. Otherwise it holds the height to restore, so Collapse
        /// reads "collapsed" from any nonzero value.
        /// </summary>
        private int _changeHeight;
        /// <summary>
        /// Built anew in each Start and handed to the new TcpClient as its receive handler.
        /// </summary>
        private TcpChannelEventHandler<TcpChannelReceivedEventArgs> _chdTcpPacketEventArrived;
        public TcpIpEventHandler<vmTcpIpNotifyEventArgs> onLineStateChanged;

        //工作线程
        private CancellationTokenSource _ctks_for_sock_state;
        /// <summary>
        /// Replaced on each successful Start. It exits when _ctks_for_sock_state is cancelled and
        /// then sets _aev_for_thread_exit.
        /// </summary>
        private Thread _tdWork;
        /// <summary>
        /// Read by _CheckStateThread and IdleTimer_Tick. The property, the check box and the
        /// settings file all write it.
        /// </summary>
        private bool _autoRecover;

        //线路检测线程
        private int _checkStateInterval;
        /// <summary>
        /// Cancelled by Dispose to end _CheckStateThread. It is never replaced, so the check thread
        /// cannot be restarted once it has ended.
        /// </summary>
        private CancellationTokenSource _ctks_for_check_state;
        /// <summary>
        /// Started only at run time, not under the designer, as a background thread so it does not
        /// keep the process alive.
        /// </summary>
        private Thread _tdCheckState;
        /// <summary>
        /// Both threads set this same auto-reset event once each as they exit. Every cancel is
        /// followed by a WaitOne, which blocks until a Set arrives.
        /// </summary>
        private AutoResetEvent _aev_for_thread_exit;

        //等待写入PLC的变量
        private List<Variable> _arrVariablesToWrite;

        /// <summary>
        /// Lets srcgrid float out of the control. _tooltip is the floating host it returns for the
        /// grid.
        /// </summary>
        private DockExtender _dockExtender;
        private IFloaty _tooltip;
        private SourceGrid.Cells.Controllers.ToolTipText _toolTipController1;
        private HeaderHoverController _headerHoverController;
        /// <summary>
        /// Serialises appends to the daily log file when several log lines are written close
        /// together.
        /// </summary>
        private object _syncWriteLog;

        /// <summary>
        /// Raised with an array of the variables whose values changed. The MC1E pass raises it on a
        /// thread-pool task, while the other frames raise it synchronously on the work thread after
        /// the table lock is released.
        /// </summary>
        public event vmPlcEventHandler<DataChangedEventArgs> OnDataChanged;

        /// <summary>
        /// 是否显示关于页面
        /// </summary>
        [Category("连接"), Description("显示/隐藏控件的关于页面")]
        public bool ShowAboutPage
        {
            get
            {
                return tabControl.Contains(tpAbout);
            }
            set
            {
                // Before the window handle exists the change is neither applied nor stored, so the
                // tab page stays as the designer left it.
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        if (value == true && !tabControl.Contains(tpAbout))
                            tabControl.TabPages.Add(tpAbout);
                        if (value == false && tabControl.Contains(tpAbout))
                            tabControl.TabPages.Remove(tpAbout);
                    }));
            }
        }

        /// <summary>
        /// 最近一次启动或者操作时的错误信息
        /// </summary>
        [Browsable(false)]
        public string ErrMsg
        {
            get { return _errMsg; }
            set
            {
                // Every assignment is logged, including the empty string Set uses to clear the
                // message. With logging on, a clear still adds a line that holds only the time.
                _errMsg = value;
                AddLog(_errMsg);
            }
        }

        /// <summary>
        /// 是否使用仿真
        /// </summary>
        [Category("连接"), Description("是否进行仿真测试")]
        public bool Simulate { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        [Category("连接"), Description("远端设备的IP地址")]
        public string IpAddr
        {
            get { return _strIpAddr; }
            set
            {
                // The field updates at once, and the text box follows later on the UI thread. Its
                // TextChanged handler then writes the same text back into _strIpAddr.
                _strIpAddr = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        txtIpAddr.Text = value;
                    }));
            }
        }

        /// <summary>
        /// 端口号
        /// </summary>
        [Category("连接"), Description("远端设备的TCP/IP端口号")]
        public int PortNum
        {
            get { return _nPort; }
            set
            {
                // The text box follows asynchronously, and txtPortNum_TextChanged parses its text
                // back into _nPort, which stays the same number.
                _nPort = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        txtPortNum.Text = value.ToString();
                    }));
            }
        }

        /// <summary>
        /// 空闲时间，如果在此时间内没有数据交换，断开连接
        /// </summary>
        [Category("连接"), Description("空闲时间，当在此时间内没有接收到数据，则断开连接，-1表示不断开连接")]
        public int IdleTime { get; set; }

        /// <summary>
        /// 连接重试次数
        /// </summary>
        [Category("连接"), Description("在连接失败时重新连接的最大次数。")]
        public int ConnRetries { get; set; }

        /// <summary>
        /// 是否显示收发的内容
        /// </summary>
        [Category("连接"), Description("在测试页显示收发的内容信息。在选择不显示时，也可记录到日志文件。")]
        public bool ShowTransContents
        {
            get { return _showTransContents; }
            set
            {
                // Read and write passes check this flag before queueing grid updates, so with it
                // off the value column stops refreshing, although polling goes on.
                _showTransContents = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        chkShowComm.Checked = value;
                    }));
            }
        }

        /// <summary>
        /// 是否由系统控制进行断开和重连
        /// </summary>
        [Category("连接"), Description("使能线路检测，必要时尝试恢复")]
        public bool AutoRecover
        {
            get { return _autoRecover; }
            set
            {
                // The check thread reads this flag on its next round. Turning it on never starts
                // IdleTimer or the check thread.
                _autoRecover = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => this.chkAutoRecover.Checked = _autoRecover));
            }
        }

        /// <summary>
        /// 设置或获取Ping的时间间隔
        /// </summary>
        [Category("连接"), Description("Ping的时间间隔(ms)")]
        public int PingInterval
        {
            // Delegates to the WinForms timer, whose interval comes from the designer as 1000 ms.
            // The value is not saved in the settings files.
            get { return IdleTimer.Interval; }
            set { IdleTimer.Interval = value; }
        }

        /// <summary>
        /// 是否同时显示16进制
        /// </summary>
        [Category("连接"), Description("在测试页以16进制显示收发的内容信息")]
        public bool ShowContentsInHex
        {
            get { return _showContentsInHex; }
            set
            {
                _showContentsInHex = value;
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Setting Checked raises chkDisplayInHex_CheckedChanged, which calls this
                        // setter again. The nested call finds Checked already equal to value and
                        // returns, which stops the recursion.
                        if (chkDisplayInHex.Checked == value)
                            return;

                        chkDisplayInHex.Checked = value;
                        // Only the value column below the header is converted.
                        for (int row = 1; row < srcgrid.Rows.Count; row++)
                        {
                            if (value)
                                srcgrid[row, 2].Value = vmPubVarFuncs.StringValuesToHexString(srcgrid[row, 2].Value.ToString());
                            else
                                srcgrid[row, 2].Value = vmPubVarFuncs.HexStringValuesToString(srcgrid[row, 2].Value.ToString());
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// 是否保存日志到文件中
        /// </summary>
        [Category("日志"), Description("是否保存日志到指定目录中，文件名为控件名+年月日的文本文件")]
        public bool SaveToLogFile
        {
            get { return _saveToLogFile; }
            set
            {
                _saveToLogFile = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => chkSaveToLogFile.Checked = value));
            }
        }

        /// <summary>
        /// 是否将日志显示到页面中
        /// </summary>
        [Category("日志"), Description("是否显示日志到日志页面")]
        public bool EnableLog
        {
            get { return _enableLog; }
            set
            {
                _enableLog = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        chkEnableLog.Checked = value;
                    }));
            }
        }

        /// <summary>
        /// 设置存放日志文件的目录，如果目录不存在，则创建
        /// </summary>
        [Category("日志"), Description("用于存放日志文件的文件夹，如果不存在，则创建之")]
        public string LogFilePath
        {
            get { return _logFilePath; }
            set
            {
                _logFilePath = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => { txtLogFilePath.Text = value; }));
            }
        }

        /// <summary>
        /// 设置日志表中的最大行数
        /// </summary>
        [Category("日志"), Description("日志列表中显示的最大行数，超过此行数的旧日志会删除")]
        public int MaxLogShownLines
        {
            get { return _maxLogShownLines; }
            set
            {
                // Unlike txtMaxLogShownLines_TextChanged, this setter does not raise values below
                // 1. The text box then shows the value, and its handler clamps 0 or less to 1.
                _maxLogShownLines = value;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => { txtMaxLogShownLines.Text = value.ToString(); }));
            }
        }

        /// <summary>
        /// 设置或获取缩小还原状态
        /// </summary>
        [Category("显示"), Description("缩小或还原显示")]
        public bool Collapse
        {
            // Any nonzero saved height counts as collapsed.
            get { return _changeHeight != 0; }
            set
            {
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Collapsing keeps the tab headers and the status strip visible. For
                        // example, with a first tab header bottom of 22 and a 22 px strip, the
                        // height becomes 44, and _changeHeight remembers the old 403.
                        if (value && _changeHeight == 0)
                        {
                            Rectangle rect = tabControl.GetTabRect(0);
                            _changeHeight = this.Height;
                            this.Height = rect.Bottom + statusStrip1.Height;
                            this.BringToFront();
                        }
                        // Restores only when a height was saved. A second restore, or a collapse
                        // while already collapsed, changes nothing.
                        if (!value && _changeHeight > 0)
                        {
                            this.Height = _changeHeight;
                            _changeHeight = 0;
                        }
                        // Repaints so vmMelsecClient_Paint redraws the button as a square
                        // (expanded) or a flat bar (collapsed).
                        this.Invalidate();
                    }));
                }
            }
        }

        /// <summary>
        /// 读写PLC内容后的等待时间
        /// </summary>
        [Category("连接"), Description("等待命令回应的最长时间(ms)")]
        public int WaitTime { get; set; }

        /// <summary>
        /// PLC变量表中数据的扫描时间
        /// </summary>
        [Category("连接"), Description("轮询PLC数据的时间间隔")]
        public int CycleTime
        {
            get { return _cycleTime; }
            set
            {
                _cycleTime = value;
                // The lower bound is _iThreadInterval, so the work thread's cnt = _cycleTime /
                // _iThreadInterval is at least 1. The text box shows the value as given and its
                // handler only requires > 0. Below the bound that makes cnt start at 0, so the
                // table is read on every tick.
                if (_cycleTime < _iThreadInterval) _cycleTime = _iThreadInterval;
                if (IsHandleCreated)
                    BeginInvoke(new Action(() => { txCycleTime.Text = value.ToString(); }));
            }
        }

        /// <summary>
        /// 是否已经连接到PLC
        /// </summary>
        [Category("连接"), Description("True:如果是仿真状态或者已经连接成功"), Browsable(false)]
        public bool IsConnected
        {
            get
            {
                // In simulation the control reports itself connected even when no socket exists.
                // Otherwise the client must exist and report a live connection.
                if (Simulate) return true;
                return _tcpClient != null && _tcpClient.IsConnected();
            }
        }

        /// <summary>
        /// 通讯方式：1E、3E、4E
        /// </summary>
        [Category("连接"), Description("使用的协议：1E、3E、4E")]
        public string CommProtocol
        {
            get
            {
                // Returns "1E", "3E" or "4E", the names the setter accepts, so a serialized value
                // reads back. Any other value leaves the frame unchanged.
                return m_mcFrame.ToString().Substring(2);
            }
            set
            {
                // Strings other than "1E", "3E" and "4E" are ignored. The combo index 0, 1 or 2
                // follows the order of its Items, and setting it fires
                // comFrameType_SelectedIndexChanged, which sets the same frame again from the item
                // text.
                switch (value)
                {
                    case "1E":
                        m_mcFrame = McFrame.MC1E;
                        break;
                    case "3E":
                        m_mcFrame = McFrame.MC3E;
                        break;
                    case "4E":
                        m_mcFrame = McFrame.MC4E;
                        break;
                    default:
                        break;
                }
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(() =>
                    {
                        switch (value)
                        {
                            case "1E":
                                comFrameType.SelectedIndex = 0;
                                break;
                            case "3E":
                                comFrameType.SelectedIndex = 1;
                                break;
                            case "4E":
                                comFrameType.SelectedIndex = 2;
                                break;
                            default:
                                break;
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// 设置或获取Ping的超时时间
        /// </summary>
        [Category("连接"), Description("Ping的超时时间，超过此时间就认为网络断开")]
        public int PingTimeout
        {
            get { return _pingTimeout; }
            // Used as the timeout of every Ping call. The check period is a separate field,
            // _checkStateInterval.
            set { _pingTimeout = value; }
        }

        public vmMelsecClient()
        {
            // The fields are set before InitializeComponent, because assigning designer text there
            // fires TextChanged handlers that write back into these fields. The designer texts for
            // address, port, cycle time, log path and line count match these defaults.
            _isEditingVariables = false;
            _controlUpdating = false;
            _dicVars = new Dictionary<string, Variable>();
            _errMsg = "";
            _syncResponse = new object();
            // Starts unsignalled so the first SendAndWaitResponse waits for a real reply.
            _eventChangeDataArrived = new AutoResetEvent(false);
            // A capacity hint only. The changed list and the write queue grow past 200 if needed.
            _arrChangedVariable = new List<Variable>(200);
            _pingSender = new System.Net.NetworkInformation.Ping();
            _pingTimeout = 5000;
            _isContinuousPing = false;
            _workingTick = 0;

            m_mcFrame = McFrame.MC1E;

            _strIpAddr = @"192.168.127.10";
            _nPort = 6666;
            _saveToLogFile = false;
            _enableLog = false;
            _showTransContents = false;
            _showContentsInHex = false;
            _logFilePath = @"D:\log";
            _maxLogShownLines = 30;
            // -1 for both is passed straight to the TcpClient constructor in Start. The property
            // text describes -1 idle time as never disconnecting.
            ConnRetries = -1;
            IdleTime = -1;
            // Upper bound in ms that SendAndWaitResponse waits for a reply after each command.
            WaitTime = 1000;
            _cycleTime = 500;
            _changeHeight = 0;

            // Start disposes this source and makes a new one after each successful connect, so a
            // cancelled token never stops the next work thread.
            _ctks_for_sock_state = new CancellationTokenSource();
            _autoRecover = false;
            // Period of the connection check in ms. At 50 ms per loop it means 3000 / 50 = 60
            // sleeps between probes.
            _checkStateInterval = 3000;

            _ctks_for_check_state = new CancellationTokenSource();
            _aev_for_thread_exit = new AutoResetEvent(false);
            _arrVariablesToWrite = new List<Variable>(200);

            _headerHoverController = new HeaderHoverController();
            _syncWriteLog = new object();

            // Creates the child controls and fires their initial TextChanged handlers. Everything
            // below that touches controls must come after this call.
            InitializeComponent();

            try
            {
                // The About page shows a fixed prefix followed by the four assembly version parts
                // joined with dots.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                lblVersionInfo.Text = "LormeVio V" + version.Major + @"." + version.Minor + @"." + version.Build + @"." + version.Revision;
                bool isDesignerHosted = vmPubVarFuncs.IsDesignerHosted(this);
                // At run time only: when a library file is missing from the folder of this
                // assembly, the licence date is reset using that path.
                if (!isDesignerHosted)
                {
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string dllpath = path + @"\LormeVio.dll";
                    if (!File.Exists(dllpath))
                        vmLicenseVerification.ResetLicenseDate(dllpath);
                }
                Simulate = false;
                _autoRecover = false;
                _InitGrid();
                _FillVariableGrid();
                if (!isDesignerHosted)
                {
                    // The check thread starts here, before any connection exists, and idles until
                    // AutoRecover is on.
                    _tdCheckState = new Thread(_CheckStateThread);
                    _tdCheckState.IsBackground = true;
                    _tdCheckState.Start();
                }

                // Attaches srcgrid to a floating host without docking inside it, and lets it dock
                // only back onto this control.
                _dockExtender = new DockExtender(this);
                _tooltip = _dockExtender.Attach(this.srcgrid, this.srcgrid, null);
                _tooltip.DockOnInside = false; // default is true
                _tooltip.DockOnHostOnly = true; // default is false
                this.srcgrid.Text = this.Name;

                // Both accessors are built last. An exception thrown earlier in this block leaves
                // them unset, because the catch below only shows the stack trace.
                m_readwriteManager = new MelsecDeviceAccessor(this);
                m_extReadwriteManager = new MelsecMcClient(this);
            }
            catch (Exception ex)
            {
                // Shows only the stack trace, and the constructor still returns normally.
                MessageBox.Show(ex.StackTrace);
            }
        }

        /// <summary>
        /// 初始化变量表的表头
        /// </summary>
        private void _InitGrid()
        {
            // The grid keeps its header row once it has one, so a second call returns at once.
            if (srcgrid.RowsCount > 0)
                return;

            _toolTipController1 = new SourceGrid.Cells.Controllers.ToolTipText();
            _toolTipController1.ToolTipTitle = "Tips";
            _toolTipController1.ToolTipIcon = ToolTipIcon.Info;
            _toolTipController1.IsBalloon = true;

            srcgrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

            // Column 0 holds the address, column 1 the variable name and column 2 the value. Row 0
            // is the fixed header that data rows follow.
            srcgrid.ColumnsCount = 3;    // define 3 column
            srcgrid.FixedRows = 1;       // define row 0 as a header row
            srcgrid.SelectionMode = SourceGrid.GridSelectionMode.Column;

            //define a new border, used for the header cells
            DevAge.Drawing.RectangleBorder border = new DevAge.Drawing.RectangleBorder(
                new DevAge.Drawing.BorderLine(Color.DarkGreen),
                new DevAge.Drawing.BorderLine(Color.DarkGreen)
                );
            DevAge.Drawing.VisualElements.ColumnHeader backHeader = new DevAge.Drawing.VisualElements.ColumnHeader();
            backHeader.Border = border;
            backHeader.BackColor = Color.ForestGreen;
            backHeader.BackgroundColorStyle = DevAge.Drawing.BackgroundColorStyle.Linear;

            //append the new header row
            srcgrid.Rows.Insert(0);

            //create a custom view for the header cell
            SourceGrid.Cells.Views.ColumnHeader columnHeaderView = new SourceGrid.Cells.Views.ColumnHeader();
            // All three header cells share this one view, so a change to its font, colours or
            // alignment applies to every header.
            columnHeaderView.Font = new Font(this.srcgrid.Font, FontStyle.Regular);
            columnHeaderView.Background = backHeader;
            columnHeaderView.ForeColor = Color.White;

            //define how header cell should be represented 
            SourceGrid.Cells.ColumnHeader header = new SourceGrid.Cells.ColumnHeader("变量");
            header.AutomaticSortEnabled = false;
            srcgrid[0, 0] = header;
            srcgrid[0, 0].View = columnHeaderView;
            srcgrid[0, 0].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
            srcgrid.Columns[1].Width = 120;

            header = new SourceGrid.Cells.ColumnHeader("变量名");
            header.AutomaticSortEnabled = false;
            srcgrid[0, 1] = header;
            srcgrid[0, 1].View = columnHeaderView;
            srcgrid[0, 1].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;

            header = new SourceGrid.Cells.ColumnHeader("值");
            header.AutomaticSortEnabled = false;
            srcgrid[0, 2] = header;
            srcgrid[0, 2].View = columnHeaderView;
            srcgrid[0, 2].View.TextAlignment = DevAge.Drawing.ContentAlignment.MiddleCenter;
            srcgrid.Columns[2].Width = 120;

            srcgrid.MinimumWidth = 25;
            // The widths set above are only a start. Autosizing to content and then stretching the
            // columns to fill the grid width decide the final layout.
            srcgrid.AutoSizeCells();
            srcgrid.AutoStretchColumnsToFitWidth = true;
            srcgrid.Columns.StretchToFit();
        }

        /// <summary>
        /// 互动方式探测网络状态
        /// </summary>
        /// <param name="timeused">ms</param>
        /// <returns></returns>
        public bool Ping(out long timeused)
        {
            // timeused stays -1 unless a reply object arrives. In simulation the method returns
            // true without sending anything.
            timeused = -1;
            bool bret = false;
            if (this.Simulate) return true;
            try
            {
                // 创建IPAddress对象（可根据IP地址字符串进行创建）
                IPAddress ip = IPAddress.Parse(_strIpAddr);

                // Send blocks for up to _pingTimeout ms (5000 by default). When called from
                // IdleTimer this happens on the UI thread. One Ping object cannot send twice at
                // once, so the check thread, the timer and Start take turns.
                System.Net.NetworkInformation.PingReply pingResult;
                lock (_pingSender)
                    pingResult = _pingSender.Send(ip, _pingTimeout);

                timeused = pingResult.RoundtripTime; // 获取响应时间

                // Failures and replies slower than 100 ms are both logged through ErrMsg, but a
                // slow reply still counts as success.
                if (pingResult.Status != System.Net.NetworkInformation.IPStatus.Success) ErrMsg = "PING " + " status失败，原因：" + pingResult.Status.ToString() + "，等待时间ms：" + timeused;
                else if (timeused > 100) ErrMsg = "PING " + " 响应时间大于100，实际" + timeused;

                bret = pingResult.Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch { }

            return bret;
        }

        /// <summary>
        /// 获取PLC中变量的当前值
        /// </summary>
        /// <param name="varname">变量名，应为合法有效的变量名，且在本控件中存在</param>
        /// <returns>变量的字符串类型值，如果有错误，则返回""</returns>
        public string Get(string varname)
        {
            // Returns the value cached by the last read or write pass, not a live PLC read. An
            // unknown name gives "".
            string ret = "";
            if (_dicVars.ContainsKey(varname)) ret = _dicVars[varname].Value;
            return ret;
        }

        /// <summary>
        /// 设置PLC中变量的当前值
        /// </summary>
        /// <param name="varname">变量名</param>
        /// <param name="data">要设置的值</param>
        /// <returns></returns>
        public bool Set(string varname, int data)
        {
            // The number is written as decimal text and then parsed again by the variable's own
            // type in the write pass.
            return Set(varname, data.ToString());
        }

        /// <summary>
        /// 设置PLC中变量的当前值
        /// </summary>
        /// <param name="varname">变量名</param>
        /// <param name="data">要设置的值</param>
        /// <returns></returns>
        public bool Set(string varname, string data)
        {
            // Clearing first means a true return leaves ErrMsg empty, while each false return
            // below leaves its reason there.
            ErrMsg = "";

            // In simulation IsConnected is true, so values are queued without any socket.
            if (!IsConnected)
            {
                ErrMsg = "请先启动连接";
                return false;
            }

            // Keys are unique, so this finds at most one entry, the same one that a dictionary
            // lookup by key would return.
            Variable variable = (from item in _dicVars where item.Key == varname select item.Value).SingleOrDefault();
            if (variable == null)
            {
                this.ErrMsg = "变量名" + varname + "无效";
                return false;
            }

            // A variable whose definition holds an error message is never queued.
            if (variable.ErrMsg.Length > 0)
            {
                this.ErrMsg = variable.ErrMsg;
                return false;
            }
            // The text is parked in remark and parsed later on the work thread. If Set runs twice
            // before a pass, the same object is queued twice and both entries see the later text;
            // the second finds the value already written and settles without traffic.
            lock (_arrVariablesToWrite)
            {
                variable.remark = data;
                _arrVariablesToWrite.Add(variable);
            }
            return true;
        }

        /// <summary>
        /// 单独线程检查连接状态，如果无法连接，后台进行ping，由于线路原因，无法连接进行检测
        /// </summary>
        private void _CheckStateThread()
        {
            // Taken once, so the elapsed-time check below only delays the first probe; after that
            // each round waits _checkStateInterval.
            DateTime currenttime = DateTime.Now;
            // Counts 50 ms sleeps so cancellation is noticed within 50 ms while probes run only
            // every _checkStateInterval ms. A period under 100 ms gives a count of 0 or 1, so a
            // probe can run on every sleep.
            int cntcheck = _checkStateInterval / 50;
            while (true)
            {
                if (_ctks_for_check_state.Token.IsCancellationRequested) break;
                Thread.Sleep(50);
                cntcheck--;
                if (cntcheck > 0) continue;
                cntcheck = _checkStateInterval / 50;

                // With AutoRecover off the thread only sleeps and counts. It never pings, stops or
                // starts.
                if ((DateTime.Now - currenttime).TotalMilliseconds < _checkStateInterval || !_autoRecover) continue;

                long timeused;
                // A failed ping drops the link through Stop. A good ping while disconnected
                // reconnects through Start, which pings a second time before connecting.
                if (!Ping(out timeused))
                    Stop();
                else
                {
                    if (!IsConnected)
                    {
                        Start();
                    }
                }
            }

            // Signals whichever caller is waiting on the shared exit event after cancelling this
            // thread.
            _aev_for_thread_exit.Set();
            Console.WriteLine("Exit check state of remote server");
        }

        /// <summary>
        /// 写log日志
        /// </summary>
        /// <param name="e"></param>
        private void _WriteLogToFile(string e)
        {
            // Reached only through AddLog, so nothing is written to a file unless EnableLog is
            // also on.
            if (!_saveToLogFile) return;
            try
            {
                //如果路径不存在，创建之
                if (!Directory.Exists(_logFilePath))
                    Directory.CreateDirectory(_logFilePath);
            }
            catch (Exception ex)
            {
                // Safe to add directly because AddLog calls this method from its BeginInvoke
                // callback on the UI thread.
                lstLog.Items.Add(DateTime.Now.ToString() + "创建日志存储文件夹失败: " + ex.Message);
                return;
            }

            DateTime dat = DateTime.Now;
            // One file per control per day: the control Name, a hyphen and the date as yyyy-MM-dd,
            // with a .txt extension, inside _logFilePath.
            string filepath = this.Name + "-" + dat.ToString("yyyy-MM-dd");
            string addr = _logFilePath + "\\" + filepath + ".txt";

            // Each line opens the file in append mode, which creates it when missing, writes, and
            // closes it again, so no handle stays open between lines.
            lock (_syncWriteLog)
            {
                try
                {
                    StreamWriter sw = new StreamWriter(addr, true);
                    sw.WriteLine(e);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(this.Name + "创建目录失败" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 添加日志到日志页面和文件
        /// </summary>
        /// <param name="msg"></param>
        public void AddLog(string msg)
        {
            // When logging is off the message is dropped completely, including the file copy.
            if (!_enableLog)
                return;

            msg = DateTime.Now.ToLongTimeString() + "\t" + msg;
            //添加显示
            if (this.IsHandleCreated)
                BeginInvoke(new Action(() =>
                {
                    lstLog.Items.Add(msg);
                    // Removes one oldest line per add. After MaxLogShownLines is lowered the list
                    // shrinks by only one line per new message.
                    if (lstLog.Items.Count > _maxLogShownLines)
                        lstLog.Items.RemoveAt(0);
                    // Scrolls so the newest line sits at the bottom. With the designer sizes 328 /
                    // 12 = 27 visible rows, so 30 items give a top index of 3.
                    lstLog.TopIndex = lstLog.Items.Count - (lstLog.Height) / lstLog.ItemHeight;

                    // The status strip shows the latest message with tabs and line breaks removed,
                    // shortened to fit the control width.
                    lblStatus.Text = msg.Replace('\t', ' ').Replace("\r\n", "");
                    TruncateChildTextAccordingToControlWidth(lblStatus, this, true);

                    _WriteLogToFile(msg);
                }));
        }

        /// <summary>
        /// 接收到PLC的响应数据
        /// </summary>
        private void _OnBytesReceived(TcpChannel sender, TcpChannelReceivedEventArgs e)
        {
            // Runs on the TCP library's thread. Only the latest received block is kept, and each
            // new block replaces the one before.
            if (!e.AreBytesAvailable)
                return;

            byte[] bts = e.BtsReceived;
            lock (_syncResponse)
            {
                _btsResponse = bts;
            }
            // The hex text is built even when logging is off, and it is logged on the UI thread
            // only when logging is on at that moment.
            string str1 = vmPubVarFuncs.BytesToHexString(e.BtsReceived, false);
            if (this.IsHandleCreated) this.BeginInvoke(new Action(() =>
            {
                if (_enableLog)
                {
                    string s = "   响应： " + str1;
                    AddLog(s);
                }
            }));
            // Wakes the SendAndWaitResponse call that is waiting, if any. If none is waiting, the
            // next send resets the signal before use.
            _eventChangeDataArrived.Set();
        }

        /// <summary>
        /// 注册连接的事件处理
        /// </summary>
        /// <param name="sender"></param>
        private void _Incoming_ChannelSideEventNotification(TcpChannel sender)
        {
            // Hooks socket and processing-thread notifications on any channel, plus
            // connection-attempt and no-data notifications when the channel is a TcpClient. Failed
            // connection attempts are deliberately swallowed by an empty handler.
            if (sender == null) return;

            sender.onSocketNullOrNotConnected += _OnSocketNullOrNotConnected;
            sender.onProcessingThreadException += _OnProcessingThreadException;

            TcpClient client = sender as TcpClient;
            if (client != null)
            {
                client.onConnectionAttempt += _connectedAttemptClientSideEventNotification;
                client.onSocketConnectionFailed += (clientSender, e) => { };
                client.onNoDataRead += ClientSide_NoDataRead;
            }
        }

        /// <summary>
        /// 定时Ping，显示连接状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IdleTimer_Tick(object sender, EventArgs e)
        {
            // Runs on the UI thread, so Ping can block the UI for up to PingTimeout ms per tick.
            long lWaitForResponseTime = 0;
            if (!this.Ping(out lWaitForResponseTime))
            {
                lblStatus.Text = "没有连接";
            }
            else
            {
                lblStatus.Text = "连接时间(ms)：" + lWaitForResponseTime.ToString();
            }
            _pingResponseCount++;

            // Without continuous ping the timer stops after one tick. With it, the timer runs
            // until the 1000th tick. AutoRecover stops it after any tick, because the check thread
            // owns probing then.
            if (!(chkContinuousPing.Checked && _pingResponseCount != 1000) || _autoRecover)
            {
                IdleTimer.Stop();
            }
            // Appends the tick count to the status text while continuous ping is checked.
            if (_isContinuousPing)
            {
                lblStatus.Text += " 第" + _pingResponseCount.ToString();
            }
            // AutoRecover also clears the continuous-ping box, so the next Ping click gives a
            // single probe.
            if (_autoRecover) chkContinuousPing.Checked = false;
        }

        public void OutputNotification(string notifName, TcpChannel tcpChannelSender, TcpChannelNotifyEventArgs e)
        {
            // Writes to the console regardless of logging. The log line built next includes the
            // remote endpoint and the notification data, but not the exception.
            Console.WriteLine("{0} {1} Data: {2} Ex.Msg.: {3}", tcpChannelSender.Id, notifName, e.Data, e.Ex);

            string msg = "  Tcp: " + tcpChannelSender.RemoteEP + " event: " + notifName + " Data: " + e.Data;
            AddLog(msg);
        }

        /// <summary>
        /// 开始Ping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPing_Click(object sender, EventArgs e)
        {
            _pingResponseCount = 0;
            IdleTimer.Start();
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            lstLog.Items.Clear();
        }

        /// <summary>
        /// 是否显示进出内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkShowComm_CheckedChanged(object sender, EventArgs e)
        {
            _showTransContents = chkShowComm.Checked;
        }

        /// <summary>
        /// 选择日志文件，复制到临时目录后打开
        /// </summary>
        private void btnOpenLogFile_Click(object sender, EventArgs e)
        {
            // Opens a copy in the TEMP folder, overwriting any earlier copy of the same name, so
            // Notepad is not editing the file that logging may still append to.
            dlgOpenLogFile = new OpenFileDialog();
            dlgOpenLogFile.InitialDirectory = txtLogFilePath.Text;
            dlgOpenLogFile.RestoreDirectory = true;
            dlgOpenLogFile.FilterIndex = 1;
            if (dlgOpenLogFile.ShowDialog() != DialogResult.OK)
                return;

            string fileName = dlgOpenLogFile.FileName;
            string tempFile = Environment.GetEnvironmentVariable("TEMP");
            tempFile = tempFile + "\\" + Path.GetFileName(fileName);
            File.Copy(fileName, tempFile, true);
            Process.Start("notepad.exe", tempFile);
        }

        /// <summary>
        /// 连接按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            // The button caption acts as the state: "连接" means disconnected. A failed Start leaves
            // the caption unchanged, and Start can block here for up to PingTimeout ms.
            this.Cursor = Cursors.WaitCursor;
            if (btnConnect.Text == "连接")
            {
                if (Start())
                    btnConnect.Text = "断开";
            }
            else
            {
                Stop();
                btnConnect.Text = "连接";
            }
            this.Cursor = Cursors.Default;
        }

        private void chkEnableLog_CheckedChanged(object sender, EventArgs e)
        {
            // The file, path and line-count settings are greyed out while logging is off, because
            // AddLog ignores them then.
            _enableLog = chkEnableLog.Checked;
            chkSaveToLogFile.Enabled = _enableLog;
            txtLogFilePath.Enabled = _enableLog;
            txtMaxLogShownLines.Enabled = _enableLog;
        }

        private void chkSaveToLogFile_CheckedChanged(object sender, EventArgs e)
        {
            _saveToLogFile = chkSaveToLogFile.Checked;
        }

        private void txtIpAddr_TextChanged(object sender, EventArgs e)
        {
            _strIpAddr = txtIpAddr.Text;
        }

        private void txtPortNum_LostFocus(object sender, EventArgs e)
        {
            // A non-numeric text sets the port to 0 until a valid number is typed.
            int.TryParse(txtPortNum.Text, out _nPort);
        }

        private void txtPortNum_TextChanged(object sender, EventArgs e)
        {
            int.TryParse(txtPortNum.Text, out _nPort);
        }

        private void txtLogFilePath_TextChanged(object sender, EventArgs e)
        {
            _logFilePath = txtLogFilePath.Text;
        }

        private void txtMaxLogShownLines_TextChanged(object sender, EventArgs e)
        {
            // Text that fails to parse gives 0, and the clamp below turns that into 1.
            int.TryParse(txtMaxLogShownLines.Text, out _maxLogShownLines);
            if (_maxLogShownLines < 1) _maxLogShownLines = 1;
        }

        private void chkDisplayInHex_CheckedChanged(object sender, EventArgs e)
        {
            ShowContentsInHex = chkDisplayInHex.Checked;
        }

        private void btRefreshLogState_Click(object sender, EventArgs e)
        {
            Get(txtValue.Text);
        }

        /// <summary>
        /// 向选中的变量写入输入的值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWrite_Click(object sender, EventArgs e)
        {
            // Needs both a selected variable and some text. Set then checks the connection and the
            // variable, leaving the reason in ErrMsg.
            if (string.IsNullOrEmpty(_strSelectedVariableName) || string.IsNullOrEmpty(txtValue.Text))
                return;

            Set(_strSelectedVariableName, txtValue.Text);
        }

        private void chkContinuousPing_CheckedChanged(object sender, EventArgs e)
        {
            _isContinuousPing = chkContinuousPing.Checked;
        }

        /// <summary>
        /// 激活软件或者查看激活信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnActivate_Click(object sender, EventArgs e)
        {
            //未激活
            if (btnActivate.Text == "激活软件")
            {
                ActivationForm activationForm = new ActivationForm();
                activationForm.ShowDialog();
            }
            else //需要查看使用详情
            {
                LicenseInfoForm infoForm = new LicenseInfoForm(vmLicenseVerification.License);
                infoForm.ShowDialog();
            }
        }

        /// <summary>
        /// 是否启动线路监控
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkAutoRecover_CheckedChanged(object sender, EventArgs e)
        {
            _autoRecover = chkAutoRecover.Checked;
        }

        /// <summary>
        /// 数据扫描时间间隔
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txCycleTime_TextChanged(object sender, EventArgs e)
        {
            int timeval = 0;
            // Accepts any positive number as typed, while the CycleTime property raises values to
            // at least 20.
            if (int.TryParse(txCycleTime.Text, out timeval) && timeval > 0) _cycleTime = timeval;
        }

        /// <summary>
        /// 解析通信方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comFrameType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Matches the item texts, not the index. These are the same strings that
            // _LoadSettingsFromFile accepts besides the enum names.
            switch (comFrameType.Text)
            {
                case "MC1E帧":
                    m_mcFrame = McFrame.MC1E;
                    break;
                case "MC3E帧":
                    m_mcFrame = McFrame.MC3E;
                    break;
                case "MC4E帧":
                    m_mcFrame = McFrame.MC4E;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 编辑数据信息表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditVariables_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            // The dictionary stays locked while the modal editor is open, so a read pass or a
            // settings load on another thread waits until the dialog closes.
            lock (_dicVars)
            {
                // Restores the normal cursor so the user can work in the modal editor while the
                // lock is held.
                Cursor = Cursors.Arrow;
                _isEditingVariables = true;
                // The editor gets the current frame and table. On OK the field points to the
                // dialog's table, and later locks use that new object.
                VariableEditor dlg = new VariableEditor(m_mcFrame, _dicVars);
                if (dlg.ShowDialog() == DialogResult.Cancel)
                {
                    _isEditingVariables = false;
                    return;
                }
                _dicVars = dlg.Variables;
            }
            // The grid is rebuilt outside the lock, and the edit flag stays set until this
            // finishes, so the work thread resumes only against the finished grid.
            _FillVariableGrid();

            _isEditingVariables = false;
        }

        private void vmMelsecClient_Load(object sender, EventArgs e)
        {
            // Pauses the work thread's PLC traffic until the controls are filled and the licence
            // check is done.
            _controlUpdating = true;
            Rectangle rect = tabControl.GetTabRect(0);
            _rectCollapseAndScaleUp = new Rectangle(this.Width - 14, rect.Top + (rect.Height - 10) / 2, 10, 10);
            _rectExpandInfo = new Rectangle(splitContainer1.Panel1.Right - 12, splitContainer1.Panel1.Bottom - 12, 8, 8);
            // Copies fields into controls, which also fires their change handlers, rebuilds the
            // grid and creates the log folder.
            _UpdateControlsFromSettings();
            if (IsConnected)
            {
                btnConnect.Text = "断开";
                lblStatus.Text = "启动连接线路";
                tpTest.Refresh();
            }

            // Logging is forced on for the licence check so its message appears, then restored to
            // the saved setting.
            bool enableLog = _enableLog;
            _enableLog = true;
            _workingTick = 0;
            int intfeedback = 0;
            // Trial (NO) shows a warning and gives _workingTick a negative start. Licensed (YES)
            // hides the activate button. NA reports the days returned in intfeedback. NC relabels
            // the button so a click opens the licence details.
            switch (vmPubVarFuncs.IsLegalSoftware(ref intfeedback))
            {
                case vmPubVarFuncs.TrueFalseNotSure.NO:
                    ErrMsg = "你使用的软件为试用版本，使用时间不能超过48小时";
                    _workingTick = -30 * 60 * 1000;
                    break;
                case vmPubVarFuncs.TrueFalseNotSure.YES:
                    _workingTick = 0;
                    btnActivate.Visible = false;
                    break;
                case vmPubVarFuncs.TrueFalseNotSure.NA:
                    _workingTick = 0;
                    ErrMsg = "你当前使用的软件已经激活。使用期限为：" + intfeedback + "天。";
                    break;
                case vmPubVarFuncs.TrueFalseNotSure.NC:
                    _workingTick = 0;
                    btnActivate.Text = "激活信息";
                    break;
            }
            _enableLog = enableLog;
            _controlUpdating = false;
        }

        /// <summary>
        /// 删除变量表中表头以外的行
        /// </summary>
        private void _ClearGridRows()
        {
            // A count of 1 means only the header exists. The count is taken now, and the removals
            // are queued to the UI thread, each removing row 1 until cnt - 1 rows are gone.
            int cnt = srcgrid.RowsCount;
            if (cnt == 1) return;
            if (this.IsHandleCreated)
                BeginInvoke(new Action(() =>
                {
                    for (int i = 1; i < cnt; i++)
                        srcgrid.Rows.Remove(1);
                }));
        }

        /// <summary>
        /// 按变量表重新生成表格内容
        /// </summary>
        private void _FillVariableGrid()
        {
            // Each variable's grid row is its position in the dictionary enumeration, starting at
            // 1, and _ShowVariableValue relies on v.sequence to equal that row.
            _ClearGridRows();
            GridCellController cellController = new GridCellController(this);
            foreach (KeyValuePair<string, Variable> item in _dicVars)
            {
                int row = srcgrid.RowsCount;
                srcgrid.Rows.Insert(row);
                Variable v = item.Value;

                srcgrid[row, 0] = new SourceGrid.Cells.Cell("", typeof(string));
                // The address text depends on the type. A bit shows device and start, such as
                // "M100". A string also shows its size after a dot, such as "D100.10". Other types
                // show device and start address.
                switch (v.Type)
                {
                    case Variable.DataType.Bit:
                        srcgrid[row, 0].Value = v.Device + v.StartAddr;
                        break;
                    case Variable.DataType.String:
                        srcgrid[row, 0].Value = v.Device + v.StartAddr + "." + v.Size.ToString();
                        break;
                    default:
                        srcgrid[row, 0].Value = v.Device + v.StartAddr.ToString();
                        break;
                }
                // One controller instance, built with this control, is shared by every cell in the
                // table.
                srcgrid[row, 0].AddController(cellController);

                srcgrid[row, 1] = new SourceGrid.Cells.Cell("", typeof(string));
                srcgrid[row, 1].Value = v.Name;
                srcgrid[row, 1].AddController(cellController);

                srcgrid[row, 2] = new SourceGrid.Cells.Cell("", typeof(string));
                // The value column is read-only in the grid, and values are written through the
                // text box and the Write button.
                srcgrid[row, 2].Editor.EnableEdit = false;
                srcgrid[row, 2].AddController(cellController);
                srcgrid[row, 2].AddController(_toolTipController1);
                srcgrid[row, 2].AddController(_headerHoverController);
            }

            // Keeps the caption in step with the link whenever the table is rebuilt.
            if (IsConnected)
                btnConnect.Text = "断开";
            else
                btnConnect.Text = "连接";
        }

        /// <summary>
        /// 绘制连接状态指示灯
        /// </summary>
        private void picIoState_Paint(object sender, PaintEventArgs e)
        {
            // Hooked to picIoState.Paint and drawn in its own coordinates; tpTest lies under
            // splitContainer1, so a lamp drawn there is never seen. It redraws when picIoState is
            // invalidated or tpTest is refreshed.
            Rectangle rcBound = new Rectangle(0, 0, picIoState.Width - 1, picIoState.Height - 1);

            // A radial gradient over the ellipse: green when connected, which includes simulation,
            // and red otherwise.
            GraphicsPath path = new GraphicsPath();
            path.AddEllipse(rcBound);
            PathGradientBrush brush = new PathGradientBrush(path);

            if (IsConnected)
            {
                brush.CenterColor = Color.LightGreen;
                brush.SurroundColors = new Color[] { Color.DarkGreen };
            }
            else
            {
                brush.CenterColor = Color.Red;
                brush.SurroundColors = new Color[] { Color.DarkRed };
            }

            brush.CenterPoint = new PointF(rcBound.Left + rcBound.Width / 2, rcBound.Top + rcBound.Height / 2);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.FillEllipse(brush, rcBound);
            e.Graphics.DrawEllipse(Pens.DarkGray, rcBound);

            // The path and brush are native GDI+ resources, so they are released at the end of
            // every paint.
            path.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// 将当前设置显示到控件中
        /// </summary>
        private void _UpdateControlsFromSettings()
        {
            // The log folder is created even when file logging is off. A failure is only written
            // to the console.
            try
            {
                if (!Directory.Exists(_logFilePath)) Directory.CreateDirectory(_logFilePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + @"创建目录失败" + _logFilePath);
            }
            // Each assignment fires the matching TextChanged or CheckedChanged handler, which
            // copies the same value back into its field.
            txtIpAddr.Text = _strIpAddr;
            txtPortNum.Text = _nPort.ToString();
            txCycleTime.Text = _cycleTime.ToString();
            chkSaveToLogFile.Checked = _saveToLogFile;
            chkEnableLog.Checked = _enableLog;
            txtLogFilePath.Text = _logFilePath;
            txtMaxLogShownLines.Text = _maxLogShownLines.ToString();
            chkAutoRecover.Checked = _autoRecover;
            chkShowComm.Checked = _showTransContents;

            // Maps the frame to the combo index in item order. Any frame other than MC3E or MC4E
            // shows as MC1E.
            int indx = m_mcFrame == McFrame.MC3E ? 1 : m_mcFrame == McFrame.MC4E ? 2 : 0;
            comFrameType.SelectedIndex = indx;

            _FillVariableGrid();

            // All queued callbacks share one row variable. They run in order on the UI thread, and
            // each bumps row after use, so the values fill rows 1, 2, 3 in dictionary order.
            int row = 1;
            foreach (KeyValuePair<string, Variable> item in _dicVars)
            {
                KeyValuePair<string, Variable> current = item;
                if (srcgrid.IsHandleCreated && _showTransContents)
                    BeginInvoke(new Action(() =>
                    {
                        if (_showContentsInHex)
                        {
                            string contents = vmPubVarFuncs.StringToHexString(current.Value.Value, true);
                            srcgrid[row, 2].Value = contents;
                            srcgrid[row, 2].ToolTipText = contents;
                        }
                        else
                        {
                            srcgrid[row, 2].Value = current.Value.Value;
                            srcgrid[row, 2].ToolTipText = current.Value.Value;
                        }
                        row++;
                    }));
            }
        }

        /// <summary>
        /// 从配置文件中加载设置，有两个文件时使用较大的一个
        /// </summary>
        public void LoadSettings()
        {
            // Uses whichever of the two files exists. When both exist, the strictly longer one
            // wins, and equal lengths choose .bak. With neither present nothing is loaded.
            string cfgFile = Application.StartupPath + "\\" + this.Name + ".cfg";
            string bakFile = Application.StartupPath + "\\" + this.Name + ".bak";
            if (!File.Exists(cfgFile) || !File.Exists(bakFile))
            {
                if (File.Exists(cfgFile))
                    _LoadSettingsFromFile(cfgFile);
                else if (File.Exists(bakFile))
                    _LoadSettingsFromFile(bakFile);
            }
            else
            {
                FileInfo cfgInfo = new FileInfo(cfgFile);
                FileInfo bakInfo = new FileInfo(bakFile);
                // A failed load of the chosen file does not fall back to the other file.
                if (cfgInfo.Length > bakInfo.Length)
                    _LoadSettingsFromFile(cfgFile);
                else
                    _LoadSettingsFromFile(bakFile);
            }
        }

        /// <summary>
        /// 保存配置表到文件中
        /// </summary>
        public void SaveSettings()
        {
            // Both files get the same content, the .cfg first and the .bak second, so LoadSettings
            // can recover from either if one write is cut short.
            string cfgFile = Application.StartupPath + "\\" + this.Name + ".cfg";
            string bakFile = Application.StartupPath + "\\" + this.Name + ".bak";
            _SaveSettingsToFile(cfgFile);
            _SaveSettingsToFile(bakFile);
        }

        /// <summary>
        /// 从指定的配置文件中读取设置和变量表
        /// </summary>
        private bool _LoadSettingsFromFile(string fileName)
        {
            try
            {
                // Reads the file as INI. The "regularconfig" section holds the settings, and
                // "variables" holds one key per variable name.
                IConfigSource source = new IniConfigSource(fileName);
                IConfig conf = source.Configs["regularconfig"];
                _strIpAddr = conf.Get("ipaddr");
                _nPort = conf.GetInt("tcpport");
                _cycleTime = conf.GetInt("cycle");
                _saveToLogFile = conf.GetBoolean("savetologfile");
                _logFilePath = conf.Get("logfilepath");
                _enableLog = conf.GetBoolean("showcommu");
                _maxLogShownLines = conf.GetInt("maxlogshowncontent");
                _autoRecover = conf.GetBoolean("monitorconnection");
                // Key "pingtimeout" holds the period of _CheckStateThread, not the
                // PingTimeout property.
                _checkStateInterval = conf.GetInt("pingtimeout");
                _showTransContents = conf.GetBoolean("showcontenttransaction");
                string protocol = conf.GetString("protocol");
                // Accepts either the combo item text or the enum name written by
                // _SaveSettingsToFile. Any other value falls back to MC1E.
                m_mcFrame = (protocol == "MC3E帧" || protocol == McFrame.MC3E.ToString()) ? McFrame.MC3E
                    : ((protocol == "MC4E帧" || protocol == McFrame.MC4E.ToString()) ? McFrame.MC4E : McFrame.MC1E);

                IConfig variables = source.Configs["variables"];

                // Any exception, such as a missing section, is logged and false is returned.
                // Fields assigned before the failure keep their new values, and the controls are
                // not refreshed.
                // The lock keeps a running read pass from enumerating the table while it is
                // rebuilt.
                lock (_dicVars)
                {
                    _dicVars.Clear();
                    string[] keys = variables.GetKeys();

                    // Numbering starts at 1 so each sequence equals the grid row that
                    // _FillVariableGrid later gives the same variable.
                    int index = 1;
                    foreach (string key in keys)
                    {
                        // A repeated key keeps its first definition, and later copies are skipped.
                        if (_dicVars.ContainsKey(key))
                            continue;

                        string value = variables.Get(key);
                        // Each value is the text that Variable.ToString produced in
                        // _SaveSettingsToFile, parsed back into a variable.
                        Variable v = new Variable(value);
                        v.sequence = index++;
                        _dicVars.Add(key, v);
                    }
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
                return false;
            }
            // Only a complete load refreshes the controls and the grid.
            _UpdateControlsFromSettings();
            return true;
        }

        /// <summary>
        /// 保存设置和变量表到指定的配置文件
        /// </summary>
        private void _SaveSettingsToFile(string fileName)
        {
            // Builds the file from scratch, so keys missing from memory are not kept, and Save
            // replaces the target file.
            IniConfigSource source = new IniConfigSource();
            IConfig conf = source.AddConfig("regularconfig");
            conf.Set("ipaddr", _strIpAddr);
            conf.Set("tcpport", _nPort);
            conf.Set("cycle", _cycleTime);
            conf.Set("savetologfile", _saveToLogFile);
            conf.Set("showcommu", _enableLog);
            conf.Set("logfilepath", _logFilePath);
            conf.Set("maxlogshowncontent", _maxLogShownLines);
            conf.Set("monitorconnection", _autoRecover);
            // Stores the check-thread period under this key, which _LoadSettingsFromFile reads
            // back into the same field.
            conf.Set("pingtimeout", _checkStateInterval);
            conf.Set("showcontenttransaction", _showTransContents);
            // The frame is stored through its enum name, which is one of the two spellings the
            // loader accepts.
            conf.Set("protocol", m_mcFrame);

            IConfig vars = source.AddConfig("variables");
            // Each variable is stored as its ToString text under its name, without taking the
            // dictionary lock.
            foreach (KeyValuePair<string, Variable> v in _dicVars)
            {
                string name = v.Key;
                vars.Set(name, v.Value.ToString());
            }

            source.Save(fileName);
        }

        /// <summary>
        /// 开始连接线路，启动线路的工作任务
        /// </summary>
        public bool Start()
        {
            // Steps run in this order: ping, return early if already connected, end any old work
            // thread, close the old client, create and connect a new client, then start a new work
            // thread.
            long timeused = 0;
            // In simulation the ping is skipped, and IsConnected is then true, so Start returns
            // true without creating a client or a work thread.
            if (!Simulate && !Ping(out timeused))
                return false;

            if (IsConnected)
                return true;

            // Reads the address and port once, so the connect below uses one consistent pair even
            // if they change meanwhile.
            string strRepresentIP = IpAddr;
            int nRepresentPort = PortNum;

            // A work thread left idling by a dropped connection is ended, and the old client
            // closed, before the new connection, so only one thread sends on one socket.
            if (_tdWork != null && _tdWork.IsAlive)
            {
                _ctks_for_sock_state.Cancel();
                _aev_for_thread_exit.WaitOne();
            }
            if (_tcpClient != null)
                _tcpClient.Close();

            _chdTcpPacketEventArrived = new TcpChannelEventHandler<TcpChannelReceivedEventArgs>(_OnBytesReceived);
            // IdleTime goes into two constructor arguments, ConnRetries into one, and the receive
            // handler built above is passed first.
            int tmNoDataTime = IdleTime;
            int retries = ConnRetries;
            int tmInterBytes = 10;

            _tcpClient = new TcpClient(_chdTcpPacketEventArrived,
                Constants.FILTER_PACKET_BY_SIZE, tmNoDataTime, retries, tmInterBytes, tmNoDataTime, 5,
                128 * 1024, 128 * 1024);
            // Notifications are hooked before Connect, so connection-attempt events from this
            // first connect reach the log.
            _Incoming_ChannelSideEventNotification(_tcpClient);

            if (_tcpClient.Connect(strRepresentIP, nRepresentPort))
            {
                // A fresh source is needed because Stop, or the block above, may have cancelled
                // the old one, and the new thread polls this field's token.
                _ctks_for_sock_state.Dispose();
                _ctks_for_sock_state = new CancellationTokenSource();

                _tdWork = new Thread(_WorkThread);
                _tdWork.IsBackground = true;
                _tdWork.Start();

                if (!this.Disposing && this.IsHandleCreated)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        btnConnect.Text = "断开";
                        ErrMsg = "启动连接线路";
                        picIoState.Invalidate();
                    }));
                }
                // Writes queued before this connection are discarded. The queue object itself
                // stays the same.
                _arrVariablesToWrite.Clear();

                return true;
            }

            // On failure the new client stays assigned but unconnected, so IsConnected reports
            // false and the check thread may call Start again.
            return false;
        }

        /// <summary>
        /// 断开连接，停止工作线程
        /// </summary>
        public void Stop()
        {
            // Ends any IdleTimer probing. The cancel-and-wait below blocks the caller until the
            // work thread finishes its current tick.
            IdleTimer.Stop();
            if (_tdWork != null && _tdWork.IsAlive)
            {
                _ctks_for_sock_state.Cancel();
                _aev_for_thread_exit.WaitOne();
            }
            // Cleared so a later Start does not wait on a finished thread.
            _tdWork = null;

            // In simulation the client is left open. Otherwise it is closed but kept, and
            // IsConnected then follows its state.
            if (!Simulate && _tcpClient != null)
                _tcpClient.Close();

            // UI feedback is queued only while the control is alive and has a handle.
            if (!this.Disposing && this.IsHandleCreated)
                this.BeginInvoke(new Action(() =>
                {
                    btnConnect.Text = "连接";
                    ErrMsg = "断开连接的线路";
                    tpTest.Refresh();
                }));
        }

        private void _InternalStop()
        {
            if (_tdWork != null && _tdWork.IsAlive)
            {
                _ctks_for_sock_state.Cancel();
                _aev_for_thread_exit.WaitOne();
            }

            if (_tdCheckState != null && _tdCheckState.IsAlive)
            {
                _ctks_for_check_state.Cancel();
                _aev_for_thread_exit.WaitOne();
            }

            if (!Simulate && _tcpClient != null)
                _tcpClient.Close();
        }

        private void lnkWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://www.plc-vendor.example");
        }

        /// <summary>
        /// 在表格中显示变量的当前值
        /// </summary>
        private void _ShowVariableValue(Variable v)
        {
            // Runs on the UI thread through BeginInvoke. The row is v.sequence, so it must match
            // the grid order that _FillVariableGrid built.
            if (srcgrid.Visible)
            {
                if (_showContentsInHex)
                {
                    // In hex mode both the cell and its tooltip show the hex form of the current
                    // value.
                    string hexstr = vmPubVarFuncs.StringToHexString(v.Value, true);
                    this.srcgrid[v.sequence, 2].Value = hexstr;
                    this.srcgrid[v.sequence, 2].ToolTipText = hexstr;
                }
                else
                {
                    this.srcgrid[v.sequence, 2].Value = v.Value;
                    this.srcgrid[v.sequence, 2].ToolTipText = v.Value;
                }
            }
        }

        /// <summary>
        /// 以MC1E帧写入等待写入的变量，并读回校验
        /// </summary>
        private bool _ioWriteVariables()
        {
            // Drains the write queue filled by Set. Each entry is parsed from remark, written,
            // then read back with the same address and size. v.flags counts failed tries (a
            // read-back mismatch, a refused call or an exception): a failure keeps the entry
            // queued for the next 20 ms tick. On the fifth failure the error is reported and the
            // entry is dropped.
            int cntCheck = 0;
            // The queue stays locked for the whole pass, including each write and read round trip,
            // so a Set on another thread waits until the pass ends.
            lock (_arrVariablesToWrite)
            {
                for (int cnt = 0; cnt < _arrVariablesToWrite.Count(); cnt++)
                {
                    Variable v = _arrVariablesToWrite[cnt];
                    if (v == null)
                        continue;

                    // After five failed tries the error is reported, the count resets to 0 and the
                    // entry is dropped at the end of the pass without its value being adopted.
                    if (v.flags == 5)
                    {
                        ErrMsg = "变量[" + v.Name + "]读取时无法成功，请检查标签拼写或地址是否正确: " + v.flags;
                        v.flags = 0;
                        continue;
                    }
                    // A copy that receives the parsed or read-back value, so v keeps its old value
                    // until the write is confirmed.
                    Variable vTemp = new Variable(v);
                    // Saved so a refused call below counts as exactly one more failure, whatever
                    // the switch did to flags.
                    int flagsBefore = v.flags;
                    if (Simulate) return true;
                    try
                    {
                        // Parses the queued text by the variable's type into the typed array or
                        // string that the matching write call expects.
                        object obj = v.ParseValue(v.remark);
                        vTemp.rawValue = obj;
                        // Nothing is sent when the value already matches. For example, queuing "5"
                        // for an Int16 that already holds 5 settles the entry with no traffic.
                        if (v.Equals(vTemp))
                        {
                            v.flags = 0;
                            continue;
                        }

                        // Each branch writes, and only when the write returns 0 reads back the
                        // same address and size, then compares element by element. A mismatch adds
                        // one failure and a match resets the count.
                        switch (v.Type)
                        {
                            case Variable.DataType.Bit:
                                bool[] bitcontents = obj as bool[];
                                cntCheck = m_readwriteManager.WriteBits(v.Device + v.StartAddr, bitcontents);
                                if (0 == cntCheck)
                                {
                                    // The size is cast to byte for bit reads, so a bit count must
                                    // lie between 0 and 255.
                                    cntCheck = m_readwriteManager.ReadBits(v.Device + v.StartAddr, (byte)v.Size, out bool[] bitresponsedata);
                                    vTemp.rawValue = bitresponsedata;
                                    if (!bitresponsedata.SequenceEqual(bitcontents))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Int16:
                                short[] i16contents = obj as short[];
                                cntCheck = m_readwriteManager.WriteInt16s(v.Device + v.StartAddr, i16contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadInt16s(v.Device + v.StartAddr, v.Size, out short[] i16responsedata);
                                    vTemp.rawValue = i16responsedata;
                                    if (!i16contents.SequenceEqual(i16responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.UInt16:
                                ushort[] u16contents = obj as ushort[];
                                cntCheck = m_readwriteManager.WriteUInt16s(v.Device + v.StartAddr, u16contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadUInt16s(v.Device + v.StartAddr, v.Size, out ushort[] u16responsedata);
                                    vTemp.rawValue = u16responsedata;
                                    if (!u16contents.SequenceEqual(u16responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Int32:
                                int[] i32contents = obj as int[];
                                cntCheck = m_readwriteManager.WriteInt32s(v.Device + v.StartAddr, i32contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadInt32s(v.Device + v.StartAddr, v.Size, out int[] i32responsedata);
                                    vTemp.rawValue = i32responsedata;
                                    if (!i32contents.SequenceEqual(i32responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.UInt32:
                                uint[] u32contents = obj as uint[];
                                cntCheck = m_readwriteManager.WriteUInt32s(v.Device + v.StartAddr, u32contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadUInt32s(v.Device + v.StartAddr, v.Size, out uint[] u32responsedata);
                                    vTemp.rawValue = u32responsedata;
                                    if (!u32responsedata.SequenceEqual(u32contents))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Float:
                                float[] focontents = obj as float[];
                                cntCheck = m_readwriteManager.WriteSingles(v.Device + v.StartAddr, focontents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadSingles(v.Device + v.StartAddr, v.Size, out float[] foresponsedata);
                                    vTemp.rawValue = foresponsedata;
                                    if (!focontents.SequenceEqual(foresponsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Double:
                                double[] dbcontents = obj as double[];
                                cntCheck = m_readwriteManager.WriteDoubles(v.Device + v.StartAddr, dbcontents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_readwriteManager.ReadDoubles(v.Device + v.StartAddr, v.Size, out double[] dbresponsedata);
                                    vTemp.rawValue = dbresponsedata;
                                    if (!dbcontents.SequenceEqual(dbresponsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.String:
                                string cscontents = obj as string;
                                // The last argument selects ASCII when the variable's string
                                // format is ASCII.
                                cntCheck = m_readwriteManager.WriteString(v.Device + v.StartAddr, cscontents, v.StringType == Variable.StringFormat.ASCII);
                                if (0 == cntCheck)
                                {
                                    string csresponse = "";
                                    cntCheck = m_readwriteManager.ReadString(v.Device + v.StartAddr, v.Size, out csresponse, v.StringType == Variable.StringFormat.ASCII);
                                    vTemp.rawValue = csresponse;
                                    if (!cscontents.SequenceEqual(csresponse))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                        }
                        // Returning here skips the cleanup below, so this entry and any not yet
                        // visited are still queued at the next tick.
                        if (cntCheck == WRONG_ADDRESS_CODE)
                        {
                            ErrMsg = "标签拼写或地址错误: " + v.Name;
                            return false;
                        }
                        // Any other refused write or read counts as one failed try, like a
                        // mismatch, so the value is not taken as written.
                        if (cntCheck != 0)
                            v.flags = flagsBefore + 1;
                    }
                    catch (Exception ex)
                    {
                        ErrMsg = ex.Message;
                        v.flags = flagsBefore + 1;
                    }
                    // A confirmed write adopts the read-back value and adds the variable to the
                    // changed list, which the next read pass hands to OnDataChanged.
                    if (v.flags == 0)
                    {
                        v.rawValue = vTemp.rawValue;
                        _arrChangedVariable.Add(v);
                        if (this.IsHandleCreated && _showTransContents)
                            BeginInvoke(new Action(() => _ShowVariableValue(v)));
                    }
                }
                // Keeps in the queue only the entries still failing; null and settled entries are
                // removed. The list itself stays the same object, which Set locks.
                _arrVariablesToWrite.RemoveAll(item => item == null || item.flags == 0);
            }
            // Reflects only the code of the last call in the pass, not of every entry.
            return cntCheck == 0;
        }

        /// <summary>
        /// 以MC3E帧写入等待写入的变量，并读回校验
        /// </summary>
        private bool _extWriteVariables()
        {
            int cntCheck = 0;
            lock (_arrVariablesToWrite)
            {
                for (int cnt = 0; cnt < _arrVariablesToWrite.Count(); cnt++)
                {
                    Variable v = _arrVariablesToWrite[cnt];
                    if (v == null)
                        continue;

                    // In simulation each entry settles without traffic and is removed at the end
                    // of the pass, without its value being adopted.
                    if (Simulate)
                    {
                        v.flags = 0;
                        continue;
                    }

                    if (v.flags == 5)
                    {
                        ErrMsg = string.Format("变量[{0}]读取时无法成功，请检查标签拼写或地址是否正确: {1}", v.Name, v.flags);
                        v.flags = 0;
                        continue;
                    }
                    // Same flow as the MC1E pass, but using m_extReadwriteManager, whose unsigned
                    // 16-bit calls are WriteWords and ReadWords and whose single-precision calls
                    // are WriteFloats and ReadFloats.
                    Variable vTemp = new Variable(v);
                    int flagsBefore = v.flags;
                    try
                    {
                        object obj = v.ParseValue(v.remark);
                        vTemp.rawValue = obj;
                        if (v.Equals(vTemp))
                        {
                            v.flags = 0;
                            continue;
                        }

                        switch (v.Type)
                        {
                            case Variable.DataType.Bit:
                                bool[] bitcontents = obj as bool[];
                                cntCheck = m_extReadwriteManager.WriteBits(v.Device + v.StartAddr, bitcontents);
                                if (0 == cntCheck)
                                {
                                    // As in the MC1E pass, the bit count is cast to byte, which
                                    // limits it to 0 to 255.
                                    cntCheck = m_extReadwriteManager.ReadBits(v.Device + v.StartAddr,
                                        (byte)v.Size, out bool[] bitresponsedata);
                                    vTemp.rawValue = bitresponsedata;
                                    if (!bitcontents.SequenceEqual(bitresponsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Int16:
                                short[] i16contents = obj as short[];
                                cntCheck = m_extReadwriteManager.WriteInt16s(v.Device + v.StartAddr, i16contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadInt16s(v.Device + v.StartAddr, v.Size, out short[] i16responsedata);
                                    vTemp.rawValue = i16responsedata;
                                    if (!i16contents.SequenceEqual(i16responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.UInt16:
                                ushort[] u16contents = obj as ushort[];
                                cntCheck = m_extReadwriteManager.WriteWords(v.Device + v.StartAddr, u16contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadWords(v.Device + v.StartAddr, v.Size, out ushort[] u16responsedata);
                                    vTemp.rawValue = u16responsedata;
                                    if (!u16contents.SequenceEqual(u16responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Int32:
                                int[] i32contents = obj as int[];
                                cntCheck = m_extReadwriteManager.WriteInt32s(v.Device + v.StartAddr, i32contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadInt32s(v.Device + v.StartAddr, v.Size, out int[] i32responsedata);
                                    vTemp.rawValue = i32responsedata;
                                    if (!i32contents.SequenceEqual(i32responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.UInt32:
                                uint[] u32contents = obj as uint[];
                                cntCheck = m_extReadwriteManager.WriteUInt32s(v.Device + v.StartAddr, u32contents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadUInt32s(v.Device + v.StartAddr, v.Size, out uint[] u32responsedata);
                                    vTemp.rawValue = u32responsedata;
                                    if (!u32contents.SequenceEqual(u32responsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Float:
                                float[] focontents = obj as float[];
                                cntCheck = m_extReadwriteManager.WriteFloats(v.Device + v.StartAddr, focontents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadFloats(v.Device + v.StartAddr, v.Size, out float[] foresponsedata);
                                    vTemp.rawValue = foresponsedata;
                                    if (!focontents.SequenceEqual(foresponsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.Double:
                                double[] dbcontents = obj as double[];
                                cntCheck = m_extReadwriteManager.WriteDoubles(v.Device + v.StartAddr, dbcontents);
                                if (0 == cntCheck)
                                {
                                    cntCheck = m_extReadwriteManager.ReadDoubles(v.Device + v.StartAddr, v.Size, out double[] dbresponsedata);
                                    vTemp.rawValue = dbresponsedata;
                                    if (!dbcontents.SequenceEqual(dbresponsedata))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                            case Variable.DataType.String:
                                string cscontents = obj as string;
                                cntCheck = m_extReadwriteManager.WriteString(v.Device + v.StartAddr, cscontents, v.StringType == Variable.StringFormat.ASCII);
                                if (0 == cntCheck)
                                {
                                    string csresponse;
                                    cntCheck = m_extReadwriteManager.ReadString(v.Device + v.StartAddr, v.Size, out csresponse, v.StringType == Variable.StringFormat.ASCII);
                                    vTemp.rawValue = csresponse;
                                    if (!cscontents.SequenceEqual(csresponse))
                                        v.flags += 1;
                                    else
                                        v.flags = 0;
                                }
                                break;
                        }
                        // Returning here keeps every entry queued, this one included, for the next
                        // tick.
                        if (cntCheck == WRONG_ADDRESS_CODE)
                        {
                            ErrMsg = "标签拼写或地址错误: " + v.Name;
                            return false;
                        }
                        // Any other refused write or read counts as one failed try, like a
                        // mismatch, so the value is not taken as written.
                        if (cntCheck != 0)
                            v.flags = flagsBefore + 1;
                    }
                    catch (Exception ex)
                    {
                        ErrMsg = ex.Message;
                        v.flags = flagsBefore + 1;
                    }
                    if (v.flags == 0)
                    {
                        v.rawValue = vTemp.rawValue;
                        _arrChangedVariable.Add(v);
                        if (this.IsHandleCreated && _showTransContents)
                            BeginInvoke(new Action(() => _ShowVariableValue(v)));
                    }
                }
                // Settled entries, and any null entries, leave the queue, while failing ones stay
                // for another try on the next tick.
                if (_arrVariablesToWrite.Count > 0)
                    _arrVariablesToWrite.RemoveAll(item => item == null || item.flags == 0);
            }
            return cntCheck == 0;
        }

        /// <summary>
        /// 以MC1E帧读取变量表中所有变量的值
        /// </summary>
        private bool _ioReadVariables()
        {
            // The table stays locked for the whole pass. Any exception ends the pass, sets ErrMsg
            // and returns false, leaving collected changes for the next pass.
            try
            {
                lock (_dicVars)
                {
                    foreach (KeyValuePair<string, Variable> item in _dicVars)
                    {
                        Variable v = item.Value;
                        int cntCheck = 0;
                        // A failed call leaves the copy unchanged, so it equals v and the variable
                        // is not reported as changed.
                        Variable vTemp = new Variable(v);
                        // In simulation nothing is read, the copy always equals v and no change is
                        // ever reported.
                        if (!Simulate)
                        {
                            switch (v.Type)
                            {
                                case Variable.DataType.Bit:
                                    bool[] bitresponsedata;
                                    cntCheck = m_readwriteManager.ReadBits(v.Device + v.StartAddr, (byte)v.Size, out bitresponsedata);
                                    if (cntCheck == 0) vTemp.rawValue = bitresponsedata;
                                    break;
                                case Variable.DataType.Int16:
                                    short[] i16responsedata;
                                    cntCheck = m_readwriteManager.ReadInt16s(v.Device + v.StartAddr, v.Size, out i16responsedata);
                                    if (cntCheck == 0) vTemp.rawValue = i16responsedata;
                                    break;
                                case Variable.DataType.UInt16:
                                    ushort[] u16responsedata;
                                    cntCheck = m_readwriteManager.ReadUInt16s(v.Device + v.StartAddr, v.Size, out u16responsedata);
                                    if (cntCheck == 0) vTemp.rawValue = u16responsedata;
                                    break;
                                case Variable.DataType.Int32:
                                    int[] i32responsedata;
                                    cntCheck = m_readwriteManager.ReadInt32s(v.Device + v.StartAddr, v.Size, out i32responsedata);
                                    if (cntCheck == 0) vTemp.rawValue = i32responsedata;
                                    break;
                                case Variable.DataType.UInt32:
                                    uint[] u32responsedata;
                                    cntCheck = m_readwriteManager.ReadUInt32s(v.Device + v.StartAddr, v.Size, out u32responsedata);
                                    if (cntCheck == 0) vTemp.rawValue = u32responsedata;
                                    break;
                                case Variable.DataType.Float:
                                    float[] foresponsedata;
                                    cntCheck = m_readwriteManager.ReadSingles(v.Device + v.StartAddr, v.Size, out foresponsedata);
                                    if (cntCheck == 0) vTemp.rawValue = foresponsedata;
                                    break;
                                case Variable.DataType.Double:
                                    double[] dbresponsedata;
                                    cntCheck = m_readwriteManager.ReadDoubles(v.Device + v.StartAddr, v.Size, out dbresponsedata);
                                    if (cntCheck == 0) vTemp.rawValue = dbresponsedata;
                                    break;
                                case Variable.DataType.String:
                                    string csresponse = "";
                                    cntCheck = m_readwriteManager.ReadString(v.Device + v.StartAddr, v.Size, out csresponse, v.StringType == Variable.StringFormat.ASCII);
                                    if (cntCheck == 0) vTemp.rawValue = csresponse;
                                    break;
                            }
                            // Stops the pass at once. Variables after this one are not read, and
                            // changes already collected wait for the next pass.
                            if (cntCheck == WRONG_ADDRESS_CODE)
                            {
                                ErrMsg = "读取变量失败，标签拼写或地址错误: " + v.Name;
                                return false;
                            }
                        }
                        // Only a value that differs from the cached one is adopted, recorded for
                        // the event and queued for display.
                        if (!v.Equals(vTemp))
                        {
                            v.rawValue = vTemp.rawValue;
                            _arrChangedVariable.Add(v);
                            _dicVars[item.Key].Value = v.Value;
                            if (this.IsHandleCreated && _showTransContents)
                                BeginInvoke(new Action(() => _ShowVariableValue(v)));
                        }
                    }

                    // One grid refresh per pass that found changes, queued only when the grid is
                    // showing values.
                    if (this.IsHandleCreated && _showTransContents && _arrChangedVariable.Count > 0)
                        this.BeginInvoke(new Action(() => { if (srcgrid.Visible) srcgrid.Refresh(); }));

                    if (_arrChangedVariable.Count > 0)
                    {
                        // The array is a snapshot, so clearing the list before the event fires
                        // does not empty what handlers receive.
                        Variable[] arrVars = _arrChangedVariable.ToArray();
                        _arrChangedVariable.Clear();
                        if (OnDataChanged != null)
                            Task.Run(() => OnDataChanged(this, new DataChangedEventArgs(arrVars)));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 以MC3E帧读取变量表中所有变量的值
        /// </summary>
        private bool _extReadVariables()
        {
            lock (_dicVars)
            {
                foreach (KeyValuePair<string, Variable> item in _dicVars)
                {
                    Variable v = item.Value;
                    int cntCheck = 0;
                    Variable vTemp = new Variable(v);
                    // In simulation the pass returns before reading anything.
                    if (Simulate) return true;
                    try
                    {
                        switch (v.Type)
                        {
                            case Variable.DataType.Bit:
                                bool[] bitresponsedata;
                                cntCheck = m_extReadwriteManager.ReadBits(v.Device + v.StartAddr, (byte)v.Size, out bitresponsedata);
                                if (cntCheck == 0) vTemp.rawValue = bitresponsedata;
                                break;
                            case Variable.DataType.Int16:
                                short[] i16responsedata;
                                cntCheck = m_extReadwriteManager.ReadInt16s(v.Device + v.StartAddr, v.Size, out i16responsedata);
                                if (cntCheck == 0) vTemp.rawValue = i16responsedata;
                                break;
                            case Variable.DataType.UInt16:
                                ushort[] u16responsedata;
                                cntCheck = m_extReadwriteManager.ReadWords(v.Device + v.StartAddr, v.Size, out u16responsedata);
                                if (cntCheck == 0) vTemp.rawValue = u16responsedata;
                                break;
                            case Variable.DataType.Int32:
                                int[] i32responsedata;
                                cntCheck = m_extReadwriteManager.ReadInt32s(v.Device + v.StartAddr, v.Size, out i32responsedata);
                                if (cntCheck == 0) vTemp.rawValue = i32responsedata;
                                break;
                            case Variable.DataType.UInt32:
                                uint[] u32responsedata;
                                cntCheck = m_extReadwriteManager.ReadUInt32s(v.Device + v.StartAddr, v.Size, out u32responsedata);
                                if (cntCheck == 0) vTemp.rawValue = u32responsedata;
                                break;
                            case Variable.DataType.Float:
                                float[] foresponsedata;
                                cntCheck = m_extReadwriteManager.ReadFloats(v.Device + v.StartAddr, v.Size, out foresponsedata);
                                if (cntCheck == 0) vTemp.rawValue = foresponsedata;
                                break;
                            case Variable.DataType.Double:
                                double[] dbresponsedata;
                                cntCheck = m_extReadwriteManager.ReadDoubles(v.Device + v.StartAddr, v.Size, out dbresponsedata);
                                if (cntCheck == 0) vTemp.rawValue = dbresponsedata;
                                break;
                            case Variable.DataType.String:
                                string csresponse = "";
                                cntCheck = m_extReadwriteManager.ReadString(v.Device + v.StartAddr, v.Size, out csresponse, v.StringType == Variable.StringFormat.ASCII);
                                if (cntCheck == 0) vTemp.rawValue = csresponse;
                                break;
                        }
                        if (cntCheck == WRONG_ADDRESS_CODE)
                        {
                            ErrMsg = "读取变量失败，标签拼写或地址错误: " + v.Name;
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike the MC1E pass, an exception only sets ErrMsg for this variable,
                        // and the loop goes on to the next one.
                        ErrMsg = ex.Message;
                    }
                    if (!v.Equals(vTemp))
                    {
                        v.rawValue = vTemp.rawValue;
                        _arrChangedVariable.Add(v);
                        if (srcgrid.IsHandleCreated && _showTransContents)
                            BeginInvoke(new Action(() => _ShowVariableValue(v)));
                    }
                }
            }

            if (srcgrid.IsHandleCreated && _showTransContents && _arrChangedVariable.Count > 0)
            {
                this.BeginInvoke(new Action(() => { if (srcgrid.Visible) srcgrid.Refresh(); }));
            }
            // Raised on the work thread after the lock is released, so a slow handler delays the
            // next tick.
            if (_arrChangedVariable.Count > 0)
            {
                Variable[] arrVars = _arrChangedVariable.ToArray();
                _arrChangedVariable.Clear();
                OnDataChanged?.Invoke(this, new DataChangedEventArgs(arrVars));
                _arrChangedVariable.Clear();
            }
            return true;
        }

        /// <summary>
        /// 工作线程：写入等待写入的变量，并按扫描周期读取变量表
        /// </summary>
        private void _WorkThread()
        {
            // Ticks left until the next read pass. Write passes run on every tick that is
            // connected and not paused.
            int cnt = _cycleTime / _iThreadInterval;
            while (true)
            {
                if (_ctks_for_sock_state.Token.IsCancellationRequested)
                {
                    break;
                }
                // Sleeps before the first pass, so nothing is sent during the first 20 ms after
                // Start.
                Thread.Sleep(_iThreadInterval);
                // Paused ticks do not count down, so editing or a settings update also delays the
                // next read.
                if (_isEditingVariables || _controlUpdating)
                    continue;

                // No reconnect is tried here. The thread only idles until IsConnected is true
                // again; reconnecting is left to _CheckStateThread when AutoRecover is on.
                if (!Simulate && !IsConnected)
                {
                    continue;
                }
                if (_isEditingVariables)
                {
                    continue;
                }

                // The frame is checked every tick, so a protocol change applies to the next write
                // pass.
                if (m_mcFrame == McFrame.MC1E)
                    _ioWriteVariables();
                else
                    _extWriteVariables();

                // With the default 500 ms the read comes on the 25th counted tick. The real period
                // is longer by the time the passes themselves take.
                cnt--;
                if (cnt > 0)
                    continue;

                // CycleTime is read again here, so a new value applies from the following read.
                cnt = _cycleTime / _iThreadInterval;

                if (m_mcFrame == McFrame.MC1E)
                    _ioReadVariables();
                else
                    _extReadVariables();
            }

            // Lets the thread that cancelled this one, in Start, Stop or Dispose, continue.
            _aev_for_thread_exit.Set();
        }

        /// <summary>
        /// 发送命令并等待PLC的响应
        /// </summary>
        internal byte[] SendAndWaitResponse(byte[] command)
        {
            // Cleared before sending so a signal left over from an earlier reply cannot satisfy
            // this wait.
            _eventChangeDataArrived.Reset();
            // The client must exist, which holds only after Start has created it.
            _tcpClient.Send(command);
            if (_enableLog)
            {
                string tmpstr = "  发送： " + vmPubVarFuncs.BytesToHexString(command, false);
                AddLog(tmpstr);
            }

            byte[] response = new byte[0];
            // On a timeout the caller gets an empty array, and ErrMsg records the missing reply.
            if (!_eventChangeDataArrived.WaitOne(WaitTime))
            {
                ErrMsg = "没有收到命令回应";
                return response;
            }

            // Returns whatever the receive callback stored last. The array is not copied, so the
            // caller holds the same reference.
            lock (_syncResponse)
            {
                response = _btsResponse;
            }
            return response;
        }

        #region 缩小还原按钮

        private void vmMelsecClient_Resize(object sender, EventArgs e)
        {
            // Keeps the collapse button 14 px from the right edge after any resize.
            Rectangle rect = tabControl.GetTabRect(0);
            _rectCollapseAndScaleUp = new Rectangle(this.Width - 14, rect.Top + (rect.Height - 10) / 2, 10, 10);
        }

        private void vmMelsecClient_MouseClick(object sender, MouseEventArgs e)
        {
            // Toggles only when the click falls inside the button square.
            if (_rectCollapseAndScaleUp.Contains(e.Location))
                this.Collapse = !this.Collapse;
        }

        private void vmMelsecClient_MouseMove(object sender, MouseEventArgs e)
        {
            _ptMouseCurPosition = e.Location;
            // Redraws only the button area so the hover colour follows the mouse.
            this.Invalidate(_rectCollapseAndScaleUp, true);
        }

        private void vmMelsecClient_Paint(object sender, PaintEventArgs e)
        {
            if (_rectCollapseAndScaleUp.Contains(_ptMouseCurPosition))
            {
                // Green means hovered and goldenrod means not. Expanded draws the full 10 x 10
                // square, and collapsed shrinks it by 3 px top and bottom into a 10 x 4 bar.
                if (this._changeHeight == 0)
                    e.Graphics.FillRectangle(Brushes.Green, _rectCollapseAndScaleUp);
                else
                {
                    Rectangle rc = _rectCollapseAndScaleUp;
                    rc.Inflate(0, -3);
                    e.Graphics.FillRectangle(Brushes.Green, rc);
                }
            }
            else
            {
                if (this._changeHeight == 0)
                    e.Graphics.FillRectangle(Brushes.DarkGoldenrod, _rectCollapseAndScaleUp);
                else
                {
                    Rectangle rc = _rectCollapseAndScaleUp;
                    rc.Inflate(0, -3);
                    e.Graphics.FillRectangle(Brushes.DarkGoldenrod, rc);
                }
            }
        }

        public static void TruncateChildTextAccordingToControlWidth(
            ToolStripStatusLabel child,
            Control parent,
            bool appendEllipsis)
        {
            // Runs only when the label is wider than the control. For example, a 300 px label in a
            // 264 px control gives a ratio of about 1.136, so 60 characters become 60 / (1.1 x
            // 1.136) = 48, minus 3 = 45, plus the "..." suffix.
            if (child.Size.Width > parent.Size.Width)
            {
                decimal ratioToModify = (decimal)child.Size.Width / (decimal)parent.Size.Width;
                int modifiedLength = (int)(child.Text.Length / (1.1M * ratioToModify));
                if (appendEllipsis) modifiedLength -= 3;
                // The floor keeps Substring from failing when the ratio is large or the text very
                // short.
                if (modifiedLength < 0) modifiedLength = 0;
                child.Text = child.Text.Substring(0, modifiedLength);
                if (appendEllipsis) child.Text += "...";
            }
        }
        #endregion

        private void txtValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the value box performs the same write as the Write button.
            if (e.KeyCode == Keys.Return)
            {
                btnWrite_Click(sender, e);
            }
        }

        private void splitContainer1_Panel1_Paint(object sender, PaintEventArgs e)
        {
            // Draws ">>" inside the 8 x 8 box: each chevron runs from the top and bottom corners
            // to the middle of the left side, and the second is shifted 4 px right. It turns blue
            // when hovered.
            Rectangle rect = _rectExpandInfo;
            Pen pen = null;
            if (_rectExpandInfo.Contains(_ptMouseCurPosition))
                pen = Pens.Blue;
            else
                pen = Pens.Goldenrod;

            Point start = rect.Location;
            Point end = new Point(rect.Left, rect.Bottom);
            Point meet = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);

            e.Graphics.DrawLine(pen, start, meet);
            e.Graphics.DrawLine(pen, end, meet);

            start.Offset(rect.Width / 2, 0);
            end.Offset(rect.Width / 2, 0);
            meet.Offset(rect.Width / 2, 0);

            e.Graphics.DrawLine(pen, start, meet);
            e.Graphics.DrawLine(pen, end, meet);
        }

        private void splitContainer1_Panel1_MouseClick(object sender, MouseEventArgs e)
        {
            // Floats the grid in a window placed just right of this control, twice its width and
            // as tall as it, raised 40 px on screen.
            if (_rectExpandInfo.Contains(e.Location))
            {
                Rectangle rc = new Rectangle(Point.Empty, this.Size);
                rc = new Rectangle(rc.Right, rc.Top, rc.Width * 2, rc.Height);
                rc = this.RectangleToScreen(rc);
                _tooltip.MakeFloatable(rc.Left, rc.Top - 40, rc.Width, rc.Height);
            }
        }

        private void splitContainer1_Panel1_MouseMove(object sender, MouseEventArgs e)
        {
            _ptMouseCurPosition = e.Location;
            splitContainer1.Panel1.Invalidate(_rectExpandInfo, true);
        }

        private void splitContainer1_Panel1_MouseLeave(object sender, EventArgs e)
        {
            // A point outside every hot spot, so the chevrons return to their idle colour.
            _ptMouseCurPosition = new Point(-1, -1);
            splitContainer1.Panel1.Invalidate(_rectExpandInfo, true);
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // On the Test tab with no active cell, the focus goes to the first variable's name
            // cell.
            if (tabControl.SelectedIndex == 1 && srcgrid.Selection.ActivePosition.Row == -1)
            {
                SourceGrid.Position position = new SourceGrid.Position(1, 1);
                srcgrid.Selection.Focus(position, true);
            }
        }

        /// <summary>
        /// Like the other channel notifications, this runs on the library's thread and reaches the
        /// log only through BeginInvoke. Before the handle exists it is dropped.
        /// </summary>
        private void _OnSocketNullOrNotConnected(TcpChannel sender, TcpChannelNotifyEventArgs e)
        {
            string msg = sender.RemoteEP.ToString() + " socket null or not connected";
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => AddLog(msg)));
        }

        private void _OnProcessingThreadException(TcpChannel tcpChannelSender, TcpChannelNotifyEventArgs e)
        {
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => OutputNotification("Processing thread exception", tcpChannelSender, e)));
        }

        /// <summary>
        /// 连接尝试的通知
        /// </summary>
        private void _connectedAttemptClientSideEventNotification(TcpChannel tcpClientSender, TcpChannelNotifyEventArgs e)
        {
            if (this.IsHandleCreated)
                this.BeginInvoke(new Action(() => OutputNotification("Connection attempt", tcpClientSender, e)));
        }

        /// <summary>
        /// Marks the link as down in the UI and logs a timeout. The client and the work thread are
        /// left to Stop or the check thread.
        /// </summary>
        private void ClientSide_NoDataRead(TcpChannel tcpClientSender, TcpChannelNotifyEventArgs e)
        {
            if (this.IsHandleCreated)
            {
                BeginInvoke(new Action(() =>
                {
                    btnConnect.Text = "连接";
                    tpTest.Invalidate();
                    OutputNotification("Connection timeout", tcpClientSender, e);
                }));
            }
        }

        /// <summary>
        /// 处理资源的释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Stop ends the work thread and closes the client. The check thread is then cancelled
            // and awaited before the components are disposed.
            if (disposing)
            {
                Stop();

                if (_tdCheckState != null && _tdCheckState.IsAlive)
                {
                    _ctks_for_check_state.Cancel();
                    _aev_for_thread_exit.WaitOne();
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tpSettings = new System.Windows.Forms.TabPage();
            this.grpConnection = new System.Windows.Forms.GroupBox();
            this.chkAutoRecover = new System.Windows.Forms.CheckBox();
            this.txtIpAddr = new System.Windows.Forms.TextBox();
            this.txtPortNum = new System.Windows.Forms.TextBox();
            this.lblIpAddr = new System.Windows.Forms.Label();
            this.lblPortNum = new System.Windows.Forms.Label();
            this.grpLog = new System.Windows.Forms.GroupBox();
            this.chkEnableLog = new System.Windows.Forms.CheckBox();
            this.txtMaxLogShownLines = new System.Windows.Forms.TextBox();
            this.lblMaxLogShownLines = new System.Windows.Forms.Label();
            this.txtLogFilePath = new System.Windows.Forms.TextBox();
            this.lblLogFilePath = new System.Windows.Forms.Label();
            this.chkSaveToLogFile = new System.Windows.Forms.CheckBox();
            this.grpPlc = new System.Windows.Forms.GroupBox();
            this.comFrameType = new System.Windows.Forms.ComboBox();
            this.lblFrameType = new System.Windows.Forms.Label();
            this.btnEditVariables = new System.Windows.Forms.Button();
            this.txCycleTime = new System.Windows.Forms.TextBox();
            this.lblCycleTime = new System.Windows.Forms.Label();
            this.tpTest = new System.Windows.Forms.TabPage();
            this.btnWrite = new System.Windows.Forms.Button();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.btnConnect = new System.Windows.Forms.Button();
            this.chkShowComm = new System.Windows.Forms.CheckBox();
            this.chkDisplayInHex = new System.Windows.Forms.CheckBox();
            this.picIoState = new System.Windows.Forms.PictureBox();
            this.chkContinuousPing = new System.Windows.Forms.CheckBox();
            this.btnPing = new System.Windows.Forms.Button();
            this.srcgrid = new SourceGrid.Grid();
            this.tpLog = new System.Windows.Forms.TabPage();
            this.btnOpenLogFile = new System.Windows.Forms.Button();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.tpAbout = new System.Windows.Forms.TabPage();
            this.lblEdition = new System.Windows.Forms.Label();
            this.btnActivate = new System.Windows.Forms.Button();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lnkWebsite = new System.Windows.Forms.LinkLabel();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.lblVersionInfo = new System.Windows.Forms.Label();
            this.lblProductName = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblSpring = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.dlgOpenLogFile = new System.Windows.Forms.OpenFileDialog();
            this.IdleTimer = new System.Windows.Forms.Timer(this.components);
            this.tabControl.SuspendLayout();
            this.tpSettings.SuspendLayout();
            this.grpConnection.SuspendLayout();
            this.grpLog.SuspendLayout();
            this.grpPlc.SuspendLayout();
            this.tpTest.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picIoState)).BeginInit();
            this.tpLog.SuspendLayout();
            this.tpAbout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tpSettings);
            this.tabControl.Controls.Add(this.tpTest);
            this.tabControl.Controls.Add(this.tpLog);
            this.tabControl.Controls.Add(this.tpAbout);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(264, 381);
            this.tabControl.TabIndex = 1;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tpSettings
            // 
            this.tpSettings.Controls.Add(this.grpConnection);
            this.tpSettings.Controls.Add(this.grpLog);
            this.tpSettings.Controls.Add(this.grpPlc);
            this.tpSettings.Location = new System.Drawing.Point(4, 22);
            this.tpSettings.Name = "tpSettings";
            this.tpSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tpSettings.Size = new System.Drawing.Size(256, 355);
            this.tpSettings.TabIndex = 0;
            this.tpSettings.Text = "设置";
            this.tpSettings.UseVisualStyleBackColor = true;
            // 
            // grpConnection
            // 
            this.grpConnection.Controls.Add(this.chkAutoRecover);
            this.grpConnection.Controls.Add(this.txtIpAddr);
            this.grpConnection.Controls.Add(this.txtPortNum);
            this.grpConnection.Controls.Add(this.lblIpAddr);
            this.grpConnection.Controls.Add(this.lblPortNum);
            this.grpConnection.Location = new System.Drawing.Point(19, 5);
            this.grpConnection.Name = "grpConnection";
            this.grpConnection.Size = new System.Drawing.Size(217, 112);
            this.grpConnection.TabIndex = 13;
            this.grpConnection.TabStop = false;
            this.grpConnection.Text = "连接";
            // 
            // chkAutoRecover
            // 
            this.chkAutoRecover.AutoSize = true;
            this.chkAutoRecover.Location = new System.Drawing.Point(63, 83);
            this.chkAutoRecover.Name = "chkAutoRecover";
            this.chkAutoRecover.Size = new System.Drawing.Size(96, 16);
            this.chkAutoRecover.TabIndex = 13;
            this.chkAutoRecover.Text = "自动恢复连接";
            this.chkAutoRecover.UseVisualStyleBackColor = true;
            this.chkAutoRecover.CheckedChanged += new System.EventHandler(this.chkAutoRecover_CheckedChanged);
            // 
            // txtIpAddr
            // 
            this.txtIpAddr.Location = new System.Drawing.Point(87, 21);
            this.txtIpAddr.Name = "txtIpAddr";
            this.txtIpAddr.Size = new System.Drawing.Size(111, 21);
            this.txtIpAddr.TabIndex = 2;
            this.txtIpAddr.Text = "192.168.127.10";
            this.txtIpAddr.TextChanged += new System.EventHandler(this.txtIpAddr_TextChanged);
            // 
            // txtPortNum
            // 
            this.txtPortNum.Location = new System.Drawing.Point(87, 49);
            this.txtPortNum.Name = "txtPortNum";
            this.txtPortNum.Size = new System.Drawing.Size(111, 21);
            this.txtPortNum.TabIndex = 3;
            this.txtPortNum.Text = "6666";
            this.txtPortNum.TextChanged += new System.EventHandler(this.txtPortNum_TextChanged);
            // 
            // lblIpAddr
            // 
            this.lblIpAddr.AutoSize = true;
            this.lblIpAddr.Location = new System.Drawing.Point(37, 26);
            this.lblIpAddr.Name = "lblIpAddr";
            this.lblIpAddr.Size = new System.Drawing.Size(41, 12);
            this.lblIpAddr.TabIndex = 4;
            this.lblIpAddr.Text = "IP地址";
            // 
            // lblPortNum
            // 
            this.lblPortNum.AutoSize = true;
            this.lblPortNum.Location = new System.Drawing.Point(37, 54);
            this.lblPortNum.Name = "lblPortNum";
            this.lblPortNum.Size = new System.Drawing.Size(41, 12);
            this.lblPortNum.TabIndex = 5;
            this.lblPortNum.Text = "端口号";
            // 
            // grpLog
            // 
            this.grpLog.Controls.Add(this.chkEnableLog);
            this.grpLog.Controls.Add(this.txtMaxLogShownLines);
            this.grpLog.Controls.Add(this.lblMaxLogShownLines);
            this.grpLog.Controls.Add(this.txtLogFilePath);
            this.grpLog.Controls.Add(this.lblLogFilePath);
            this.grpLog.Controls.Add(this.chkSaveToLogFile);
            this.grpLog.Location = new System.Drawing.Point(18, 251);
            this.grpLog.Name = "grpLog";
            this.grpLog.Size = new System.Drawing.Size(217, 102);
            this.grpLog.TabIndex = 12;
            this.grpLog.TabStop = false;
            this.grpLog.Text = "日志";
            // 
            // chkEnableLog
            // 
            this.chkEnableLog.AutoSize = true;
            this.chkEnableLog.Location = new System.Drawing.Point(24, 20);
            this.chkEnableLog.Name = "chkEnableLog";
            this.chkEnableLog.Size = new System.Drawing.Size(72, 16);
            this.chkEnableLog.TabIndex = 16;
            this.chkEnableLog.Text = "启用日志";
            this.chkEnableLog.UseVisualStyleBackColor = true;
            this.chkEnableLog.CheckedChanged += new System.EventHandler(this.chkEnableLog_CheckedChanged);
            // 
            // txtMaxLogShownLines
            // 
            this.txtMaxLogShownLines.Location = new System.Drawing.Point(93, 72);
            this.txtMaxLogShownLines.Name = "txtMaxLogShownLines";
            this.txtMaxLogShownLines.Size = new System.Drawing.Size(48, 21);
            this.txtMaxLogShownLines.TabIndex = 15;
            this.txtMaxLogShownLines.Text = "30";
            this.txtMaxLogShownLines.TextChanged += new System.EventHandler(this.txtMaxLogShownLines_TextChanged);
            // 
            // lblMaxLogShownLines
            // 
            this.lblMaxLogShownLines.AutoSize = true;
            this.lblMaxLogShownLines.Location = new System.Drawing.Point(9, 76);
            this.lblMaxLogShownLines.Name = "lblMaxLogShownLines";
            this.lblMaxLogShownLines.Size = new System.Drawing.Size(77, 12);
            this.lblMaxLogShownLines.TabIndex = 14;
            this.lblMaxLogShownLines.Text = "最大显示行数";
            // 
            // txtLogFilePath
            // 
            this.txtLogFilePath.Location = new System.Drawing.Point(93, 43);
            this.txtLogFilePath.Name = "txtLogFilePath";
            this.txtLogFilePath.Size = new System.Drawing.Size(111, 21);
            this.txtLogFilePath.TabIndex = 13;
            this.txtLogFilePath.Text = @"D:\log";
            this.txtLogFilePath.TextChanged += new System.EventHandler(this.txtLogFilePath_TextChanged);
            // 
            // lblLogFilePath
            // 
            this.lblLogFilePath.AutoSize = true;
            this.lblLogFilePath.Location = new System.Drawing.Point(33, 46);
            this.lblLogFilePath.Name = "lblLogFilePath";
            this.lblLogFilePath.Size = new System.Drawing.Size(53, 12);
            this.lblLogFilePath.TabIndex = 5;
            this.lblLogFilePath.Text = "日志目录";
            // 
            // chkSaveToLogFile
            // 
            this.chkSaveToLogFile.AutoSize = true;
            this.chkSaveToLogFile.Location = new System.Drawing.Point(120, 20);
            this.chkSaveToLogFile.Name = "chkSaveToLogFile";
            this.chkSaveToLogFile.Size = new System.Drawing.Size(84, 16);
            this.chkSaveToLogFile.TabIndex = 2;
            this.chkSaveToLogFile.Text = "保存到文件";
            this.chkSaveToLogFile.UseVisualStyleBackColor = true;
            this.chkSaveToLogFile.CheckedChanged += new System.EventHandler(this.chkSaveToLogFile_CheckedChanged);
            // 
            // grpPlc
            // 
            this.grpPlc.Controls.Add(this.comFrameType);
            this.grpPlc.Controls.Add(this.lblFrameType);
            this.grpPlc.Controls.Add(this.btnEditVariables);
            this.grpPlc.Controls.Add(this.txCycleTime);
            this.grpPlc.Controls.Add(this.lblCycleTime);
            this.grpPlc.Location = new System.Drawing.Point(19, 126);
            this.grpPlc.Name = "grpPlc";
            this.grpPlc.Size = new System.Drawing.Size(217, 113);
            this.grpPlc.TabIndex = 11;
            this.grpPlc.TabStop = false;
            this.grpPlc.Text = "PLC";
            // 
            // comFrameType
            // 
            this.comFrameType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comFrameType.FormattingEnabled = true;
            this.comFrameType.Items.AddRange(new object[] {
            "MC1E帧",
            "MC3E帧",
            "MC4E帧"});
            this.comFrameType.Location = new System.Drawing.Point(106, 18);
            this.comFrameType.Name = "comFrameType";
            this.comFrameType.Size = new System.Drawing.Size(82, 20);
            this.comFrameType.TabIndex = 17;
            this.comFrameType.SelectedIndexChanged += new System.EventHandler(this.comFrameType_SelectedIndexChanged);
            // 
            // lblFrameType
            // 
            this.lblFrameType.AutoSize = true;
            this.lblFrameType.Location = new System.Drawing.Point(41, 22);
            this.lblFrameType.Name = "lblFrameType";
            this.lblFrameType.Size = new System.Drawing.Size(53, 12);
            this.lblFrameType.TabIndex = 16;
            this.lblFrameType.Text = "通讯协议";
            // 
            // btnEditVariables
            // 
            this.btnEditVariables.Location = new System.Drawing.Point(20, 80);
            this.btnEditVariables.Name = "btnEditVariables";
            this.btnEditVariables.Size = new System.Drawing.Size(170, 23);
            this.btnEditVariables.TabIndex = 15;
            this.btnEditVariables.Text = "编辑变量表";
            this.toolTip1.SetToolTip(this.btnEditVariables, "编辑需要读写的PLC变量");
            this.btnEditVariables.UseVisualStyleBackColor = true;
            this.btnEditVariables.Click += new System.EventHandler(this.btnEditVariables_Click);
            // 
            // txCycleTime
            // 
            this.txCycleTime.Location = new System.Drawing.Point(119, 49);
            this.txCycleTime.Name = "txCycleTime";
            this.txCycleTime.Size = new System.Drawing.Size(71, 21);
            this.txCycleTime.TabIndex = 13;
            this.txCycleTime.Text = "500";
            this.txCycleTime.TextChanged += new System.EventHandler(this.txCycleTime_TextChanged);
            // 
            // lblCycleTime
            // 
            this.lblCycleTime.AutoSize = true;
            this.lblCycleTime.Location = new System.Drawing.Point(24, 54);
            this.lblCycleTime.Name = "lblCycleTime";
            this.lblCycleTime.Size = new System.Drawing.Size(89, 12);
            this.lblCycleTime.TabIndex = 14;
            this.lblCycleTime.Text = "扫描周期(ms)";
            this.toolTip1.SetToolTip(this.lblCycleTime, "轮询PLC数据的时间间隔");
            // 
            // tpTest
            // 
            this.tpTest.Controls.Add(this.btnWrite);
            this.tpTest.Controls.Add(this.txtValue);
            this.tpTest.Controls.Add(this.splitContainer1);
            this.tpTest.Location = new System.Drawing.Point(4, 22);
            this.tpTest.Name = "tpTest";
            this.tpTest.Padding = new System.Windows.Forms.Padding(3);
            this.tpTest.Size = new System.Drawing.Size(256, 355);
            this.tpTest.TabIndex = 1;
            this.tpTest.Text = "测试";
            this.tpTest.UseVisualStyleBackColor = true;
            this.picIoState.Paint += new System.Windows.Forms.PaintEventHandler(this.picIoState_Paint);
            // 
            // btnWrite
            // 
            this.btnWrite.Location = new System.Drawing.Point(199, 327);
            this.btnWrite.Name = "btnWrite";
            this.btnWrite.Size = new System.Drawing.Size(49, 23);
            this.btnWrite.TabIndex = 30;
            this.btnWrite.Text = "写入";
            this.btnWrite.UseVisualStyleBackColor = true;
            this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
            // 
            // txtValue
            // 
            this.txtValue.AcceptsReturn = true;
            this.txtValue.Location = new System.Drawing.Point(9, 327);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(181, 21);
            this.txtValue.TabIndex = 29;
            this.txtValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtValue_KeyDown);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.btnConnect);
            this.splitContainer1.Panel1.Controls.Add(this.chkShowComm);
            this.splitContainer1.Panel1.Controls.Add(this.chkDisplayInHex);
            this.splitContainer1.Panel1.Controls.Add(this.picIoState);
            this.splitContainer1.Panel1.Controls.Add(this.chkContinuousPing);
            this.splitContainer1.Panel1.Controls.Add(this.btnPing);
            this.splitContainer1.Panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitContainer1_Panel1_Paint);
            this.splitContainer1.Panel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_Panel1_MouseClick);
            this.splitContainer1.Panel1.MouseLeave += new System.EventHandler(this.splitContainer1_Panel1_MouseLeave);
            this.splitContainer1.Panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.splitContainer1_Panel1_MouseMove);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.srcgrid);
            this.splitContainer1.Size = new System.Drawing.Size(250, 317);
            this.splitContainer1.SplitterDistance = 73;
            this.splitContainer1.TabIndex = 28;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(6, 10);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(75, 23);
            this.btnConnect.TabIndex = 3;
            this.btnConnect.Text = "连接";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // chkShowComm
            // 
            this.chkShowComm.AutoSize = true;
            this.chkShowComm.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkShowComm.Location = new System.Drawing.Point(145, 8);
            this.chkShowComm.Name = "chkShowComm";
            this.chkShowComm.Size = new System.Drawing.Size(96, 16);
            this.chkShowComm.TabIndex = 27;
            this.chkShowComm.Text = "显示收发内容";
            this.chkShowComm.UseVisualStyleBackColor = true;
            this.chkShowComm.CheckedChanged += new System.EventHandler(this.chkShowComm_CheckedChanged);
            // 
            // chkDisplayInHex
            // 
            this.chkDisplayInHex.AutoSize = true;
            this.chkDisplayInHex.Location = new System.Drawing.Point(145, 29);
            this.chkDisplayInHex.Name = "chkDisplayInHex";
            this.chkDisplayInHex.Size = new System.Drawing.Size(84, 16);
            this.chkDisplayInHex.TabIndex = 6;
            this.chkDisplayInHex.Text = "16进制显示";
            this.chkDisplayInHex.UseVisualStyleBackColor = true;
            this.chkDisplayInHex.CheckedChanged += new System.EventHandler(this.chkDisplayInHex_CheckedChanged);
            // 
            // picIoState
            // 
            this.picIoState.Location = new System.Drawing.Point(87, 12);
            this.picIoState.Name = "picIoState";
            this.picIoState.Size = new System.Drawing.Size(20, 20);
            this.picIoState.TabIndex = 12;
            this.picIoState.TabStop = false;
            // 
            // chkContinuousPing
            // 
            this.chkContinuousPing.AutoSize = true;
            this.chkContinuousPing.Location = new System.Drawing.Point(145, 50);
            this.chkContinuousPing.Name = "chkContinuousPing";
            this.chkContinuousPing.Size = new System.Drawing.Size(72, 16);
            this.chkContinuousPing.TabIndex = 16;
            this.chkContinuousPing.Text = "连续Ping";
            this.chkContinuousPing.UseVisualStyleBackColor = true;
            this.chkContinuousPing.CheckedChanged += new System.EventHandler(this.chkContinuousPing_CheckedChanged);
            // 
            // btnPing
            // 
            this.btnPing.Location = new System.Drawing.Point(6, 39);
            this.btnPing.Name = "btnPing";
            this.btnPing.Size = new System.Drawing.Size(75, 23);
            this.btnPing.TabIndex = 14;
            this.btnPing.Text = "Ping";
            this.btnPing.UseVisualStyleBackColor = true;
            this.btnPing.Click += new System.EventHandler(this.btnPing_Click);
            // 
            // srcgrid
            // 
            this.srcgrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.srcgrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.srcgrid.EnableSort = true;
            this.srcgrid.Location = new System.Drawing.Point(0, 0);
            this.srcgrid.Name = "srcgrid";
            this.srcgrid.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.srcgrid.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.srcgrid.Size = new System.Drawing.Size(250, 240);
            this.srcgrid.TabIndex = 19;
            this.srcgrid.TabStop = true;
            this.srcgrid.ToolTipText = "";
            // 
            // tpLog
            // 
            this.tpLog.Controls.Add(this.btnOpenLogFile);
            this.tpLog.Controls.Add(this.btnClearLog);
            this.tpLog.Controls.Add(this.lstLog);
            this.tpLog.Location = new System.Drawing.Point(4, 22);
            this.tpLog.Name = "tpLog";
            this.tpLog.Size = new System.Drawing.Size(256, 355);
            this.tpLog.TabIndex = 2;
            this.tpLog.Text = "日志";
            this.tpLog.UseVisualStyleBackColor = true;
            // 
            // btnOpenLogFile
            // 
            this.btnOpenLogFile.Location = new System.Drawing.Point(3, 334);
            this.btnOpenLogFile.Name = "btnOpenLogFile";
            this.btnOpenLogFile.Size = new System.Drawing.Size(92, 23);
            this.btnOpenLogFile.TabIndex = 3;
            this.btnOpenLogFile.Text = "打开日志文件";
            this.btnOpenLogFile.UseVisualStyleBackColor = true;
            this.btnOpenLogFile.Click += new System.EventHandler(this.btnOpenLogFile_Click);
            // 
            // btnClearLog
            // 
            this.btnClearLog.Location = new System.Drawing.Point(173, 332);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(75, 23);
            this.btnClearLog.TabIndex = 2;
            this.btnClearLog.Text = "清除";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // lstLog
            // 
            this.lstLog.FormattingEnabled = true;
            this.lstLog.HorizontalScrollbar = true;
            this.lstLog.ItemHeight = 12;
            this.lstLog.Location = new System.Drawing.Point(0, 2);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(255, 328);
            this.lstLog.TabIndex = 1;
            // 
            // tpAbout
            // 
            this.tpAbout.Controls.Add(this.lblEdition);
            this.tpAbout.Controls.Add(this.btnActivate);
            this.tpAbout.Controls.Add(this.picLogo);
            this.tpAbout.Controls.Add(this.lblTitle);
            this.tpAbout.Controls.Add(this.lnkWebsite);
            this.tpAbout.Controls.Add(this.lblCopyright);
            this.tpAbout.Controls.Add(this.lblVersionInfo);
            this.tpAbout.Controls.Add(this.lblProductName);
            this.tpAbout.Location = new System.Drawing.Point(4, 22);
            this.tpAbout.Name = "tpAbout";
            this.tpAbout.Padding = new System.Windows.Forms.Padding(3);
            this.tpAbout.Size = new System.Drawing.Size(256, 355);
            this.tpAbout.TabIndex = 3;
            this.tpAbout.Text = "关于";
            this.tpAbout.UseVisualStyleBackColor = true;
            // 
            // lblEdition
            // 
            this.lblEdition.AutoSize = true;
            this.lblEdition.Font = new System.Drawing.Font("微软雅黑", 16F);
            this.lblEdition.Location = new System.Drawing.Point(51, 68);
            this.lblEdition.Name = "lblEdition";
            this.lblEdition.Size = new System.Drawing.Size(164, 22);
            this.lblEdition.TabIndex = 14;
            this.lblEdition.Text = "MC协议通讯控件";
            // 
            // btnActivate
            // 
            this.btnActivate.Location = new System.Drawing.Point(161, 292);
            this.btnActivate.Name = "btnActivate";
            this.btnActivate.Size = new System.Drawing.Size(75, 23);
            this.btnActivate.TabIndex = 13;
            this.btnActivate.Text = "激活软件";
            this.btnActivate.UseVisualStyleBackColor = true;
            this.btnActivate.Click += new System.EventHandler(this.btnActivate_Click);
            // 
            // picLogo
            // 
            this.picLogo.Image = OBDAFEN.MitsubishiPlc.Properties.Resources.Logo;
            this.picLogo.Location = new System.Drawing.Point(23, 132);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(50, 45);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picLogo.TabIndex = 10;
            this.picLogo.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("微软雅黑", 18F);
            this.lblTitle.Location = new System.Drawing.Point(12, 42);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(238, 24);
            this.lblTitle.TabIndex = 8;
            this.lblTitle.Text = "三菱PLC以太网通讯";
            // 
            // lnkWebsite
            // 
            this.lnkWebsite.AutoSize = true;
            this.lnkWebsite.Location = new System.Drawing.Point(63, 249);
            this.lnkWebsite.Name = "lnkWebsite";
            this.lnkWebsite.Size = new System.Drawing.Size(125, 12);
            this.lnkWebsite.TabIndex = 7;
            this.lnkWebsite.TabStop = true;
            this.lnkWebsite.Text = "www.plc-vendor.example";
            this.lnkWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWebsite_LinkClicked);
            // 
            // lblCopyright
            // 
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Location = new System.Drawing.Point(55, 221);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(149, 12);
            this.lblCopyright.TabIndex = 6;
            this.lblCopyright.Text = "版权所有 保留所有权利";
            // 
            // lblVersionInfo
            // 
            this.lblVersionInfo.AutoSize = true;
            this.lblVersionInfo.Location = new System.Drawing.Point(105, 166);
            this.lblVersionInfo.Name = "lblVersionInfo";
            this.lblVersionInfo.Size = new System.Drawing.Size(83, 12);
            this.lblVersionInfo.TabIndex = 5;
            this.lblVersionInfo.Text = "Version";
            // 
            // lblProductName
            // 
            this.lblProductName.AutoSize = true;
            this.lblProductName.Font = new System.Drawing.Font("微软雅黑", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblProductName.Location = new System.Drawing.Point(82, 135);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Size = new System.Drawing.Size(154, 24);
            this.lblProductName.TabIndex = 4;
            this.lblProductName.Text = "工业通讯组件";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblSpring,
            this.lblStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 381);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(264, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblSpring
            // 
            this.lblSpring.Name = "lblSpring";
            this.lblSpring.Size = new System.Drawing.Size(0, 17);
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lblStatus.ForeColor = System.Drawing.Color.Red;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(32, 17);
            this.lblStatus.Text = "状态：";
            // 
            // dlgOpenLogFile
            // 
            this.dlgOpenLogFile.Filter = "文本文件|*.txt";
            // 
            // IdleTimer
            // 
            this.IdleTimer.Interval = 1000;
            this.IdleTimer.Tick += new System.EventHandler(this.IdleTimer_Tick);
            // 
            // vmMelsecClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.statusStrip1);
            this.Name = "vmMelsecClient";
            this.Size = new System.Drawing.Size(264, 403);
            this.Load += new System.EventHandler(this.vmMelsecClient_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.vmMelsecClient_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.vmMelsecClient_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.vmMelsecClient_MouseMove);
            this.Resize += new System.EventHandler(this.vmMelsecClient_Resize);
            this.tabControl.ResumeLayout(false);
            this.tpSettings.ResumeLayout(false);
            this.grpConnection.ResumeLayout(false);
            this.grpConnection.PerformLayout();
            this.grpLog.ResumeLayout(false);
            this.grpLog.PerformLayout();
            this.grpPlc.ResumeLayout(false);
            this.grpPlc.PerformLayout();
            this.tpTest.ResumeLayout(false);
            this.tpTest.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picIoState)).EndInit();
            this.tpLog.ResumeLayout(false);
            this.tpAbout.ResumeLayout(false);
            this.tpAbout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tpSettings;
        private System.Windows.Forms.GroupBox grpConnection;
        private System.Windows.Forms.TextBox txtIpAddr;
        private System.Windows.Forms.TextBox txtPortNum;
        private System.Windows.Forms.Label lblIpAddr;
        private System.Windows.Forms.Label lblPortNum;
        private System.Windows.Forms.GroupBox grpLog;
        private System.Windows.Forms.TextBox txtMaxLogShownLines;
        private System.Windows.Forms.Label lblMaxLogShownLines;
        private System.Windows.Forms.TextBox txtLogFilePath;
        private System.Windows.Forms.Label lblLogFilePath;
        private System.Windows.Forms.CheckBox chkSaveToLogFile;
        private System.Windows.Forms.TabPage tpTest;
        private System.Windows.Forms.CheckBox chkContinuousPing;
        private System.Windows.Forms.Button btnPing;
        private System.Windows.Forms.PictureBox picIoState;
        private System.Windows.Forms.CheckBox chkDisplayInHex;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.TabPage tpLog;
        private System.Windows.Forms.Button btnOpenLogFile;
        private System.Windows.Forms.Button btnClearLog;
        private System.Windows.Forms.ListBox lstLog;
        private System.Windows.Forms.TabPage tpAbout;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.LinkLabel lnkWebsite;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.Label lblVersionInfo;
        private System.Windows.Forms.Label lblProductName;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.OpenFileDialog dlgOpenLogFile;
        private System.Windows.Forms.Timer IdleTimer;
        private System.Windows.Forms.ToolStripStatusLabel lblSpring;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.GroupBox grpPlc;
        private System.Windows.Forms.CheckBox chkShowComm;
        private System.Windows.Forms.CheckBox chkEnableLog;
        private System.Windows.Forms.CheckBox chkAutoRecover;
        private System.Windows.Forms.Button btnActivate;
        private System.Windows.Forms.Label lblEdition;
        private System.Windows.Forms.Button btnEditVariables;
        private System.Windows.Forms.TextBox txCycleTime;
        private System.Windows.Forms.Label lblCycleTime;
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary>
        /// Public so code outside the control can reach the variable grid directly.
        /// </summary>
        public SourceGrid.Grid srcgrid;
        private System.Windows.Forms.ComboBox comFrameType;
        private System.Windows.Forms.Label lblFrameType;
        private System.Windows.Forms.Button btnWrite;
        private System.Windows.Forms.TextBox txtValue;

        /// <summary>
        /// Event delegate whose sender is typed as this control, used by OnDataChanged.
        /// </summary>
        public delegate void vmPlcEventHandler<TEventArgs>(
            vmMelsecClient sender, TEventArgs e) where TEventArgs : EventArgs;

        public delegate void TcpIpEventHandler<TEventArgs>(
            vmMelsecClient sender, TEventArgs e) where TEventArgs : EventArgs;
    }
}
