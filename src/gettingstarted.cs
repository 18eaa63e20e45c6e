/*
 * Shows fixed help text with a single button that is both AcceptButton and CancelButton. Enter,
 * Escape and a click on the button all close the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FixXMLLogsScan
{
	/// <summary>
	/// Walks through what the main window offers. Shown on the first run and by "Show Getting Started".
	/// </summary>
	public class gettingstarted : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblSteps;
		private System.Windows.Forms.Button btnClose;

		public gettingstarted()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblSteps = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblSteps
			// 
			this.lblSteps.Location = new System.Drawing.Point(8, 8);
			this.lblSteps.Name = "lblSteps";
			this.lblSteps.Size = new System.Drawing.Size(440, 184);
			this.lblSteps.TabIndex = 0;
			this.lblSteps.Text = "ScanXMLLogs removes the control characters that make Messenger XML logs unreadable.\r\n\r\n" +
				"1. XML log folder: press Change to choose the folder in which Messenger writes its XML logs.\r\n\r\n" +
				"2. Scan All Logs cleans every log already in that folder.\r\n\r\n" +
				"3. Start watches the folder and cleans new and renamed logs as they appear; Stop ends the watch.\r\n\r\n" +
				"4. Startup Options: Auto Start begins watching when ScanXMLLogs is run; Auto Hide starts it hidden in the tray.\r\n\r\n" +
				"5. The tray icon\'s menu has Show (or double-click the icon), Start and Exit. Minimising hides the window to the tray.";
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Location = new System.Drawing.Point(376, 200);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 24);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "&Close";
			// 
			// gettingstarted
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(456, 232);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lblSteps);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "gettingstarted";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Getting Started";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
