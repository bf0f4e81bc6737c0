using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace TeltaTro.Tests
{
	/// <summary>
	/// The host program of the tests: publishes TeltaTro.exe, makes a Wine prefix of the tests'
	/// own, runs the portal stand-in on a free port, and runs the agent as a host does.
	/// </summary>
	public class AgentHost : IDisposable
	{
		public readonly string sRoot;
		public readonly string sEcs;
		public readonly string sSite;
		private readonly string sPrefix;
		private readonly string sScript;
		private readonly Process portal;
		private readonly StringBuilder portalOutput = new StringBuilder();

		public AgentHost()
		{
			sRoot = AppContext.BaseDirectory;
			// Walks up from the test binaries' folder to the project folder, which later serves as
			// working directory for the relative paths such as "out/agent".
			while (!File.Exists(Path.Combine(sRoot, "TeltaTro.csproj")))
			{
				sRoot = Path.GetDirectoryName(sRoot);
			}
			sPrefix = Path.Combine(sRoot, "out", "wineprefix-tests");
			sEcs = Path.Combine(sPrefix, "drive_c", "norrimex", "ecs");
			sSite = Path.Combine(sRoot, "out", "site-tests");
			Run("dotnet", "publish", "TeltaTro.csproj", "-c", "Release", "-o", "out/agent");
			Run("dotnet", "build", "stubs/Portal", "-c", "Release", "-o", "out/portal");
			// The old prefix's processes are ended before it is deleted, so wineboot -i always
			// starts from an empty prefix.
			if (Directory.Exists(sPrefix))
			{
				Run("wineserver", "-k");
				Directory.Delete(sPrefix, true);
			}
			Run("wineboot", "-i");
			SetSite("clinic secret");

			// Port 0 lets the system pick a free port; the listener is stopped so the portal can
			// bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			portal = Start("dotnet", "out/portal/Portal.dll", sSite, "" + iPort);
			portal.OutputDataReceived += (oSender, eLine) => { lock (portalOutput) portalOutput.AppendLine(eLine.Data); };
			portal.BeginOutputReadLine();
			// The script's fixed portal address is rewritten to the chosen port.
			sScript = File.ReadAllText(Path.Combine(sRoot, "script", "ECSTornevikScript.ccs")).Replace("127.0.0.1:8642", "127.0.0.1:" + iPort);
			HttpClient client = new HttpClient();
			// Polls the login page up to 100 times, 200 ms apart (about 20 s). ContinueWith turns
			// a refused connection into false instead of an exception, and setup goes on even if
			// the portal never answers.
			for (int i = 0; i < 100 && !client.GetAsync("http://127.0.0.1:" + iPort + "/prod/login").ContinueWith(t => t.IsCompletedSuccessfully).Result; i++)
			{
				Thread.Sleep(200);
			}
		}

		public string PortalOutput { get { lock (portalOutput) return portalOutput.ToString(); } }

		private Process Start(string sProgram, params string[] sArguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(sProgram, sArguments) { WorkingDirectory = sRoot, RedirectStandardOutput = true, UseShellExecute = false };
			startInfo.Environment["WINEPREFIX"] = sPrefix;
			startInfo.Environment["WINEDEBUG"] = "-all";
			if (sProgram == "wineboot")
			{
				// Only for wineboot, mscoree and mshtml are disabled, so making the prefix does
				// not try to install Wine's Mono and Gecko.
				startInfo.Environment["WINEDLLOVERRIDES"] = "mscoree=d;mshtml=d";
			}
			return Process.Start(startInfo);
		}

		// Runs a program to its end, or ends the prefix's processes after five minutes; returns
		// what it printed
		public string Run(string sProgram, params string[] sArguments)
		{
			Process process = Start(sProgram, sArguments);
			// Output is read while waiting, so a full pipe cannot stall the program; after 300000
			// ms the prefix is killed and the read finishes once output closes.
			Task<string> output = process.StandardOutput.ReadToEndAsync();
			if (!process.WaitForExit(300000))
			{
				Run("wineserver", "-k");
			}
			return output.Result;
		}

		// The portal's accounts and reports; what it received is emptied
		public void SetSite(string sAccounts, params string[] sReports)
		{
			foreach (string sFolder in new[] { "reports", "received" })
			{
				if (Directory.Exists(Path.Combine(sSite, sFolder))) Directory.Delete(Path.Combine(sSite, sFolder), true);
				Directory.CreateDirectory(Path.Combine(sSite, sFolder));
			}
			File.WriteAllText(Path.Combine(sSite, "accounts.txt"), sAccounts + "\n");
			foreach (string sReport in sReports)
			{
				File.WriteAllText(Path.Combine(sSite, "reports", sReport), "report " + sReport);
			}
		}

		public string[] SiteFiles(string sFolder)
		{
			return Directory.GetFiles(Path.Combine(sSite, sFolder)).Select(Path.GetFileName).Order().ToArray();
		}

		public string[] AgentFiles(string sFolder)
		{
			string sPath = Path.Combine(sEcs, "Tornevik", sFolder);
			return Directory.Exists(sPath) ? Directory.GetFiles(sPath).Select(Path.GetFileName).Order().ToArray() : new string[0];
		}

		// What the agent wrote under c:\norrimex\ecs, null where it wrote nothing
		public string Read(string sName)
		{
			string sPath = Path.Combine(sEcs, sName);
			return File.Exists(sPath) ? File.ReadAllText(sPath) : null;
		}

		// Writes the script, the login file (Login clinic and the elements given) and the claim
		// files (empty where the name starts with "empty"), and starts TeltaTro.exe under Wine
		public Process StartAgent(string sEcsInfo, params string[] sClaims)
		{
			if (Directory.Exists(sEcs)) Directory.Delete(sEcs, true);
			// Without claims, Path.Combine with "" creates just the Tornevik folder.
			Directory.CreateDirectory(Path.Combine(sEcs, "Tornevik", sClaims.Length > 0 ? "upload" : ""));
			File.WriteAllText(Path.Combine(sEcs, "Tornevik", "ECSTornevikScript.ccs"), sScript);
			File.WriteAllText(Path.Combine(sEcs, "EcsInfo.ccs"), "<?xml version=\"1.0\"?>\n<WebEcsInfo>\n<Login>clinic</Login>\n" + sEcsInfo + "\n</WebEcsInfo>\n");
			foreach (string sClaim in sClaims)
			{
				File.WriteAllText(Path.Combine(sEcs, "Tornevik", "upload", sClaim), sClaim.StartsWith("empty") ? "" : "claim " + sClaim);
			}
			Process agent = Start("wine", Path.Combine(sRoot, "out", "agent", "TeltaTro.exe"));
			// Reading starts with no handler attached, so the agent's output is drained and cannot
			// fill the pipe.
			agent.BeginOutputReadLine();
			return agent;
		}

		public void RunAgent(string sEcsInfo, params string[] sClaims)
		{
			Process agent = StartAgent(sEcsInfo, sClaims);
			// After 240000 ms (4 minutes) the prefix is killed first, and only then does the
			// assertion fail.
			bool bEnded = agent.WaitForExit(240000);
			if (!bEnded)
			{
				Run("wineserver", "-k");
			}
			Assert.True(bEnded, "the agent did not end");
			Assert.NotNull(Read("webecsdone.ccs"));
		}

		public void Dispose()
		{
			portal.Kill(true);
			Run("wineserver", "-k");
		}
	}
}
