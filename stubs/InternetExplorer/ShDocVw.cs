// Stand-in for Internet Explorer's automation object (SHDocVw.InternetExplorer, the COM interop of
// "Microsoft Internet Controls"). IE cannot run here, so this class does a browser's work itself:
// HttpClient with one cookie container per browser, following redirects; a page parsed with
// AngleSharp becomes the mshtml document; an attachment goes through IE's download dialogs, shown
// by this stand-in's own iexplore.exe. Only the members that TeltaTro's IeDriver calls are here.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using AngleSharp.Html.Parser;
using mshtml;

namespace SHDocVw
{
	public enum tagREADYSTATE
	{
		READYSTATE_UNINITIALIZED = 0,
		READYSTATE_LOADING = 1,
		READYSTATE_LOADED = 2,
		READYSTATE_INTERACTIVE = 3,
		READYSTATE_COMPLETE = 4
	}

	public class InternetExplorer
	{
		internal CookieContainer cookieContainer = new CookieContainer();
		private HttpClient httpClient;
		private Process pDialog;

		public InternetExplorer()
		{
			httpClient = new HttpClient(new HttpClientHandler { CookieContainer = cookieContainer });
			ReadyState = tagREADYSTATE.READYSTATE_UNINITIALIZED;
		}

		public bool Visible { get; set; }
		public bool Busy { get; private set; }
		public tagREADYSTATE ReadyState { get; private set; }
		public object Document { get; private set; }

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			Load(new HttpRequestMessage(HttpMethod.Get, URL));
		}

		public void Quit()
		{
			if (pDialog != null && !pDialog.HasExited)
			{
				pDialog.Kill();
			}
			httpClient.Dispose();
		}

		// A page becomes the document; an attachment is offered through the download dialogs and
		// the document stays as it was.
		internal void Load(HttpRequestMessage request)
		{
			Busy = true;
			ReadyState = tagREADYSTATE.READYSTATE_LOADING;
			try
			{
				HttpResponseMessage response = httpClient.Send(request);
				string sFileName = response.Content.Headers.ContentDisposition?.FileName;
				if ("attachment".Equals(response.Content.Headers.ContentDisposition?.DispositionType))
				{
					string sTempFile = Path.GetTempFileName();
					File.WriteAllBytes(sTempFile, response.Content.ReadAsByteArrayAsync().Result);
					ShowDialog("-download", sFileName.Trim('"'), sTempFile);
					File.Delete(sTempFile);
				}
				else
				{
					SetDocument(response.RequestMessage.RequestUri, response.Content.ReadAsStringAsync().Result);
				}
			}
			catch (HttpRequestException)
			{
				SetDocument(request.RequestUri, "<html><body>Internet Explorer cannot display the webpage</body></html>");
			}
			finally
			{
				Busy = false;
				ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;
			}
		}

		private void SetDocument(Uri uPage, string sHtml)
		{
			Document = new HTMLDocumentClass(this, uPage, new HtmlParser().ParseDocument(sHtml));
		}

		// Shows one of IE's dialogs in iexplore.exe beside this assembly and waits for it, as IE's
		// modal dialogs block the call that raised them; returns what the dialog printed.
		internal string ShowDialog(params string[] sArguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "iexplore.exe"));
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			foreach (string sArgument in sArguments)
			{
				startInfo.ArgumentList.Add(sArgument);
			}
			pDialog = Process.Start(startInfo);
			string sOutput = pDialog.StandardOutput.ReadToEnd();
			pDialog.WaitForExit();
			return sOutput.Trim();
		}
	}
}
