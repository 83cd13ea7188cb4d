using System;
using System.ComponentModel;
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
		/// These counters are volatile because the serial thread and the UI thread share them.
		/// </summary>
		private volatile int measurement;
		private volatile int mPoints;
		private volatile int timerTick;
		private int mSubSteps;
		private double mBucketStepF;

		private int sweepType, speed;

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
		private volatile int b_w = 0;
		/// <summary>
		/// 128 * 1024 = 131,072 bytes. b_r and b_w are read and write positions in this buffer.
		/// They are volatile because the serial thread and the UI thread both use them.
		/// </summary>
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

		public Form1(string[] args)
		{
			try
			{
				StartUpPath = Directory.GetCurrentDirectory();
				// The folder sits under the roaming APPDATA profile folder. It is created on first
				// start so that settings can be saved there.
				string Path = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Pelvalor\\SpectrumAnalyzer";
				CurrentUserDataPath = Path;
				if (Directory.Exists(Path) == false) Directory.CreateDirectory(CurrentUserDataPath);
				// Only the first argument is used, and any further arguments are ignored. With no
				// arguments the string is empty, not null, so its Length can be tested later.
				if (args.Length > 0) CommandLine = Convert.ToString(args[0]); else CommandLine = Convert.ToString("");

				InitializeComponent();

				minFreq = 0 * 1000; // minimum frequency 0 KHz
				// Both limits are in Hz, for example 20 * 1000 * 1000 = 20,000,000 Hz.
				maxFreq = 20 * 1000 * 1000;  // maximum frequency 20 MHz
				rbwBox.SelectedIndex = 0;

				// read configuration

				OpenFileDialog fd = new OpenFileDialog();
				// A settings file named on the command line takes precedence over the last saved
				// file in the user data folder.
				if (CommandLine.Length > 0) fd.FileName = CommandLine;
				else fd.FileName = CurrentUserDataPath+ "\\__SAlast.cfg";
				// This runs before the values below are read from the controls, so fields such as
				// firstIF, firstLO, speed and attenuation take the loaded values.
				ReadConfiguration(fd);

				blockCenterUpdate = 0;
				measurementText = "";
				continous = 0;
				// Convert.ToInt32 throws a FormatException when the box text is not a whole
				// number. That exception jumps to the catch below.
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
				// 1 * 10000 = 10,000, the same value as the field initializer.
				averageStepShift = 1 * 10000;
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
				SerialThread = new System.Threading.Thread(SerialThreadDelegate);
				// As a background thread, the serial worker does not keep the process alive once
				// the form closes.
				SerialThread.IsBackground = true;
				SerialThread.Name = "Serial Thread";
				workerWork = 0;
				// The worker starts before the point arrays and the configuration exist.
				// workerWork is set to 0 first, so the worker starts with no pending job.
				SerialThread.Start();
				dragFreq = -1;

				// psmax fixes the length of ps, psl and psr. Any index used with them must stay
				// below 50.
				psmax = 50;
				ps = new int[psmax];
				psl = new int[psmax];
				psr = new int[psmax];
                // The offsets alternate around zero, 0, 1, -1, 2, -2 and so on up to 8, so
                // successive steps move further out on both sides.
                wobblestep = new int[16] { 0, 1, -1, 2, -2, 3, -3, 4, -4, 5, -5, 6, -6, 7, -7, 8 };
                // Only indexes 1 to 6 hold non-zero values. Index 0 and indexes 7 to 15 are 0.
                bandwidth = new int[16] { 0, 3000, 10000, 30000, 100000, 300000, 600000, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
				// Index 0 and indexes 8 to 15 are 0. Indexes 1 and 2 hold negative values, unlike
				// the rest.
				averagingOptions = new int[16] { 0, -1, -2, 2, 4, 8, 16, 32, 0, 0, 0, 0, 0, 0, 0, 0 };

                attenuation = attenuatorBox.Text;
				subtract = 0;

				//init array
				for (int i = 0; i < psmax; i++)
				{
					ps[i] = -1;
					psl[i] = -1;
					psr[i] = -1;
				}

				// This turns off the Windows Forms check that throws when a control is used from a
				// thread other than the one that created it. The serial worker thread can
				// therefore read and write controls without raising an exception.
				Control.CheckForIllegalCrossThreadCalls = false;
				SetPoints();
				// precharge is set back to 1 after SetPoints, whatever value that call leaves
				// behind.
				precharge = 1;

                // Wheel events are routed to the same handler as mouse presses. That handler
                // receives the wheel movement in the event's Delta.
                chart1.MouseWheel += new MouseEventHandler(chart1_MouseDown);

                tooltip = new ToolTip();
			}
			catch (Exception exception)
			{
				// Any exception in the constructor ends up here under the same "Open port Error"
				// title, whatever its cause. The rest of the initialisation is skipped, so later
				// fields such as the point arrays may still be null.
				MessageBox.Show(exception.ToString(), "Open port Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Components are disposed only on an explicit Dispose, not when called from a
			// finalizer.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
    }
}
