using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Net.Http;
using SHDocVw;
using mshtml;

namespace TeltaTro
{
	/// <summary>
	/// Drives Internet Explorer through its automation object (SHDocVw.InternetExplorer) and the
	/// mshtml document of the page it shows. Its own capture entries go to the agent's capture log.
	/// </summary>
	public class IeDriver
	{
		private const string ECS_LOG_MESSAGE = "LogMessage";
		private const int PAGE_LOAD_TIMEOUT = 60000;		// ms to wait for a page

		private InternetExplorer ieBrowser;
		private XmlTextWriter XmlCaptureWriter;

		public IeDriver()
		{
			ieBrowser = new InternetExplorer();
		}

		public void InitializeCaptureLog(XmlTextWriter xmlCaptureWriter)
		{
			XmlCaptureWriter = xmlCaptureWriter;
		}

		// Shares the agent's lock on the writer with its pop-up timer
		private void WriteCaptureFile(string sLogMessage)
		{
			lock (XmlCaptureWriter)
			{
				if (XmlCaptureWriter.WriteState != WriteState.Closed)
				{
					XmlCaptureWriter.WriteElementString(ECS_LOG_MESSAGE, "[" + DateTime.Now.ToLongTimeString() + "] " + sLogMessage);
					XmlCaptureWriter.Flush();
				}
			}
		}

		public void MakeVisible(bool bVisible)
		{
			ieBrowser.Visible = bVisible;
		}

		public void Quit()
		{
			ieBrowser.Quit();
		}

		//——————————————————————————————————————Navigation——————————————————————————————————————

		public void NavigateToUrl(string sUrl, bool bWait)
		{
			object oEmpty = null;
			ieBrowser.Navigate(sUrl, ref oEmpty, ref oEmpty, ref oEmpty, ref oEmpty);
			if (bWait) WaitForPage();
		}

		public void WaitForPage()
		{
			int iWaited = 0;
			while (ieBrowser.Busy || ieBrowser.ReadyState != tagREADYSTATE.READYSTATE_COMPLETE)
			{
				if (iWaited >= PAGE_LOAD_TIMEOUT)
				{
					WriteCaptureFile("Time out waiting for the page to load");
					return;
				}
				Thread.Sleep(100);
				iWaited += 100;
			}
		}

		//——————————————————————————————————————Page content————————————————————————————————————

		private string GetPageText()
		{
			// IE gives no text for an empty body
			string sText = ((IHTMLDocument2)ieBrowser.Document).body.innerText;
			return sText == null ? "" : sText;
		}

		public bool CheckPageForError(string sError)
		{
			return GetPageText().IndexOf(sError) != -1;
		}

		public bool CheckPageForMessage(string sMessage)
		{
			return GetPageText().IndexOf(sMessage) != -1;
		}

		// First element of that name on the page, null when there is none
		private IHTMLElement GetElementByName(string sName)
		{
			foreach (IHTMLElement htmlElement in ((IHTMLDocument3)ieBrowser.Document).getElementsByName(sName))
			{
				return htmlElement;
			}
			WriteCaptureFile("Element '" + sName + "' could not be found on the page");
			return null;
		}

		// Whether the text holds one of the listed types
		private static bool IsOfType(string sText, string[] sTypes)
		{
			foreach (string sType in sTypes)
			{
				if (sText != null && sType != null && sType.Length > 0 && sText.IndexOf(sType) != -1)
				{
					return true;
				}
			}
			return false;
		}

		//——————————————————————————————————————Edit boxes——————————————————————————————————————

		public void EditboxSet(string sName, string sValue)
		{
			((IHTMLInputElement)GetElementByName(sName)).value = sValue;
		}

		// On a file input the click opens the choose-file dialog, which the pop-up timer answers
		public void EditboxClick(string sName)
		{
			GetElementByName(sName).click();
		}

		public void EditboxClickAndSet(string sName, string sValue)
		{
			IHTMLElement htmlElement = GetElementByName(sName);
			htmlElement.click();
			((IHTMLInputElement)htmlElement).value = sValue;
		}

		//——————————————————————————————————————Buttons, links and forms————————————————————————

		public void ClickButton(string sName, bool bWait)
		{
			GetElementByName(sName).click();
			if (bWait) WaitForPage();
		}

		public void ClickButtonWithValue(string sName, string sValue, bool bWait)
		{
			foreach (IHTMLElement htmlElement in ((IHTMLDocument3)ieBrowser.Document).getElementsByName(sName))
			{
				if (sValue.Equals(((IHTMLInputElement)htmlElement).value))
				{
					htmlElement.click();
					if (bWait) WaitForPage();
					return;
				}
			}
			WriteCaptureFile("Button '" + sName + "' with value '" + sValue + "' could not be found on the page");
		}

		public bool ClickLink(string sText, bool bWait)
		{
			foreach (IHTMLElement htmlLink in ((IHTMLDocument2)ieBrowser.Document).links)
			{
				if (sText.Equals(htmlLink.innerText))
				{
					htmlLink.click();
					if (bWait) WaitForPage();
					return true;
				}
			}
			WriteCaptureFile("Link '" + sText + "' could not be found on the page");
			return false;
		}

		public void SubmitFormByLegend(string sLegend, bool bWait)
		{
			foreach (IHTMLElement htmlLegend in ((IHTMLDocument3)ieBrowser.Document).getElementsByTagName("legend"))
			{
				if (sLegend.Equals(htmlLegend.innerText))
				{
					IHTMLElement htmlForm = htmlLegend.parentElement;
					while (htmlForm != null && !htmlForm.tagName.Equals("FORM"))
					{
						htmlForm = htmlForm.parentElement;
					}
					if (htmlForm != null)
					{
						((IHTMLFormElement)htmlForm).submit();
						if (bWait) WaitForPage();
						return;
					}
				}
			}
			WriteCaptureFile("Form with legend '" + sLegend + "' could not be found on the page");
		}

		public void CheckToClickCheckbox(string sName, bool bWait)
		{
			IHTMLInputElement htmlCheckbox = (IHTMLInputElement)GetElementByName(sName);
			if (!htmlCheckbox.@checked)
			{
				((IHTMLElement)htmlCheckbox).click();
				if (bWait) WaitForPage();
			}
		}

		//——————————————————————————————————————File links——————————————————————————————————————

		// The texts of the links whose text holds one of the listed types
		public void GetExactFileNames(string[] sNames, string[] sTypes)
		{
			int iCount = 0;
			foreach (IHTMLElement htmlLink in ((IHTMLDocument2)ieBrowser.Document).links)
			{
				if (IsOfType(htmlLink.innerText, sTypes))
				{
					sNames[iCount] = htmlLink.innerText;
					iCount ++;
				}
			}
			WriteCaptureFile("" + iCount + " file links found on the page");
		}

		// For those links, the link's address, and its HTML as the page holds it
		public void GetFileNamesAndLinks(string[] sPaths, string[] sNames, string[] sTypes)
		{
			int iCount = 0;
			foreach (IHTMLElement htmlLink in ((IHTMLDocument2)ieBrowser.Document).links)
			{
				if (IsOfType(htmlLink.innerText, sTypes))
				{
					sPaths[iCount] = ((IHTMLAnchorElement)htmlLink).href;
					sNames[iCount] = htmlLink.outerHTML;
					iCount ++;
				}
			}
			WriteCaptureFile("" + iCount + " file links found on the page");
		}

		// Saves the URL's content with the browser's session cookies
		public void DownloadFile(string sUrl, string sFile)
		{
			HttpClient httpClient = new HttpClient();
			try
			{
				httpClient.DefaultRequestHeaders.Add("Cookie", ((IHTMLDocument2)ieBrowser.Document).cookie);
				File.WriteAllBytes(sFile, httpClient.GetByteArrayAsync(sUrl).Result);
			}
			catch (Exception exception)
			{
				WriteCaptureFile("File '" + sUrl + "' could not be downloaded! " + exception.GetBaseException().Message);
			}
			finally
			{
				httpClient.Dispose();
			}
		}
	}
}
