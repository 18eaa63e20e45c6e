/*
 * Shows a fixed-size dialog that is filled from the current user's registry when it is built. The
 * folder can be typed or picked with a folder browser. btnOK carries DialogResult.OK, so the form
 * closes only after its Click handler has written the box back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Win32;

namespace FixXMLLogsScan
{
	/// <summary>
	/// Asks for the folder in which Messenger writes its XML logs. OK stores it in the registry
	/// value "path", where ScanXMLLogs reads it back; Cancel stores nothing.
	/// </summary>
	public class folderselect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblChoose;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;

		public folderselect()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// CreateSubKey opens the key and creates it if absent, so on a first run the ""
			// default leaves the box empty rather than null.
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			txtFolder.Text = (string)rk.GetValue("path","");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblChoose = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// lblChoose
			// 
			this.lblChoose.Location = new System.Drawing.Point(8, 8);
			this.lblChoose.Name = "lblChoose";
			this.lblChoose.Size = new System.Drawing.Size(440, 16);
			this.lblChoose.TabIndex = 0;
			this.lblChoose.Text = "Choose the folder in which Messenger writes its XML logs:";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(8, 32);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(360, 20);
			this.txtFolder.TabIndex = 1;
			this.txtFolder.Text = "";
			// 
			// btnBrowse
			// 
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBrowse.Location = new System.Drawing.Point(376, 30);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(72, 24);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "&Browse...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOK.Location = new System.Drawing.Point(296, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 24);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(376, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// folderselect
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(456, 96);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.lblChoose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "folderselect";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ScanXMLLogs - XML log folder";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// Seeding SelectedPath opens the browser at the typed folder; if the browser is
			// cancelled, the typed text stays.
			folderBrowserDialog1.SelectedPath = txtFolder.Text;
			if(folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
				txtFolder.Text = folderBrowserDialog1.SelectedPath;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs");
			// The text is stored as typed, with no check that the folder exists.
			rk.SetValue("path",txtFolder.Text);
		}
	}
}
