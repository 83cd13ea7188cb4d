/*
 * Runs a swept level measurement over a serial port and plots it as a line chart. The constructor
 * loads name=value settings into the controls, copies the control values into fields, starts a
 * background serial thread and queues the first sweep through SetPoints. SetPoints fixes the
 * frequency range, resets the chart and the read position, and hands a command to the worker
 * through workerString and workerWork. The worker sends that command and appends incoming bytes to
 * a ring buffer, which timer1_Tick drains on the UI thread, two bytes per point. Chart clicks and
 * wheel turns change center or span and sweep again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;

namespace SA
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadSettingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveSettingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.NumericUpDown centerFreqBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button SingleSweep;
		private System.Windows.Forms.Button ContinousSweep;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
		private System.Windows.Forms.Timer timer1;
		private System.IO.Ports.SerialPort serialPort;

		private System.ComponentModel.IContainer components;

		private SerialPortSelector SerialPortBox;
		private About AboutBox;
		private System.Windows.Forms.ComboBox mPointsBox;
		private Logger LoggerBox;

		private System.Windows.Forms.Label label4;
		/// <summary>
		/// Index of the next chart point that timer1_Tick fills; SetPoints resets it to 0, and
		/// filling stops once it reaches mPoints.
		/// </summary>
		private volatile int measurement;
		private volatile int mPoints;
		private volatile int timerTick;
		private int mSubSteps;
		/// <summary>
		/// Spacing in Hz between chart points, set by SetPoints as (stop - start) / (mPoints - 1).
		/// </summary>
		private double mBucketStepF;

		private int sweepType, speed;

		/// <summary>
		/// Hard limits that SetPoints clamps the sweep start and stop to, set to 0 Hz and 20 MHz in
		/// the constructor.
		/// </summary>
		private long minFreq, maxFreq;
		private long centerFreq, span;
		private double dragFreq;

		private long firstIF, secondIF, thirdIF;
		private long oldFirstIF, oldSecondIF, oldThirdIF;

		private int firstLO,
		secondLO,
		thirdLO,
		RX;

		private int maxLevel, minLevel;

		/// <summary>
		/// ps receives the raw 16-bit reading of each point in timer1_Tick, so mPoints must stay at
		/// or below psmax (50).
		/// </summary>
		private int[] ps, /*old points */
		psForced,
		psl,
		psr,
		wobblestep,
		bandwidth, averagingOptions;
		private int subtract;


		// max # points supported, cannot be changed without changing the code
		private int psmax, psmaxForced;
		private string attenuation;

		private double perdB = 32,  //default value, not relevant for the tinySA
		zerodB = -128;

		private double cursorX;
		private double savedCursorX;
		private int savedCursorIndex;

		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewLogToolStripMenuItem;
		private volatile int continous = 0;
		private volatile int blockCenterUpdate;
		private string measurementText = "";

		// data receive buffer
		private volatile int b_r = 0;
		/// <summary>
		/// Write index of the ring buffer, advanced only by the serial thread; b_r is moved only on
		/// the UI thread, so the unread byte count is (b_w - b_r + length) % length.
		/// </summary>
		private volatile int b_w = 0;
		private byte[] buffer = new byte[128 * 1024];

		private System.Windows.Forms.Timer timer2;
		private int logging = 0;
		private int averaging = 0;
		private int precharge = 1;
		private int precharging = 0;
		private int averageStep = 0;
		private long averageStepShift = 10 * 1000;

		private System.Threading.Thread SerialThread;
		private System.Threading.ThreadStart SerialThreadDelegate;
		/// <summary>
		/// workerString and workerWork form the handoff to Serial_Worker: the string is set first,
		/// then workerWork = 1, and the worker clears the flag after sending.
		/// </summary>
		private volatile string workerString;
		private volatile int workerWork;
		private string CommandLine;
		private string StartUpPath;
		private string CurrentUserDataPath;

		System.Windows.Forms.ToolTip tooltip;

		System.ValueType prevPosition;

        private string lastReply;
        private Label label5;
        private ComboBox averageBox;
        private Label label6;
        private Label label7;
        private NumericUpDown firstIFBox;
        private NumericUpDown secondIFBox;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ComboBox thirdLOBox;
        private ComboBox secondLOBox;
        private Label label10;
        private ComboBox firstLOBox;
        private Label label9;
        private NumericUpDown thirdIFBox;
        private Label label8;
        private Label label11;
        private ComboBox sweepBox;
        private NumericUpDown speedBox;
        private Label label12;
        private Label label13;
        private TextBox maxLevelBox;
        private TextBox minLevelBox;
        private Label label14;
        private Label label16;
        private TextBox zerodBBox;
        private TextBox perdBBox;
        private Label label15;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private CheckBox spurBox;
        private ContextMenuStrip pointMenu;
        private ToolStripMenuItem pointMenuLeft;
        private ToolStripMenuItem pointMenuCenter;
        private ToolStripMenuItem pointMenuRight;
        private ToolStripMenuItem pointMenuZoomIn;
        private ToolStripMenuItem pointMenuZoomOut;
        private ToolStripMenuItem pointMenuZoomSelected;
        private Label label17;
        private ComboBox MarkersBox;
        private ComboBox sigGen2LOBox;
        private Label label20;
        private NumericUpDown sigGen2Box;
        private ComboBox sigGen1LOBox;
        private Label label19;
        private NumericUpDown sigGen1Box;
        private ComboBox trackingLOBox;
        private Label label18;
        private NumericUpDown trackingBox;
        private CheckBox thirdLOCheck;
        private CheckBox secondLOCheck;
        private CheckBox firstLOCheck;
        private Label label21;
        private ComboBox spurNoiseBox;
        private TextBox spacingBox;
        private TextBox RBox;
        private ComboBox cpBox;
        private ComboBox levelBox;
        private ToolStripMenuItem measureToolStripMenuItem;
        private ToolStripMenuItem iIP3ToolStripMenuItem;
        private ToolStripMenuItem minMaxToolStripMenuItem;
        private ToolStripMenuItem distortionToolStripMenuItem;
        private Label label28;
        private ComboBox attenuatorBox;
        private ComboBox thirdTimesBox;
        private ComboBox secondTimesBox;
        private Label label29;
        private ComboBox firstTimesBox;
        private GroupBox groupBox1;
        private NumericUpDown LOCorrection345;
        private NumericUpDown LOCorrection2;
        private NumericUpDown LOCorrection1;
        private NumericUpDown LOCorrection0;
        private Label label33;
        private Label label32;
        private Label label31;
        private Label label30;
        private CheckBox logScaleBox;
        private ToolStripMenuItem storageToolStripMenuItem;
        private ToolStripMenuItem storeToolStripMenuItem;
        private ToolStripMenuItem recallToolStripMenuItem;
        private ToolStripMenuItem subtractToolStripMenuItem;
        private ComboBox rbwBox;
        private TextBox actResBox;
        private Label label37;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveStoredToolStripMenuItem;
        private ToolStripMenuItem normalizeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private CheckBox directCheck;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem pointMenuAddMarker;
        private ToolStripMenuItem pointMenuAddMarker2;
        private ToolStripMenuItem pointMenuDeleteMarkers;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem loadToolStripMenuItem;
        private ToolStripMenuItem loadStoredToolStripMenuItem;
        private Label label40;
        private TextBox logBox;
        private CheckBox loggingOnBox;
        private Button autoAttenuate;
        private Label label43;
        private ComboBox RXBox;
        private CheckBox peakBox;
        private TextBox peakDeltaBox;
        private TextBox peakWidthBox;
        private Label label45;
        private Label label44;
        private ToolStripMenuItem deltaFrequencyMarkersToolStripMenuItem;
        private ToolStripMenuItem deltaLevelMarkersToolStripMenuItem;
        private TabPage tabPage3;
        private PictureBox captureBox;
        private Button saveCaptureButton;
        private Button captureButton;
        private Label label34;
        private ComboBox modeBox;
        private GroupBox groupBox2;
        private Label label27;
        private Label label26;
        private Label label25;
        private Label label24;
        private Label label23;
        private Label label22;
        private NumericUpDown spanFreqBox;
        private Form myForm;

		/// <summary>
		/// Builds the form, loads settings and starts the serial thread; every step sits in one
		/// try, so the first exception skips all later setup.
		/// </summary>
		public Form1(string[] args)
		{
			try
			{
				StartUpPath = Directory.GetCurrentDirectory();
				// Per-user folder under APPDATA, created if missing, that holds the default
				// settings file __SAlast.cfg.
				CurrentUserDataPath = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Pelvalor\\SpectrumAnalyzer";
				if (Directory.Exists(CurrentUserDataPath) == false) Directory.CreateDirectory(CurrentUserDataPath);
				// An optional first argument names a settings file to load in place of the
				// default.
				if (args.Length > 0) CommandLine = args[0]; else CommandLine = "";

				InitializeComponent();

				minFreq = 0 * 1000; // minimum frequency 0 KHz
				maxFreq = 20 * 1000 * 1000;  // maximum frequency 20 MHz
				// Index 0 of rbwBox is the "Auto" entry.
				rbwBox.SelectedIndex = 0;

				// read configuration

				OpenFileDialog fd = new OpenFileDialog();
				// The dialog is never shown; it only carries the file name to ReadConfiguration.
				if (CommandLine.Length > 0) fd.FileName = CommandLine;
				else fd.FileName = CurrentUserDataPath+ "\\__SAlast.cfg";
				// This runs before the values below are read from the controls, so fields such as
				// firstIF, firstLO, speed and attenuation take the loaded values.
				ReadConfiguration(fd);

				blockCenterUpdate = 0;
				measurementText = "";
				continous = 0;
				// Convert.ToInt32 throws on non-numeric text, such as a bad value from the
				// settings file, which lands in the catch below.
				mPoints = Convert.ToInt32(mPointsBox.Text);
				timerTick = 0;
				mSubSteps = 1;
				mBucketStepF = 0;
				firstIF = (long)firstIFBox.Value;
				oldFirstIF = 0;
				secondIF = (long)secondIFBox.Value;
				oldSecondIF = 0;
				thirdIF = (long)thirdIFBox.Value;
				oldThirdIF = 0;
				averaging = 0;
				precharge = 1;
				precharging = 0;
				averageStep = 0;
				averageStepShift = 10 * 1000;
				sweepType = sweepBox.SelectedIndex;
				firstLO = Convert.ToInt32(firstLOBox.Text);
				secondLO = Convert.ToInt32(secondLOBox.Text);
				thirdLO = Convert.ToInt32(thirdLOBox.Text);
				speed = Convert.ToInt32(speedBox.Text);
				RX = Convert.ToInt32(RXBox.Text);
				maxLevel = Convert.ToInt32(maxLevelBox.Text);
				minLevel = Convert.ToInt32(minLevelBox.Text);
				perdB = 32;
				zerodB = -128;
				logging = 0;

				//create background thread
				SerialThreadDelegate = new System.Threading.ThreadStart(Serial_Worker);
				// IsBackground lets the process exit while the endless worker loop is still
				// running.
				SerialThread = new System.Threading.Thread(SerialThreadDelegate);
				SerialThread.IsBackground = true;
				SerialThread.Name = "Serial Thread";
				workerWork = 0;
				// The worker starts before the point arrays exist. workerWork is set to 0 first,
				// so the worker starts with no pending job.
				SerialThread.Start();
				dragFreq = -1;

				// Buffers for 50 points, matching the largest entry in mPointsBox; -1 marks a
				// point with no reading yet.
				psmax = 50;
				ps = new int[psmax];
				psl = new int[psmax];
				psr = new int[psmax];
                wobblestep = new int[16] { 0, 1, -1, 2, -2, 3, -3, 4, -4, 5, -5, 6, -6, 7, -7, 8 };
                bandwidth = new int[16] { 0, 3000, 10000, 30000, 100000, 300000, 600000, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
				averagingOptions = new int[16] { 0, -1, -2, 2, 4, 8, 16, 32, 0, 0, 0, 0, 0, 0, 0, 0 };

                // The attenuator text is placed verbatim as the last word of the sweep command.
                attenuation = attenuatorBox.Text;
				subtract = 0;

				//init array
				for (int i = 0; i < psmax; i++)
				{
					ps[i] = -1;
					psl[i] = -1;
					psr[i] = -1;
				}

				// Turns off the WinForms check that throws when controls are touched from a thread
				// other than the one that created them.
				Control.CheckForIllegalCrossThreadCalls = false;
				// Queues the first sweep; the worker sends it as soon as the serial port is open,
				// which here only happens if the settings file has a port line.
				SetPoints();
				precharge = 1;

                // Wheel events go to the same handler as clicks; a nonzero Delta marks them as
                // wheel turns.
                chart1.MouseWheel += new MouseEventHandler(chart1_MouseDown);

                tooltip = new ToolTip();
			}
			catch (Exception exception)
			{
				// Any setup failure, not only a port error, is shown here, and the form still
				// opens with whatever state was reached.
				MessageBox.Show(exception.ToString(), "Open port Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// timer1 and serialPort were created with this.components, so disposing it stops the
			// timer and releases the port.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Creates the chart with one area and one line series, which SetPoints and timer1_Tick
		/// reach as index [0], and the entry controls whose Name values ReadConfiguration matches
		/// against; timer1 ticks every 50 ms once the message loop runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.chart1 = new Chart();
			this.timer1 = new Timer(this.components);
			this.serialPort = new System.IO.Ports.SerialPort(this.components);
			this.label1 = new Label();
			this.centerFreqBox = new NumericUpDown();
			this.label2 = new Label();
			this.spanFreqBox = new NumericUpDown();
			this.label3 = new Label();
			this.mPointsBox = new ComboBox();
			this.label4 = new Label();
			this.rbwBox = new ComboBox();
			this.label5 = new Label();
			this.attenuatorBox = new ComboBox();
			this.label6 = new Label();
			this.maxLevelBox = new TextBox();
			this.label7 = new Label();
			this.minLevelBox = new TextBox();
			this.label8 = new Label();
			this.firstIFBox = new NumericUpDown();
			this.secondIFBox = new NumericUpDown();
			this.thirdIFBox = new NumericUpDown();
			this.label9 = new Label();
			this.firstLOBox = new ComboBox();
			this.secondLOBox = new ComboBox();
			this.thirdLOBox = new ComboBox();
			this.label10 = new Label();
			this.RXBox = new ComboBox();
			this.label11 = new Label();
			this.speedBox = new NumericUpDown();
			this.label12 = new Label();
			this.sweepBox = new ComboBox();
			this.SuspendLayout();
			this.chart1.ChartAreas.Add(new ChartArea());
			this.chart1.Series.Add(new Series());
			this.chart1.Series[0].ChartType = SeriesChartType.Line;
			this.chart1.Name = "chart1";
			this.chart1.Size = new Size(600, 470);
			this.chart1.MouseDown += new MouseEventHandler(this.chart1_MouseDown);
			this.timer1.Interval = 50;
			this.timer1.Enabled = true;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			this.label1.Location = new Point(606, 12);
			this.label1.Name = "label1";
			this.label1.Text = "Center (Hz)";
			this.centerFreqBox.Location = new Point(706, 12);
			this.centerFreqBox.Name = "centerFreqBox";
			this.centerFreqBox.Maximum = 20000000;
			this.centerFreqBox.Increment = 100000;
			this.centerFreqBox.Value = 10000000;
			this.label2.Location = new Point(606, 40);
			this.label2.Name = "label2";
			this.label2.Text = "Span (Hz)";
			this.spanFreqBox.Location = new Point(706, 40);
			this.spanFreqBox.Name = "spanFreqBox";
			this.spanFreqBox.Minimum = 1000;
			this.spanFreqBox.Maximum = 20000000;
			this.spanFreqBox.Increment = 100000;
			this.spanFreqBox.Value = 20000000;
			this.label3.Location = new Point(606, 68);
			this.label3.Name = "label3";
			this.label3.Text = "Points";
			this.mPointsBox.Location = new Point(706, 68);
			this.mPointsBox.Name = "mPointsBox";
			this.mPointsBox.Items.AddRange(new object[] { "10", "20", "30", "40", "50" });
			this.mPointsBox.Text = "50";
			this.label4.Location = new Point(606, 96);
			this.label4.Name = "label4";
			this.label4.Text = "RBW";
			this.rbwBox.Location = new Point(706, 96);
			this.rbwBox.Name = "rbwBox";
			this.rbwBox.Items.AddRange(new object[] { "Auto", "3 kHz", "10 kHz", "30 kHz", "100 kHz", "300 kHz", "600 kHz" });
			this.label5.Location = new Point(606, 124);
			this.label5.Name = "label5";
			this.label5.Text = "Attenuator (dB)";
			this.attenuatorBox.Location = new Point(706, 124);
			this.attenuatorBox.Name = "attenuatorBox";
			this.attenuatorBox.Items.AddRange(new object[] { "0", "10", "20", "30" });
			this.attenuatorBox.Text = "0";
			this.label6.Location = new Point(606, 152);
			this.label6.Name = "label6";
			this.label6.Text = "Max level (dBm)";
			this.maxLevelBox.Location = new Point(706, 152);
			this.maxLevelBox.Name = "maxLevelBox";
			this.maxLevelBox.Text = "0";
			this.label7.Location = new Point(606, 180);
			this.label7.Name = "label7";
			this.label7.Text = "Min level (dBm)";
			this.minLevelBox.Location = new Point(706, 180);
			this.minLevelBox.Name = "minLevelBox";
			this.minLevelBox.Text = "-120";
			this.label8.Location = new Point(606, 208);
			this.label8.Name = "label8";
			this.label8.Text = "IF 1, 2, 3 (Hz)";
			this.firstIFBox.Location = new Point(706, 208);
			this.firstIFBox.Name = "firstIFBox";
			this.firstIFBox.Size = new Size(80, 20);
			this.firstIFBox.Maximum = 1000000000;
			this.secondIFBox.Location = new Point(791, 208);
			this.secondIFBox.Name = "secondIFBox";
			this.secondIFBox.Size = new Size(80, 20);
			this.secondIFBox.Maximum = 1000000000;
			this.thirdIFBox.Location = new Point(876, 208);
			this.thirdIFBox.Name = "thirdIFBox";
			this.thirdIFBox.Size = new Size(80, 20);
			this.thirdIFBox.Maximum = 1000000000;
			this.label9.Location = new Point(606, 236);
			this.label9.Name = "label9";
			this.label9.Text = "LO 1, 2, 3";
			this.firstLOBox.Location = new Point(706, 236);
			this.firstLOBox.Name = "firstLOBox";
			this.firstLOBox.Size = new Size(80, 21);
			this.firstLOBox.Text = "0";
			this.secondLOBox.Location = new Point(791, 236);
			this.secondLOBox.Name = "secondLOBox";
			this.secondLOBox.Size = new Size(80, 21);
			this.secondLOBox.Text = "0";
			this.thirdLOBox.Location = new Point(876, 236);
			this.thirdLOBox.Name = "thirdLOBox";
			this.thirdLOBox.Size = new Size(80, 21);
			this.thirdLOBox.Text = "0";
			this.label10.Location = new Point(606, 264);
			this.label10.Name = "label10";
			this.label10.Text = "RX";
			this.RXBox.Location = new Point(706, 264);
			this.RXBox.Name = "RXBox";
			this.RXBox.Text = "0";
			this.label11.Location = new Point(606, 292);
			this.label11.Name = "label11";
			this.label11.Text = "Speed";
			this.speedBox.Location = new Point(706, 292);
			this.speedBox.Name = "speedBox";
			this.speedBox.Value = 1;
			this.label12.Location = new Point(606, 320);
			this.label12.Name = "label12";
			this.label12.Text = "Sweep";
			this.sweepBox.Location = new Point(706, 320);
			this.sweepBox.Name = "sweepBox";
			this.ClientSize = new Size(964, 470);
			this.Controls.Add(this.chart1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.centerFreqBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.spanFreqBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mPointsBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.rbwBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.attenuatorBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.maxLevelBox);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.minLevelBox);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.firstIFBox);
			this.Controls.Add(this.secondIFBox);
			this.Controls.Add(this.thirdIFBox);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.firstLOBox);
			this.Controls.Add(this.secondLOBox);
			this.Controls.Add(this.thirdLOBox);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.RXBox);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.speedBox);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.sweepBox);
			this.Name = "Form1";
			this.Text = "SA";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Reads name=value lines: port opens the serial port, any other name sets the control of that Name.
		/// </summary>
		private void ReadConfiguration(OpenFileDialog fd)
		{
			// A missing file leaves every control at its designer default.
			if (!File.Exists(fd.FileName)) return;
			foreach (string line in File.ReadAllLines(fd.FileName))
			{
				int eq = line.IndexOf('=');
				if (eq < 0) continue;
				// Only the first '=' splits, so a value may itself contain '='; a line without '='
				// is skipped.
				string name = line.Substring(0, eq), value = line.Substring(eq + 1);
				if (name == "port")
				{
					serialPort.PortName = value;
					// Opening a port that is absent or busy throws out of ReadConfiguration and
					// into the constructor's catch.
					serialPort.Open();
					continue;
				}
				// Mono's NumericUpDown ignores Text, so it takes Value.
				foreach (Control c in Controls.Find(name, true))
				{
					// Find searches nested controls too, and every control with that name gets the
					// value; the NumericUpDown Value setter throws when the number is outside
					// Minimum..Maximum.
					if (c is NumericUpDown) ((NumericUpDown)c).Value = Convert.ToDecimal(value);
					else c.Text = value;
				}
			}
		}

		/// <summary>
		/// Lays mPoints points over center +/- span/2 on the chart and hands the sweep to the serial thread.
		/// </summary>
		private void SetPoints()
		{
			centerFreq = (long)centerFreqBox.Value;
			span = (long)spanFreqBox.Value;
			// The range is clipped to minFreq..maxFreq, e.g. center 2 MHz with span 20 MHz gives
			// start max(0, -8 MHz) = 0 and stop min(20 MHz, 12 MHz) = 12 MHz.
			long start = Math.Max(minFreq, centerFreq - span / 2);
			long stop = Math.Min(maxFreq, centerFreq + span / 2);
			// With the defaults (0 to 20 MHz, 50 points) the step is 20,000,000 / 49, about
			// 408,163 Hz.
			mBucketStepF = (double)(stop - start) / (mPoints - 1);
			ChartArea area = chart1.ChartAreas[0];
			area.AxisX.Minimum = start;
			area.AxisX.Maximum = stop;
			area.AxisY.Minimum = minLevel;
			area.AxisY.Maximum = maxLevel;
			Series series = chart1.Series[0];
			series.Points.Clear();
			// Each point starts at minLevel and is raised as readings arrive.
			for (int i = 0; i < mPoints; i++) series.Points.AddXY(start + i * mBucketStepF, minLevel);
			measurement = 0;
			// Skips any bytes still unread from an earlier sweep, so the next pair read belongs to
			// point 0 of this sweep.
			b_r = b_w;
			// Command format is "sweep <start> <stop> <points> <attenuation>" ending in a carriage
			// return, with frequencies in Hz.
			workerString = "sweep " + start + " " + stop + " " + mPoints + " " + attenuation + "\r";
			// Set after workerString so the worker never sends an older string when it sees the
			// flag.
			workerWork = 1;
		}

		/// <summary>
		/// The serial thread: sends the sweep it is handed and copies every received byte into buffer.
		/// </summary>
		private void Serial_Worker()
		{
			while (true)
			{
				if (serialPort.IsOpen)
				{
					// A sweep queued while the port is closed waits until the port opens.
					if (workerWork != 0)
					{
						serialPort.Write(workerString);
						workerWork = 0;
					}
					while (serialPort.BytesToRead > 0)
					{
						buffer[b_w] = (byte)serialPort.ReadByte();
						// The index wraps to 0 after 128 * 1024 bytes.
						b_w = (b_w + 1) % buffer.Length;
					}
				}
				// Sleeping 1 ms between polls keeps the loop from holding a core busy.
				System.Threading.Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Turns each two received bytes, low byte first, into the level of the next point.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			timerTick++;
			bool changed = false;
			// Drains whole two-byte pairs only; a lone trailing byte waits for its partner, and
			// bytes past the last point stay unread until SetPoints skips them.
			while ((b_w - b_r + buffer.Length) % buffer.Length >= 2 && measurement < mPoints)
			{
				// Low byte first, so bytes 0x00 0x08 give 2048.
				int raw = buffer[b_r] + 256 * buffer[(b_r + 1) % buffer.Length];
				ps[measurement] = raw;
				// Level = raw / perdB + zerodB; with 32 and -128, raw 2048 plots as 64 - 128 =
				// -64.
				chart1.Series[0].Points[measurement].SetValueY(raw / perdB + zerodB);
				b_r = (b_r + 2) % buffer.Length;
				measurement++;
				changed = true;
			}
			// Redraws only when at least one point changed in this tick.
			if (changed) chart1.Invalidate();
		}

		/// <summary>
		/// The wheel halves or doubles the span, a left press centers on the pointer; each sweeps again.
		/// </summary>
		private void chart1_MouseDown(object sender, MouseEventArgs e)
		{
			// Wheel forward halves the span down to 1000 Hz, e.g. 20 MHz to 10 MHz; backward
			// doubles it up to 20 MHz.
			if (e.Delta > 0) spanFreqBox.Value = Math.Max(spanFreqBox.Minimum, spanFreqBox.Value / 2);
			else if (e.Delta < 0) spanFreqBox.Value = Math.Min(spanFreqBox.Maximum, spanFreqBox.Value * 2);
			else if (e.Button == MouseButtons.Left)
			{
				// Converts the click's pixel column to a frequency on the current X axis, then
				// clamps it to the center box range.
				decimal f = (decimal)chart1.ChartAreas[0].AxisX.PixelPositionToValue(e.X);
				centerFreqBox.Value = Math.Max(centerFreqBox.Minimum, Math.Min(centerFreqBox.Maximum, f));
			}
			else return;
			// Button presses other than left, and wheel events with zero Delta, return above and
			// do not start a new sweep.
			SetPoints();
		}
    }
}
