/*
 * A tray-resident Windows Forms tool that strips control characters from XML log files in a folder
 * whose path is kept in the current user's registry. Starting the scan creates a
 * FileSystemWatcher. Each new or renamed .xml file, and each file found by the full-folder scan,
 * gets its own thread running a checklogs pass. That pass cleans the file and reports back to the
 * form through Invoke. The load handler reads all persisted settings and may show the first-run
 * dialogs, start the watch or minimize to the tray, in that order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics; 

using Microsoft.Win32;

namespace FixXMLLogsScan
{
	/// <summary>
	/// Summary description for ScanXMLLogs.
	/// </summary>
	public class ScanXMLLogs : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button btnStartStop;
		private System.Windows.Forms.Button btnScanLogs;
		private System.Windows.Forms.Label lblFolder;
		private System.Windows.Forms.Button btnChangeFolder;
		private System.Windows.Forms.Label lblAbout;
		private System.Windows.Forms.Label lblAbout2;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenu conMenu;
		private System.Windows.Forms.MenuItem menuItem2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkAutoHide;
		private System.Windows.Forms.CheckBox chkAutoStart;

		/// <summary>
		/// Counts scans started this session, not scans finished; it is shown in lblScanNum.
		/// </summary>
		public int scannednum;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.GroupBox grpStats;
		private System.Windows.Forms.Label lblScanned;
		private System.Windows.Forms.Label lblModify;
		private System.Windows.Forms.Label lblScanNum;
		private System.Windows.Forms.Label lblModifyNum;

		private System.Windows.Forms.Label lblSpec;
		private System.Windows.Forms.LinkLabel llblJK;
		private System.Windows.Forms.Label lblXML;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.ToolTip toolTip1;
		/// <summary>
		/// Null until the first start; each start replaces it with a new watcher, and each stop
		/// disposes the current one.
		/// </summary>
		public System.IO.FileSystemWatcher watch;
		private System.Windows.Forms.LinkLabel llblGST;

		public ScanXMLLogs()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ScanXMLLogs));
			this.btnStartStop = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.btnScanLogs = new System.Windows.Forms.Button();
			this.lblFolder = new System.Windows.Forms.Label();
			this.btnChangeFolder = new System.Windows.Forms.Button();
			this.lblAbout = new System.Windows.Forms.Label();
			this.lblAbout2 = new System.Windows.Forms.Label();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.conMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.chkAutoHide = new System.Windows.Forms.CheckBox();
			this.chkAutoStart = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.grpStats = new System.Windows.Forms.GroupBox();
			this.lblModifyNum = new System.Windows.Forms.Label();
			this.lblScanNum = new System.Windows.Forms.Label();
			this.lblModify = new System.Windows.Forms.Label();
			this.lblScanned = new System.Windows.Forms.Label();
			this.lblSpec = new System.Windows.Forms.Label();
			this.llblJK = new System.Windows.Forms.LinkLabel();
			this.lblXML = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.llblGST = new System.Windows.Forms.LinkLabel();
			this.groupBox1.SuspendLayout();
			this.grpStats.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnStartStop
			// 
			this.btnStartStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnStartStop.Location = new System.Drawing.Point(8, 40);
			this.btnStartStop.Name = "btnStartStop";
			this.btnStartStop.Size = new System.Drawing.Size(104, 32);
			this.btnStartStop.TabIndex = 0;
			this.btnStartStop.Text = "&Start";
			this.toolTip1.SetToolTip(this.btnStartStop, "Starts or stops scanning the XML logs");
			this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
			// 
			// listBox1
			// 
			this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.listBox1.HorizontalScrollbar = true;
			this.listBox1.Location = new System.Drawing.Point(120, 40);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(736, 277);
			this.listBox1.TabIndex = 1;
			// 
			// btnScanLogs
			// 
			this.btnScanLogs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnScanLogs.Location = new System.Drawing.Point(8, 80);
			this.btnScanLogs.Name = "btnScanLogs";
			this.btnScanLogs.Size = new System.Drawing.Size(104, 32);
			this.btnScanLogs.TabIndex = 2;
			this.btnScanLogs.Text = "Scan All Logs";
			this.toolTip1.SetToolTip(this.btnScanLogs, "Scans all log files within the selected folder");
			this.btnScanLogs.Click += new System.EventHandler(this.btnScanLogs_Click);
			// 
			// lblFolder
			// 
			this.lblFolder.BackColor = System.Drawing.Color.Transparent;
			this.lblFolder.Location = new System.Drawing.Point(88, 16);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new System.Drawing.Size(712, 16);
			this.lblFolder.TabIndex = 3;
			// 
			// btnChangeFolder
			// 
			this.btnChangeFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnChangeFolder.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnChangeFolder.Location = new System.Drawing.Point(808, 8);
			this.btnChangeFolder.Name = "btnChangeFolder";
			this.btnChangeFolder.Size = new System.Drawing.Size(48, 24);
			this.btnChangeFolder.TabIndex = 4;
			this.btnChangeFolder.Text = "Change";
			this.toolTip1.SetToolTip(this.btnChangeFolder, "Changes the Messenger XML log folder");
			this.btnChangeFolder.Click += new System.EventHandler(this.btnChangeFolder_Click);
			// 
			// lblAbout
			// 
			this.lblAbout.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblAbout.Location = new System.Drawing.Point(16, 120);
			this.lblAbout.Name = "lblAbout";
			this.lblAbout.Size = new System.Drawing.Size(96, 24);
			this.lblAbout.TabIndex = 5;
			this.lblAbout.Text = "ScanXMLLogs 1.0a";
			// 
			// lblAbout2
			// 
			this.lblAbout2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblAbout2.Location = new System.Drawing.Point(8, 136);
			this.lblAbout2.Name = "lblAbout2";
			this.lblAbout2.Size = new System.Drawing.Size(40, 16);
			this.lblAbout2.TabIndex = 6;
			this.lblAbout2.Text = "© 2004";
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenu = this.conMenu;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "ScanXMLLogs";
			this.notifyIcon1.Visible = true;
			// 
			// conMenu
			// 
			this.conMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.menuItem2,
																					this.menuItem4,
																					this.menuItem1,
																					this.menuItem3});
			// 
			// menuItem2
			// 
			this.menuItem2.DefaultItem = true;
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "Show";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "Start";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "Exit";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// chkAutoHide
			// 
			this.chkAutoHide.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkAutoHide.Location = new System.Drawing.Point(8, 16);
			this.chkAutoHide.Name = "chkAutoHide";
			this.chkAutoHide.Size = new System.Drawing.Size(72, 16);
			this.chkAutoHide.TabIndex = 7;
			this.chkAutoHide.Text = "Auto Hide";
			this.toolTip1.SetToolTip(this.chkAutoHide, "Automatically hides ScanXMLLogs when the application is started.");
			this.chkAutoHide.CheckedChanged += new System.EventHandler(this.chkAutoHide_CheckedChanged);
			// 
			// chkAutoStart
			// 
			this.chkAutoStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkAutoStart.Location = new System.Drawing.Point(8, 32);
			this.chkAutoStart.Name = "chkAutoStart";
			this.chkAutoStart.Size = new System.Drawing.Size(72, 16);
			this.chkAutoStart.TabIndex = 8;
			this.chkAutoStart.Text = "Auto Start";
			this.toolTip1.SetToolTip(this.chkAutoStart, "Automatically begins scanning when ScanXMLLogs is run.");
			this.chkAutoStart.CheckedChanged += new System.EventHandler(this.chkAutoStart_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkAutoHide);
			this.groupBox1.Controls.Add(this.chkAutoStart);
			this.groupBox1.Location = new System.Drawing.Point(8, 200);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(104, 56);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Startup Options";
			// 
			// grpStats
			// 
			this.grpStats.Controls.Add(this.lblModifyNum);
			this.grpStats.Controls.Add(this.lblScanNum);
			this.grpStats.Controls.Add(this.lblModify);
			this.grpStats.Controls.Add(this.lblScanned);
			this.grpStats.Location = new System.Drawing.Point(8, 262);
			this.grpStats.Name = "grpStats";
			this.grpStats.Size = new System.Drawing.Size(104, 56);
			this.grpStats.TabIndex = 10;
			this.grpStats.TabStop = false;
			this.grpStats.Text = "Session Stats";
			// 
			// lblModifyNum
			// 
			this.lblModifyNum.Location = new System.Drawing.Point(56, 32);
			this.lblModifyNum.Name = "lblModifyNum";
			this.lblModifyNum.Size = new System.Drawing.Size(43, 16);
			this.lblModifyNum.TabIndex = 3;
			this.lblModifyNum.Text = "0";
			// 
			// lblScanNum
			// 
			this.lblScanNum.Location = new System.Drawing.Point(5, 32);
			this.lblScanNum.Name = "lblScanNum";
			this.lblScanNum.Size = new System.Drawing.Size(43, 16);
			this.lblScanNum.TabIndex = 2;
			this.lblScanNum.Text = "0";
			// 
			// lblModify
			// 
			this.lblModify.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblModify.Location = new System.Drawing.Point(58, 16);
			this.lblModify.Name = "lblModify";
			this.lblModify.Size = new System.Drawing.Size(40, 16);
			this.lblModify.TabIndex = 1;
			this.lblModify.Text = "Modified";
			// 
			// lblScanned
			// 
			this.lblScanned.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lblScanned.Location = new System.Drawing.Point(5, 16);
			this.lblScanned.Name = "lblScanned";
			this.lblScanned.Size = new System.Drawing.Size(48, 16);
			this.lblScanned.TabIndex = 0;
			this.lblScanned.Text = "Scanned";
			// 
			// lblSpec
			// 
			this.lblSpec.Location = new System.Drawing.Point(16, 152);
			this.lblSpec.Name = "lblSpec";
			this.lblSpec.Size = new System.Drawing.Size(96, 32);
			this.lblSpec.TabIndex = 11;
			this.lblSpec.Text = "Special thanks: helper1 and helper2";
			// 
			// llblJK
			// 
			this.llblJK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.llblJK.Location = new System.Drawing.Point(48, 136);
			this.llblJK.Name = "llblJK";
			this.llblJK.Size = new System.Drawing.Size(80, 16);
			this.llblJK.TabIndex = 12;
			this.llblJK.TabStop = true;
			this.llblJK.Text = "Pat Sample";
			this.llblJK.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblJK_LinkClicked);
			// 
			// lblXML
			// 
			this.lblXML.Location = new System.Drawing.Point(8, 16);
			this.lblXML.Name = "lblXML";
			this.lblXML.Size = new System.Drawing.Size(80, 16);
			this.lblXML.TabIndex = 13;
			this.lblXML.Text = "XML log folder:";
			// 
			// toolTip1
			// 
			this.toolTip1.ShowAlways = true;
			// 
			// llblGST
			// 
			this.llblGST.Location = new System.Drawing.Point(8, 184);
			this.llblGST.Name = "llblGST";
			this.llblGST.Size = new System.Drawing.Size(112, 16);
			this.llblGST.TabIndex = 14;
			this.llblGST.TabStop = true;
			this.llblGST.Text = "Show Getting Started";
			this.llblGST.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblGST_LinkClicked);
			// 
			// ScanXMLLogs
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(864, 326);
			this.Controls.Add(this.llblGST);
			this.Controls.Add(this.lblSpec);
			this.Controls.Add(this.grpStats);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lblAbout2);
			this.Controls.Add(this.btnChangeFolder);
			this.Controls.Add(this.lblFolder);
			this.Controls.Add(this.btnScanLogs);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.btnStartStop);
			this.Controls.Add(this.llblJK);
			this.Controls.Add(this.lblAbout);
			this.Controls.Add(this.lblXML);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ScanXMLLogs";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ScanXMLLogs";
			this.Load += new System.EventHandler(this.ScanXMLLogs_Load);
			this.groupBox1.ResumeLayout(false);
			this.grpStats.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// STAThread is required because the form uses dialogs and the tray icon.
			Application.Run(new ScanXMLLogs());
		}

		/// <summary>
		/// The button text is the only start/stop state: "&amp;Start" means idle and "S&amp;top"
		/// means watching. menuItem4 mirrors that text for the tray menu.
		/// </summary>
		private void btnStartStop_Click(object sender, System.EventArgs e)
		{
			
			if(btnStartStop.Text == "&Start") 
			{
				// If the folder is missing, the watch stays stopped and the button keeps "&Start".
				if(!Directory.Exists(lblFolder.Text))
				{
					MessageBox.Show(this,"The folder containing your logs has not yet been created.  As such, until this log has been created by Messenger, you cannot start the scan process.","ScanXMLLogs", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
				
		
					watch = new FileSystemWatcher();
					watch.Path = lblFolder.Text;
					// Events are raised on the form's thread, which owns listBox1.
					watch.SynchronizingObject = this;
				
					// Only file-name changes are watched, so creations and renames raise events,
					// while writes to an existing file's contents do not trigger a scan.
					watch.NotifyFilter = NotifyFilters.FileName;
					watch.Filter = "*.xml";
				
					watch.Renamed += new RenamedEventHandler(OnRenamed);
					watch.Created += new FileSystemEventHandler(OnCreated);
				
					watch.EnableRaisingEvents = true;

					btnStartStop.Text = "S&top";
					menuItem4.Text = "Stop";
				}
			} else if(btnStartStop.Text == "S&top") 
			{
					// Events are turned off before Dispose so no handler runs against a watcher
					// being torn down.
					watch.EnableRaisingEvents = false;
					watch.Dispose();

					btnStartStop.Text = "&Start";
					menuItem4.Text = "Start";
			}
		}

		/// <summary>
		/// Each rename gets a fresh scan on its own thread, counted in the same way as creations.
		/// </summary>
		private void OnRenamed(object source, RenamedEventArgs e)	
		{
					listBox1.Items.Add("["+System.DateTime.Now.Month.ToString()+"/"+System.DateTime.Now.Day.ToString()+" "+ System.DateTime.Now.ToLongTimeString() + "] Scanning: "+e.FullPath);
					checklogs cl = new checklogs(e.FullPath, this);
					// Each file gets its own thread, so a file still locked by its writer retries
					// without blocking the UI or other files.
					Thread t = new Thread(new ThreadStart(cl.checklogproc));
					t.Start();
					scannednum++;
					updatestats();

		}

		private void OnCreated(object source, FileSystemEventArgs e)	
		{

			if(e.ChangeType == WatcherChangeTypes.Created)
			{
				listBox1.Items.Add("["+System.DateTime.Now.Month.ToString()+"/"+System.DateTime.Now.Day.ToString()+" "+ System.DateTime.Now.ToLongTimeString() + "] Scanning new: "+e.FullPath);
				checklogs cl = new checklogs(e.FullPath, this);
				Thread t = new Thread(new ThreadStart(cl.checklogproc));
				t.Start();
				scannednum++;
				updatestats();
			}
		}

		/// <summary>
		/// Only the scanned count is refreshed here; the modified count is updated by
		/// checklogs.reportmodified.
		/// </summary>
		private void updatestats()
		{
			lblScanNum.Text = scannednum.ToString();
		}

		private void ScanXMLLogs_Resize(object sender, System.EventArgs e)
		{
			if(this.WindowState == FormWindowState.Minimized)
				Hide();
		}

		private void ScanXMLLogs_Load(object sender, System.EventArgs e)
		{
			// Setting ShowInTaskbar below recreates the window, and Mono then raises Load again
			// from inside this handler; a second pass would start and stop the AutoStart watch.
			this.Load -= new System.EventHandler(this.ScanXMLLogs_Load);
			// This is registered before the AutoHide step below, because that step minimizes the
			// window and relies on this handler to hide it.
			this.Resize += new EventHandler(ScanXMLLogs_Resize);
			notifyIcon1.DoubleClick += new EventHandler(notifyIcon1_DoubleClick);


			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			// An empty or missing path opens the folder dialog. The path is then read from the
			// registry again rather than from the dialog, and Cancel ends the process.
			if((string)rk.GetValue("path","") == "")
			{
				folderselect fs = new folderselect();
				if(fs.ShowDialog() == DialogResult.Cancel)
				{
					// The tray icon is hidden before Environment.Exit so it is not left behind
					// after the process ends.
					notifyIcon1.Visible = false;
					System.Environment.Exit(0);
				}
			}
			lblFolder.Text = (string)rk.GetValue("path");
			rk.Close();



			RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			if((string)rk2.GetValue("firsttime","") == "")
			{
				gettingstarted gs = new gettingstarted();
				gs.ShowDialog(this);
				gs.Dispose();

				// lblFolder is already set above, so a Yes scans the stored folder. "firsttime" is
				// written whatever the answer.
				if(MessageBox.Show(this,"This is the first time you have run ScanXMLLogs; would you like to scan and correct current logs for bad characters?" + Environment.NewLine + Environment.NewLine + "Note: You can have ScanXMLLogs scan and correct your current logs by pressing the 'Scan all logs' option in the main interface.","ScanXMLLogs", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					btnScanLogs_Click(sender,e);	
				}
				rk2.SetValue("firsttime","passed");
			}
			rk2.Close();

			RegistryKey rk4 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			if((string)rk4.GetValue("AutoHide","false") == "true")
			{
				// Setting Checked raises CheckedChanged, which writes "true" back to the registry
				// again.
				chkAutoHide.Checked = true;
				this.ShowInTaskbar = false;
				// The minimized state fires Resize, and the handler registered above then hides
				// the form to the tray.
				this.WindowState = FormWindowState.Minimized;
			}
			rk4.Close();

			RegistryKey rk5 = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			if((string)rk5.GetValue("AutoStart","false") == "true")
			{
				chkAutoStart.Checked = true;
				// With the button still reading "&Start", this call takes the start branch.
				btnStartStop_Click(sender,e);
			}
			rk5.Close();

			
			
		}

		private void btnScanLogs_Click(object sender, System.EventArgs e)
		{
			// A missing folder scans nothing, but the label is still refreshed.
			if(Directory.Exists(lblFolder.Text))
			{
				foreach(string s in Directory.GetFiles(lblFolder.Text,"*.xml"))
				{
					checklogs cl = new checklogs(s, this);
					Thread t = new Thread(new ThreadStart(cl.checklogproc));
					t.Start();
					scannednum++;
				}
			}

			lblScanNum.Text = scannednum.ToString();

		}

		private void btnChangeFolder_Click(object sender, System.EventArgs e)
		{
			folderselect fs = new folderselect();
			if(fs.ShowDialog() == DialogResult.OK)
			{
				// OpenSubKey is read-only here, since the path was just stored by the dialog.
				RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
				lblFolder.Text = rk.GetValue("path").ToString();
				rk.Close();

				// Calling the toggle twice stops the old watcher and starts a new one on the new
				// folder.
				if(btnStartStop.Text == "S&top")
				{
					btnStartStop_Click(sender,e);
					btnStartStop_Click(sender,e);
				}
			}
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			// The window is restored from the tray by reversing both parts of the hide: taskbar
			// visibility and window state.
			this.ShowInTaskbar = true;
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			notifyIcon1.Visible = false;
			Application.Exit();
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			btnStartStop_Click(sender,e);
		}

		/// <summary>
		/// The settings are stored as the strings "true" and "false", which Load compares against
		/// with a default of "false".
		/// </summary>
		private void chkAutoHide_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkAutoHide.Checked)
			{
				RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
				rk.SetValue("AutoHide","true");
				rk.Close();
			}
			else
			{
				RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
				rk.SetValue("AutoHide","false");
				rk.Close();
			}
		}

		private void chkAutoStart_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkAutoStart.Checked)
			{
				RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
				rk.SetValue("AutoStart","true");
				rk.Close();
			}
			else
			{
				RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
				rk.SetValue("AutoStart","false");
				rk.Close();
			}
		}

		private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
		{
			this.ShowInTaskbar = true;
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}

		private void llblJK_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Mono on Linux no longer hands a web address on to the desktop's opener, so
			// xdg-open is asked directly there.
			if(Environment.OSVersion.Platform == PlatformID.Unix)
				Process.Start("xdg-open", "http://www.patsample.example");
			else
				Process.Start("http://www.patsample.example");
		}

		private void llblGST_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			gettingstarted gs = new gettingstarted();
			gs.ShowDialog(this);	
		}

		/// <summary>
		/// Each instance holds one file path and the owning form, and is used by exactly one
		/// thread.
		/// </summary>
		private class checklogs
		{
			private string filename;
			private ScanXMLLogs form;
			public checklogs(string passedfilename, ScanXMLLogs passedform)
			{
				this.filename = passedfilename;
				this.form = passedform;
			}

			public void checklogproc()
			{
				bool done = false;
				do
				{
					try
					{
					// Any exception, such as the file still being held open by the program writing
					// it, leaves done false, so the whole read and clean pass is retried after a
					// pause until one attempt completes, the file is gone or the form is closed.
					StreamReader sr = File.OpenText(filename);
					string temp = sr.ReadToEnd();
					sr.Close();

					string origstr = temp;

						int i;
						for(i=0;i<9;i++) 
							temp = temp.Replace(Convert.ToString(Convert.ToChar(i)),string.Empty);
						for(i=11;i<13;i++)
							temp = temp.Replace(Convert.ToString(Convert.ToChar(i)),string.Empty);
						for(i=14;i<32;i++)
							temp = temp.Replace(Convert.ToString(Convert.ToChar(i)),string.Empty);

					// The file is rewritten only when something was removed, so unchanged files
					// are not written again.
					if(origstr != temp)
					{
						// File.CreateText truncates the file and writes UTF-8.
						StreamWriter sw = File.CreateText(filename);
						sw.Write(temp);
						sw.Close();

						// Invoke blocks this thread until the report runs. If the form has been
						// closed, Invoke throws, and the catch ends the loop through IsDisposed.
						form.Invoke(new MethodInvoker(reportmodified));
					}
					else
					{
						form.Invoke(new MethodInvoker(reportnotmodified));
					}
					done = true;
					}
					catch
					{
						// A deleted file or a closed form ends the retries. Otherwise the pass is
						// repeated every 100 ms.
						if(!File.Exists(filename) || form.IsDisposed)
							done = true;
						else
							Thread.Sleep(100);
					}
				}
				while (done != true);
			}

			// The reports run on the form's thread through Invoke: controls may only be touched
			// there, and one report at a time keeps the modified count right.
			private void reportmodified()
			{
				form.listBox1.Items.Add("["+System.DateTime.Now.Month.ToString()+"/"+System.DateTime.Now.Day.ToString()+" "+ System.DateTime.Now.ToLongTimeString() + "] Modified: "+filename);
				// Selecting the newest entry scrolls the list to it.
				form.listBox1.SetSelected(form.listBox1.Items.Count-1,true);
				// The modified count lives only in the label text, which starts at "0". It is
				// parsed, incremented and written back, so a label holding anything but an integer
				// would throw here.
				form.lblModifyNum.Text = Convert.ToString(Convert.ToInt32(form.lblModifyNum.Text)+1);
			}

			private void reportnotmodified()
			{
				form.listBox1.Items.Add("["+System.DateTime.Now.Month.ToString()+"/"+System.DateTime.Now.Day.ToString()+" "+ System.DateTime.Now.ToLongTimeString() + "] Not Modified: "+filename);
				form.listBox1.SetSelected(form.listBox1.Items.Count-1,true);
			}
		}
	}
}
