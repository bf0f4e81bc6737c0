// Stand-in for Internet Explorer's pop-up dialogs: this is the stand-in's own iexplore.exe, so that
// the dialogs are real windows of a process named iexplore.exe, with IE's captions and button texts.
//   iexplore.exe -choose                  the choose-file dialog; prints the chosen path
//   iexplore.exe -download NAME TEMPFILE  File Download, Save As (in IE's Download Directory), then
//                                         Download complete; copies TEMPFILE where Save As says
//   iexplore.exe CAPTION BUTTON...        a box with that caption and buttons; prints the one pressed
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		if (args[0] == "-choose")
		{
			OpenFileDialog openDialog = new OpenFileDialog { Title = "Choose File to Upload", AutoUpgradeEnabled = false };
			if (openDialog.ShowDialog() == DialogResult.OK)
			{
				Console.WriteLine(openDialog.FileName);
			}
		}
		else if (args[0] == "-download")
		{
			if (ShowBox("File Download", "&Save", "Cancel") != "&Save")
			{
				return;
			}
			SaveFileDialog saveDialog = new SaveFileDialog { Title = "Save As", AutoUpgradeEnabled = false, FileName = args[1] };
			saveDialog.InitialDirectory = (string)Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Internet Explorer", "Download Directory", "");
			if (saveDialog.ShowDialog() == DialogResult.OK)
			{
				File.Copy(args[2], saveDialog.FileName, true);
				ShowBox("Download complete", "Close");
			}
		}
		else
		{
			Console.WriteLine(ShowBox(args[0], args[1..]));
		}
	}

	// The buttons are the form's own children, as in IE's dialogs
	static string ShowBox(string sCaption, params string[] sButtons)
	{
		string sPressed = "";
		Form form = new Form { Text = sCaption, Width = 120 + 90 * sButtons.Length, Height = 120 };
		for (int i = 0; i < sButtons.Length; i++)
		{
			Button button = new Button { Text = sButtons[i], Left = 20 + 90 * i, Top = 30 };
			button.Click += (oSender, eArgs) => { sPressed = ((Button)oSender).Text; form.Close(); };
			form.Controls.Add(button);
		}
		form.ShowDialog();
		return sPressed;
	}
}
