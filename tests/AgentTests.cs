/*
 * Each test seeds the site through the AgentHost fixture with SetSite, runs the agent with a
 * settings fragment built by Info plus any claim files to upload, and then checks the agent's
 * upload and download folders, the site's received and reports folders, and the .ccs files the
 * agent wrote. RunAgent waits for the run to finish, while StartAgent returns the running Process
 * so a test can act during the run. Site state carries over between runs, so each test calls
 * SetSite before its first run.
 */
using System.Diagnostics;
using Xunit;

namespace TeltaTro.Tests
{
	/// <summary>
	/// Each test runs TeltaTro.exe under Wine as a host does, against the portal stand-in, and
	/// reads what the agent wrote and what the site holds. Runs share c:\norrimex, so they run
	/// one at a time (one class).
	/// </summary>
	public class AgentTests : IClassFixture<AgentHost>
	{
		/// <summary>
		/// All five report names live in one string, so SetSite and the delete-not-allowed test use
		/// the same set; splitting on spaces gives five names.
		/// </summary>
		private const string REPORTS_OF_ALL_KINDS = "R1.997 R2.835RSP R3.U277 R4.XYZ R5.997.TXT.ERR";
		private readonly AgentHost host;

		public AgentTests(AgentHost host)
		{
			this.host = host;
		}

		/// <summary>
		/// The account string goes to the site as given; the tests use a user and a password, and
		/// add a third word when the site should ask for a password change.
		/// </summary>
		private void SetSite(string sAccounts)
		{
			host.SetSite(sAccounts, REPORTS_OF_ALL_KINDS.Split(' '));
		}

		/// <summary>
		/// Builds sibling elements with no root element, and sMore is appended as is, for example
		/// repeated FileTypes elements; values are not escaped, so they must not contain markup.
		/// </summary>
		private static string Info(string sPassword, string sAllowDelete, string sRunMode, string sTransmitMode, string sInterfaceMode, string sMore = "")
		{
			return "<Password>" + sPassword + "</Password><EcsAllowDelete>" + sAllowDelete + "</EcsAllowDelete><RunMode>" + sRunMode
				+ "</RunMode><TransmitMode>" + sTransmitMode + "</TransmitMode><InterfaceMode>" + sInterfaceMode + "</InterfaceMode>" + sMore;
		}

		[Fact]
		public void ProductionRunUploadsClaimsDownloadsReportsAndDeletesThem()
		{
			SetSite("clinic secret");
			host.RunAgent(Info("secret", "Y", "0", "0", "1"), "claim1.837", "claim2.837", "empty3.837");

			Assert.Equal(new[] { "claim1.837", "claim2.837" }, host.SiteFiles("received"));
			Assert.Equal("claim claim2.837", File.ReadAllText(Path.Combine(host.sSite, "received", "claim2.837")));
			// The site refuses the empty file, so it stays for the next run
			Assert.Equal(new[] { "empty3.837" }, host.AgentFiles("upload"));
			// R4.XYZ and R5.997.TXT.ERR are not downloaded in this mode, and the three that are
			// downloaded are gone from the site because EcsAllowDelete is Y.
			Assert.Equal(new[] { "R1.997", "R2.835RSP", "R3.U277" }, host.AgentFiles("download"));
			Assert.Equal("report R3.U277", File.ReadAllText(Path.Combine(host.sEcs, "Tornevik", "download", "R3.U277")));
			Assert.Equal(new[] { "R4.XYZ", "R5.997.TXT.ERR" }, host.SiteFiles("reports"));
			Assert.Contains("Privitec WebEcs Agent Finished Successfully", host.Read("WebEcsCapture.ccs"));
			Assert.Null(host.Read("WebEcsError.ccs"));
			Assert.Null(host.Read("EcsInfo.ccs"));
		}

		[Fact]
		public void DownloadOnlyRunWithDeleteNotAllowedLeavesReportsOnSite()
		{
			SetSite("clinic secret");
			host.RunAgent(Info("secret", "N", "0", "2", "1"), "claim1.837");

			Assert.Equal(new[] { "R1.997", "R2.835RSP", "R3.U277" }, host.AgentFiles("download"));
			// Order() sorts the five names, so this assertion only passes if SiteFiles returns
			// them in that order and none were deleted.
			Assert.Equal(REPORTS_OF_ALL_KINDS.Split(' ').Order(), host.SiteFiles("reports"));
			Assert.Empty(host.SiteFiles("received"));
			Assert.Equal(new[] { "claim1.837" }, host.AgentFiles("upload"));
		}

		[Fact]
		public void TestingRunMovesFilesOfListedTypesAndLogsOut()
		{
			SetSite("clinic secret");
			// The downloads show that ".997" also picks up R5.997.TXT.ERR, while R2.835RSP and
			// R3.U277 stay on the site.
			host.RunAgent(Info("secret", "Y", "1", "0", "1", "<FileTypes>.997</FileTypes><FileTypes>XYZ</FileTypes>"), "claim1.837", "claim2.837");

			Assert.Equal(new[] { "claim1.837", "claim2.837" }, host.SiteFiles("received"));
			Assert.Empty(host.AgentFiles("upload"));
			Assert.Equal(new[] { "R1.997", "R4.XYZ", "R5.997.TXT.ERR" }, host.AgentFiles("download"));
			Assert.Equal("report R4.XYZ", File.ReadAllText(Path.Combine(host.sEcs, "Tornevik", "download", "R4.XYZ")));
			Assert.Contains("logout clinic", host.PortalOutput);
			Assert.Null(host.Read("WebEcsError.ccs"));
		}

		[Fact]
		public void FailedLoginsAreReportedAndMoveNothing()
		{
			SetSite("clinic secret");
			host.RunAgent(Info("wrong", "Y", "0", "0", "1"), "claim1.837");
			string sError = host.Read("WebEcsError.ccs");
			Assert.Contains("<ErrorType>5</ErrorType>", sError);
			Assert.Contains("Login was unsuccessful, invalid user name or password!", sError);
			Assert.Empty(host.SiteFiles("received"));
			Assert.Equal(new[] { "claim1.837" }, host.AgentFiles("upload"));
			Assert.Empty(host.AgentFiles("download"));
			// All five reports still on the site means the failed login neither downloaded nor
			// deleted any.
			Assert.Equal(5, host.SiteFiles("reports").Length);

			// InterfaceMode 0: the old error file, and a capture log with its root element
			host.RunAgent(Info("wrong", "Y", "1", "0", "0"));
			Assert.Null(host.Read("WebEcsError.ccs"));
			Assert.Contains("<ECS_ERROR>Login was unsuccessful, invalid user name or password!</ECS_ERROR>", host.Read("ECSError.ccs"));
			Assert.StartsWith("<CaptureLog>", host.Read("WebEcsCapture.ccs"));
			Assert.EndsWith("</CaptureLog>", host.Read("WebEcsCapture.ccs"));

			// A password change request on the testing site stops the run without an error
			SetSite("clinic secret change");
			host.RunAgent(Info("secret", "Y", "1", "0", "1"), "claim1.837");
			Assert.Contains("Password change requested by website", host.Read("WebEcsCapture.ccs"));
			Assert.Null(host.Read("WebEcsError.ccs"));
			Assert.Empty(host.SiteFiles("received"));
		}

		[Fact]
		public void AbortFileEndsTheRunWithinSeconds()
		{
			SetSite("clinic secret");
			Process agent = host.StartAgent(Info("secret", "N", "0", "0", "1"), "claim1.837", "claim2.837");
			// Polls up to 600 times at 100 ms, about 60 seconds, until the capture log shows the
			// upload has started; Read returns null until the file exists, hence the ?? "". If the
			// text never appears, the loop still ends and the abort file is written anyway.
			for (int i = 0; i < 600 && (host.Read("WebEcsCapture.ccs") ?? "").IndexOf("Entering claim file upload process") == -1; i++)
			{
				Thread.Sleep(100);
			}
			File.WriteAllText(Path.Combine(host.sEcs, "WebEcsAbort.ccs"), "");
			// The stopwatch starts after the abort file is written, so the 5 second bound covers
			// only the time the agent takes to exit.
			Stopwatch stopwatch = Stopwatch.StartNew();
			Assert.True(agent.WaitForExit(10000), "the agent did not abort");
			Assert.True(stopwatch.ElapsedMilliseconds < 5000);
			Assert.Contains("<ErrorType>10</ErrorType>", host.Read("WebEcsError.ccs"));
			// The done file must be written even when the run is aborted.
			Assert.NotNull(host.Read("webecsdone.ccs"));
		}

		[Fact]
		public void PopupsOfIeGetTheButtonsTheirRulesSay()
		{
			SetSite("clinic secret");
			Process agent = host.StartAgent(Info("secret", "N", "0", "0", "1"), "claim1.837");
			string sIexplore = Path.Combine(host.sRoot, "out", "agent", "iexplore.exe");
			// Runs the iexplore.exe built next to the agent with a window title and its button
			// labels, and expects the trimmed output to name the button that was pressed.
			Assert.Equal("&No", host.Run("wine", sIexplore, "AutoComplete", "&Yes", "&No").Trim());
			Assert.Equal("OK", host.Run("wine", sIexplore, "Microsoft Internet Explorer", "OK", "Cancel").Trim());
			// The abort file ends the agent; the result of WaitForExit is not checked.
			File.WriteAllText(Path.Combine(host.sEcs, "WebEcsAbort.ccs"), "");
			agent.WaitForExit(20000);
		}

		[Fact]
		public void SetupWritesRegistryAndMakesFolders()
		{
			SetSite("clinic secret");
			// The password is wrong, yet the registry values and folders are still checked, so
			// setup must happen before login.
			host.RunAgent(Info("wrong", "Y", "0", "0", "1"));

			Assert.Contains(@"c:\norrimex\ecs\Tornevik\download\", host.Run("wine", "reg", "query", @"HKCU\Software\Microsoft\Internet Explorer", "/v", "Download Directory"));
			string sDomains = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\";
			Assert.Contains("0x2", host.Run("wine", "reg", "query", sDomains + @"claims-portal.example\www", "/v", "https"));
			Assert.Contains("0x2", host.Run("wine", "reg", "query", sDomains + @"payer-home.example\www", "/v", "https"));
			Assert.Contains("0x3", host.Run("wine", "reg", "query", @"HKCU\Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\2", "/v", "1809"));
			Assert.True(Directory.Exists(Path.Combine(host.sEcs, "Tornevik", "upload")));
			Assert.True(Directory.Exists(Path.Combine(host.sEcs, "Tornevik", "download")));
		}
	}
}
