/*
 * Drives the ScanXMLLogs main window through xUnit tests on a real message loop, each test with a
 * fresh temp folder and registry values that skip the first-run prompts and the auto options. Find
 * and Field reach controls and private fields by name. WhenOpen answers modal dialogs from
 * Application.Idle and has to be registered before the action that opens them. Pump and WaitFor
 * poll while processing messages, because scan results land on the form's thread. Dispose stops a
 * running watch, disposes the form and deletes every folder made by NewFolder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FixXMLLogsScan;
using Microsoft.Win32;
using Xunit;

public class ScanXMLLogsTests : IDisposable
{
	/// <summary>
	/// Dirty mixes NUL, backspace, vertical tab, form feed and other control characters with tab,
	/// LF and CR; Cleaned keeps only tab, LF and CR.
	/// </summary>
	const string Dirty = "<Log>a\0b\bc\vd\fe\u000ef\u001fg\th\ni\rj</Log>";
	const string Cleaned = "<Log>abcdefg\th\ni\rj</Log>";

	// Opened afresh each time: under Mono, closing one key orphans every open key of that name.
	RegistryKey rk { get { return Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pat Sample\ScanXMLLogs"); } }
	/// <summary>
	/// Every folder from NewFolder, each deleted recursively in Dispose.
	/// </summary>
	List<string> folders = new List<string>();
	string dir;
	ScanXMLLogs form;

	/// <summary>
	/// "passed" and the two "false" values stop Open from welcoming, starting or hiding on load;
	/// tests that need those paths change the values before Open.
	/// </summary>
	public ScanXMLLogsTests()
	{
		dir = NewFolder();
		rk.SetValue("path", dir);
		rk.SetValue("firsttime", "passed");
		rk.SetValue("AutoHide", "false");
		rk.SetValue("AutoStart", "false");
	}

	public void Dispose()
	{
		// Every test calls Open or constructs the form, so form is set here; a form already
		// disposed by Exit is skipped, and the "S&top" caption marks a running watch.
		if(!form.IsDisposed && Find<Button>("btnStartStop").Text == "S&top")
			Find<Button>("btnStartStop").PerformClick();
		form.Dispose();
		foreach(string folder in folders)
			Directory.Delete(folder, true);
	}

	string NewFolder()
	{
		// A random name under the temp folder keeps tests from sharing files.
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		folders.Add(folder);
		return folder;
	}

	void Open()
	{
		form = new ScanXMLLogs();
		form.Show();
		// DoEvents handles the messages queued by showing the form before the test inspects it.
		Application.DoEvents();
	}

	T Find<T>(string name) where T : Control
	{
		// Searches nested controls too, so controls inside group boxes are found; an absent name
		// throws on the [0] index.
		return (T)form.Controls.Find(name, true)[0];
	}

	T Field<T>(string name)
	{
		// Reads a private instance field by reflection, which reaches components such as the tray
		// icon and menu items that are not in Controls.
		return (T)typeof(ScanXMLLogs).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	string Listed()
	{
		// Joins the items with newlines so a test can search the whole list with one Contains.
		return string.Join("\n", Find<ListBox>("listBox1").Items.Cast<object>());
	}

	static void Call(object target, string method, EventArgs e)
	{
		// Invokes a protected method that takes one EventArgs, raising events that no public API
		// fires, such as a link click or the tray icon's double-click.
		target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
	}

	static void Pump(Func<bool> done, int seconds)
	{
		// Polls every 20 ms while pumping messages until done holds or time runs out, and never
		// fails by itself; Pump(() => false, 2) simply runs the loop for two seconds.
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while(!done() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	static void WaitFor(Func<bool> done)
	{
		Pump(done, 20);
		// done is checked once more after the wait, so a condition that became true right at the
		// deadline still passes.
		Assert.True(done(), "timed out");
	}

	// Acts on a modal dialog once it shows, found by its caption or by its class name.
	static void WhenOpen(string name, Action<Form> act)
	{
		// Declared before it is assigned so the delegate can unhook itself; unhooking before act
		// means a WhenOpen registered inside act adds a separate handler, and this one fires once.
		EventHandler idle = null;
		idle = delegate
		{
			foreach(Form f in Application.OpenForms)
				if(f.Visible && f.Modal && (f.Text == name || f.GetType().Name == name))
				{
					Application.Idle -= idle;
					act(f);
					return;
				}
		};
		Application.Idle += idle;
	}

	static void Press(Form f, string text)
	{
		// Ampersands are dropped so "&Close" matches "Close"; First throws if no button has that
		// text.
		f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
	}

	static void ChooseFolder(Form f, string folder, string button)
	{
		// Searches only the dialog's direct children, where txtFolder sits.
		f.Controls.Find("txtFolder", false)[0].Text = folder;
		Press(f, button);
	}

	// Moves a finished file in, so that the watcher never sees it half written.
	static void Drop(string path, string text)
	{
		string temp = Path.GetTempFileName();
		File.WriteAllText(temp, text);
		File.Move(temp, path);
	}

	[Fact]
	public void StartShowsTheMainWindowAndTrayIcon()
	{
		Open();
		// The label shows the path set in the constructor.
		Assert.Equal(dir, Find<Label>("lblFolder").Text);
		Assert.Equal("&Start", Find<Button>("btnStartStop").Text);
		Assert.Equal("Scan All Logs", Find<Button>("btnScanLogs").Text);
		Assert.Equal("Change", Find<Button>("btnChangeFolder").Text);
		Assert.Equal("Startup Options", Find<GroupBox>("groupBox1").Text);
		Assert.Equal("Session Stats", Find<GroupBox>("grpStats").Text);
		Assert.Equal("Show Getting Started", Find<LinkLabel>("llblGST").Text);
		Assert.Equal("Pat Sample", Find<LinkLabel>("llblJK").Text);
		NotifyIcon icon = Field<NotifyIcon>("notifyIcon1");
		Assert.True(icon.Visible);
		Assert.NotNull(icon.Icon);
		Assert.NotNull(form.Icon);
		// "-" is the menu separator.
		Assert.Equal(new string[] { "Show", "Start", "-", "Exit" }, icon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
	}

	[Fact]
	public void FirstRunStoresTheChosenFolder()
	{
		// With no stored path, the dialog opens modally during Open, so the handler is registered
		// first.
		rk.DeleteValue("path", false);
		string other = NewFolder();
		WhenOpen("folderselect", f => ChooseFolder(f, other, "OK"));
		Open();
		Assert.Equal(other, rk.GetValue("path"));
		Assert.Equal(other, Find<Label>("lblFolder").Text);
	}

	[Theory]
	[InlineData("No")]
	[InlineData("Yes")]
	public void FirstRunWelcomesAndOffersToScan(string answer)
	{
		rk.DeleteValue("firsttime", false);
		string log = Path.Combine(dir, "old.xml");
		File.WriteAllText(log, Dirty);
		// The handlers nest in the order the dialogs appear: after Close, a question box captioned
		// like the main window is answered with the given button.
		WhenOpen("gettingstarted", g =>
		{
			WhenOpen("ScanXMLLogs", question => Press(question, answer));
			Press(g, "Close");
		});
		Open();
		// firsttime goes back to "passed" whatever the answer, so the welcome shows only once.
		Assert.Equal("passed", rk.GetValue("firsttime"));
		if(answer == "Yes")
		{
			// The scan started by Yes reports later, so the test waits for its line.
			WaitFor(() => Listed().Contains("] Modified: " + log));
			Assert.Equal(Cleaned, File.ReadAllText(log));
		}
		else
		{
			// After No, nothing is counted and the log stays dirty.
			Assert.Equal("0", Find<Label>("lblScanNum").Text);
			Assert.Equal(Dirty, File.ReadAllText(log));
		}
	}

	[Fact]
	public void ScanAllLogsCleansOnlyXmlLogsThatNeedIt()
	{
		string one = Path.Combine(dir, "one.xml"), two = Path.Combine(dir, "two.xml");
		string clean = Path.Combine(dir, "clean.xml"), notes = Path.Combine(dir, "notes.txt");
		File.WriteAllText(one, Dirty);
		File.WriteAllText(two, Dirty);
		File.WriteAllText(clean, Cleaned);
		File.WriteAllText(notes, Dirty);
		// A fixed old timestamp on the clean log shows the scan leaves it unwritten.
		DateTime stamp = new DateTime(2004, 1, 1);
		File.SetLastWriteTime(clean, stamp);
		Open();
		Find<Button>("btnScanLogs").PerformClick();
		// Three lines are expected: both dirty logs and the clean one; notes.txt is not .xml and
		// is skipped.
		WaitFor(() => Find<ListBox>("listBox1").Items.Count == 3);
		Assert.Equal(Cleaned, File.ReadAllText(one));
		Assert.Equal(Cleaned, File.ReadAllText(two));
		Assert.Equal(Cleaned, File.ReadAllText(clean));
		Assert.Equal(stamp, File.GetLastWriteTime(clean));
		Assert.Equal(Dirty, File.ReadAllText(notes));
		Assert.Contains("] Modified: " + one, Listed());
		Assert.Contains("] Modified: " + two, Listed());
		Assert.Contains("] Not Modified: " + clean, Listed());
		// lblScanNum counts every XML log scanned, lblModifyNum only those rewritten.
		Assert.Equal("3", Find<Label>("lblScanNum").Text);
		Assert.Equal("2", Find<Label>("lblModifyNum").Text);
	}

	[Fact]
	public void StartWatchesForNewAndRenamedLogsUntilStop()
	{
		Open();
		Button button = Find<Button>("btnStartStop");
		// The tray menu item's text has to track the button's state.
		MenuItem trayItem = Field<MenuItem>("menuItem4");
		button.PerformClick();
		Assert.Equal("S&top", button.Text);
		Assert.Equal("Stop", trayItem.Text);
		string created = Path.Combine(dir, "new.xml"), renamed = Path.Combine(dir, "renamed.xml");
		Drop(created, Dirty);
		File.WriteAllText(Path.Combine(dir, "renamed.txt"), Dirty);
		// Mono's File.Move links and unlinks, which a watcher reports as a new file; mv renames.
		Process.Start("mv", Path.Combine(dir, "renamed.txt") + " " + renamed).WaitForExit();
		// The watcher's events wait for the form's thread, which owns the list and the counts.
		Thread.Sleep(1000);
		// No messages were pumped during the sleep, so events already raised are still waiting and
		// the list is empty.
		Assert.Empty(Find<ListBox>("listBox1").Items);
		WaitFor(() => Listed().Contains("] Modified: " + created) && Listed().Contains("] Modified: " + renamed));
		// A created file is listed as "Scanning new", a renamed one as "Scanning".
		Assert.Contains("] Scanning new: " + created, Listed());
		Assert.Contains("] Scanning: " + renamed, Listed());
		Assert.Equal(Cleaned, File.ReadAllText(created));
		Assert.Equal(Cleaned, File.ReadAllText(renamed));

		// A log gone before it is read is given up; one its writer still holds is tried again
		// after a pause, not in a busy loop, and cleaned once it is let go.
		string gone = Path.Combine(dir, "gone.xml"), held = Path.Combine(dir, "held.xml");
		File.WriteAllText(gone, Dirty);
		File.Delete(gone);
		// FileShare.None keeps the log locked, so the scan cannot read it until writer closes.
		FileStream writer = new FileStream(held, FileMode.CreateNew, FileAccess.Write, FileShare.None);
		WaitFor(() => Listed().Contains("] Scanning new: " + gone) && Listed().Contains("] Scanning new: " + held));
		TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
		Thread.Sleep(1000);
		// Less than 500 ms of CPU over a one-second wait rules out a busy retry loop.
		Assert.InRange(Process.GetCurrentProcess().TotalProcessorTime - cpu, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
		byte[] text = System.Text.Encoding.UTF8.GetBytes(Dirty);
		writer.Write(text, 0, text.Length);
		writer.Close();
		WaitFor(() => Listed().Contains("] Modified: " + held));
		Assert.Equal(Cleaned, File.ReadAllText(held));

		// Stopping from the tray item must also reset the button's caption.
		trayItem.PerformClick();
		Assert.Equal("&Start", button.Text);
		Assert.Equal("Start", trayItem.Text);
		string late = Path.Combine(dir, "late.xml");
		Drop(late, Dirty);
		// Two seconds of pumping give a watcher that is still running the chance to act; the late
		// log must stay dirty and unlisted.
		Pump(() => false, 2);
		Assert.Equal(Dirty, File.ReadAllText(late));
		Assert.DoesNotContain(late, Listed());
	}

	[Fact]
	public void StartOnAMissingFolderShowsTheErrorAndDoesNotStart()
	{
		// A path under the temp folder that is never created.
		rk.SetValue("path", Path.Combine(dir, "missing"));
		Open();
		bool shown = false;
		// The error box is captioned like the main window and is modal, so the handler is set
		// before the click.
		WhenOpen("ScanXMLLogs", box =>
		{
			shown = true;
			Press(box, "OK");
		});
		Find<Button>("btnStartStop").PerformClick();
		Assert.True(shown);
		Assert.Equal("&Start", Find<Button>("btnStartStop").Text);
		// No watcher is kept when the start fails.
		Assert.Null(form.watch);
	}

	[Fact]
	public void ChangeMovesTheFolderAndARunningWatch()
	{
		string other = NewFolder();
		Open();
		Find<Button>("btnStartStop").PerformClick();
		// Cancel must leave both the stored path and the label on the old folder, even though
		// other was typed.
		WhenOpen("folderselect", f => ChooseFolder(f, other, "Cancel"));
		Find<Button>("btnChangeFolder").PerformClick();
		Assert.Equal(dir, rk.GetValue("path"));
		Assert.Equal(dir, Find<Label>("lblFolder").Text);

		WhenOpen("folderselect", f => ChooseFolder(f, other, "OK"));
		Find<Button>("btnChangeFolder").PerformClick();
		Assert.Equal(other, rk.GetValue("path"));
		Assert.Equal(other, Find<Label>("lblFolder").Text);
		// The watch keeps running through the change and now covers the new folder, which the
		// dropped log proves.
		Assert.Equal("S&top", Find<Button>("btnStartStop").Text);
		string log = Path.Combine(other, "moved.xml");
		Drop(log, Dirty);
		WaitFor(() => Listed().Contains("] Modified: " + log));
		Assert.Equal(Cleaned, File.ReadAllText(log));
	}

	[Fact]
	public void StartupTicksAreStoredAsTrueAndFalse()
	{
		Open();
		CheckBox hide = Find<CheckBox>("chkAutoHide"), start = Find<CheckBox>("chkAutoStart");
		// Each tick writes its value at once, as the lowercase strings "true" or "false".
		hide.Checked = true;
		start.Checked = true;
		Assert.Equal("true", rk.GetValue("AutoHide"));
		Assert.Equal("true", rk.GetValue("AutoStart"));
		hide.Checked = false;
		start.Checked = false;
		Assert.Equal("false", rk.GetValue("AutoHide"));
		Assert.Equal("false", rk.GetValue("AutoStart"));
	}

	[Fact]
	public void AutoStartWatchesAndAutoHideHidesOnLoad()
	{
		rk.SetValue("AutoHide", "true");
		rk.SetValue("AutoStart", "true");
		Open();
		Assert.True(Find<CheckBox>("chkAutoHide").Checked);
		Assert.True(Find<CheckBox>("chkAutoStart").Checked);
		Assert.Equal("S&top", Find<Button>("btnStartStop").Text);
		// Auto Hide leaves the window hidden and off the taskbar right after load.
		Assert.False(form.ShowInTaskbar);
		Assert.False(form.Visible);
	}

	[Fact]
	public void TrayIconBringsBackTheMinimisedWindowAndExits()
	{
		// Not opened here: Application.Run shows the form inside RunAsMainDoes.
		form = new ScanXMLLogs();
		NotifyIcon icon = Field<NotifyIcon>("notifyIcon1");
		// Wait for the window, minimise it and expect it hidden, restore it to Normal with
		// menuItem2, minimise again, bring it back with a double-click on the icon, then end the
		// loop with menuItem3.
		RunAsMainDoes(
			new Func<bool>(OnScreen),
			new Action(() => form.WindowState = FormWindowState.Minimized),
			new Func<bool>(() => !form.Visible && !OnScreen()),
			new Action(() => Field<MenuItem>("menuItem2").PerformClick()),
			new Func<bool>(() => OnScreen() && form.WindowState == FormWindowState.Normal),
			new Action(() => form.WindowState = FormWindowState.Minimized),
			new Func<bool>(() => !OnScreen()),
			new Action(() => Call(icon, "OnDoubleClick", EventArgs.Empty)),
			new Func<bool>(OnScreen),
			new Action(() => Field<MenuItem>("menuItem3").PerformClick()));
		// Leaving hides the tray icon and disposes the form.
		Assert.False(icon.Visible);
		Assert.True(form.IsDisposed);
	}

	// Whether the main window is mapped on the display. Under Mono a window that is shown again
	// while minimised comes back on screen with Visible still false, so the display is asked.
	static bool OnScreen()
	{
		// xdotool prints the ids of visible windows whose title is exactly ScanXMLLogs; empty
		// output means none.
		ProcessStartInfo search = new ProcessStartInfo("xdotool", "search --onlyvisible --name ^ScanXMLLogs$");
		search.UseShellExecute = false;
		search.RedirectStandardOutput = true;
		return Process.Start(search).StandardOutput.ReadToEnd().Trim() != "";
	}

	// Runs the form in Application.Run as Main does; each Action is taken once the Func<bool>
	// before it holds. The last step has to end the loop.
	void RunAsMainDoes(params Delegate[] steps)
	{
		int next = 0;
		// The 30-second limit ends the loop with ExitThread, so a stuck step fails the final
		// assert instead of hanging.
		DateTime end = DateTime.Now.AddSeconds(30);
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// Each tick does one thing: with steps [F0, A1], ticks test F0 until it holds and then
			// run A1, after which next is 2.
			if(DateTime.Now > end)
				Application.ExitThread();
			else if(next < steps.Length && steps[next] is Action)
				((Action)steps[next++])();
			else if(next < steps.Length && ((Func<bool>)steps[next])())
				next++;
		};
		timer.Start();
		// Returns once the form closes or ExitThread is called.
		Application.Run(form);
		timer.Dispose();
		// next equals the step count only if every step ran before the loop ended.
		Assert.True(next == steps.Length, "stopped at step " + next);
	}

	[Fact]
	public void LinksOpenGettingStartedAndTheAuthorsPage()
	{
		Open();
		bool shown = false;
		WhenOpen("gettingstarted", g =>
		{
			shown = true;
			Press(g, "Close");
		});
		LinkLabel gst = Find<LinkLabel>("llblGST");
		// Raises the click for the label's first link.
		Call(gst, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(gst.Links[0]));
		Assert.True(shown);

		// Mono hands a web address to xdg-open; this one records what it was asked to open.
		string bin = NewFolder(), asked = Path.Combine(bin, "asked");
		// The script writes its first argument into the asked file, and chmod makes it executable.
		File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + asked + "'\n");
		Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
		string path = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
		try
		{
			LinkLabel jk = Find<LinkLabel>("llblJK");
			Call(jk, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(jk.Links[0]));
		}
		finally
		{
			// PATH is restored even if the click throws.
			Environment.SetEnvironmentVariable("PATH", path);
		}
		// The script may finish later, so the test polls for its output.
		WaitFor(() => File.Exists(asked) && File.ReadAllText(asked).Trim() == "http://www.patsample.example");
	}
}
