// Stand-in for IE's document object model (the mshtml interfaces of the MSHTML COM interop), over
// a page parsed with AngleSharp. Only the members that TeltaTro's IeDriver calls are here. Clicks
// and form submits do what IE does: follow links, tick checkboxes, open the choose-file dialog on a
// file input, ask a button's confirm('...') in an OK/Cancel box, and send forms (multipart with the
// chosen file where the form asks for it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using SHDocVw;

namespace mshtml
{
	public interface IHTMLElementCollection : IEnumerable
	{
	}

	public interface IHTMLDocument2
	{
		IHTMLElement body { get; }
		IHTMLElementCollection links { get; }
		string cookie { get; }
	}

	public interface IHTMLDocument3
	{
		IHTMLElementCollection getElementsByName(string v);
		IHTMLElementCollection getElementsByTagName(string v);
	}

	public interface IHTMLElement
	{
		string innerText { get; }
		string outerHTML { get; }
		string tagName { get; }
		IHTMLElement parentElement { get; }
		void click();
	}

	public interface IHTMLInputElement
	{
		string value { get; set; }
		bool @checked { get; set; }
	}

	public interface IHTMLFormElement
	{
		void submit();
	}

	public interface IHTMLAnchorElement
	{
		string href { get; }
	}

	public class HTMLElementCollectionClass : IHTMLElementCollection
	{
		private List<IHTMLElement> elements;

		internal HTMLElementCollectionClass(HTMLDocumentClass document, IEnumerable<IElement> source)
		{
			elements = source.Select(e => (IHTMLElement)new HTMLElementClass(document, e)).ToList();
		}

		public IEnumerator GetEnumerator() { return elements.GetEnumerator(); }
	}

	public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3
	{
		internal InternetExplorer browser;
		internal Uri uPage;
		internal IHtmlDocument page;
		// The files chosen in the file inputs' dialogs, by input
		internal Dictionary<IElement, string> chosenFiles = new Dictionary<IElement, string>();

		internal HTMLDocumentClass(InternetExplorer browser, Uri uPage, IHtmlDocument page)
		{
			this.browser = browser;
			this.uPage = uPage;
			this.page = page;
		}

		public IHTMLElement body { get { return new HTMLElementClass(this, page.Body); } }
		public IHTMLElementCollection links { get { return new HTMLElementCollectionClass(this, page.QuerySelectorAll("a[href], area[href]")); } }
		/// <summary>
		/// This gives every cookie the container holds for the page, HttpOnly ones included, unlike
		/// IE's document.cookie, which leaves HttpOnly cookies out.
		/// </summary>
		public string cookie { get { return browser.cookieContainer.GetCookieHeader(uPage); } }

		public IHTMLElementCollection getElementsByName(string v)
		{
			return new HTMLElementCollectionClass(this, page.QuerySelectorAll("[name]").Where(e => e.GetAttribute("name") == v));
		}

		public IHTMLElementCollection getElementsByTagName(string v)
		{
			return new HTMLElementCollectionClass(this, page.GetElementsByTagName(v));
		}

		internal Uri Resolve(string sUrl)
		{
			return new Uri(uPage, sUrl ?? "");
		}

		// Sends the form as IE does: its named controls, the pressed button, and the chosen files
		internal void Submit(IHtmlFormElement form, IElement submitter)
		{
			List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (IElement control in form.Elements)
			{
				string sName = control.GetAttribute("name");
				IHtmlInputElement input = control as IHtmlInputElement;
				string sType = input == null ? "submit" : input.Type;
				if (string.IsNullOrEmpty(sName) || control.HasAttribute("disabled"))
				{
					continue;
				}
				if (sType == "file")
				{
					string sPath;
					if (chosenFiles.TryGetValue(control, out sPath) && sPath.Length > 0)
					{
						multipart.Add(new ByteArrayContent(File.ReadAllBytes(sPath)), sName, Path.GetFileName(sPath));
					}
				}
				else if ((sType != "checkbox" && sType != "radio") || input.IsChecked)
				{
					if ((sType != "submit" && sType != "button" && sType != "image" && sType != "reset") || control == submitter)
					{
						fields.Add(new KeyValuePair<string, string>(sName, input == null ? control.GetAttribute("value") ?? "" : input.Value));
					}
				}
			}

			Uri uAction = Resolve(form.GetAttribute("action"));
			HttpRequestMessage request;
			if (!"post".Equals(form.Method, StringComparison.OrdinalIgnoreCase))
			{
				string sQuery = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
				request = new HttpRequestMessage(HttpMethod.Get, new UriBuilder(uAction) { Query = sQuery }.Uri);
			}
			else if ("multipart/form-data".Equals(form.Enctype, StringComparison.OrdinalIgnoreCase))
			{
				foreach (KeyValuePair<string, string> field in fields)
				{
					multipart.Add(new StringContent(field.Value), field.Key);
				}
				request = new HttpRequestMessage(HttpMethod.Post, uAction) { Content = multipart };
			}
			else
			{
				request = new HttpRequestMessage(HttpMethod.Post, uAction) { Content = new FormUrlEncodedContent(fields) };
			}
			browser.Load(request);
		}
	}

	public class HTMLElementClass : IHTMLElement, IHTMLInputElement, IHTMLFormElement, IHTMLAnchorElement
	{
		// The caption IE gives the box of a page's confirm('...')
		private const string CONFIRM_CAPTION = "Message from webpage";

		private HTMLDocumentClass document;
		private IElement element;

		internal HTMLElementClass(HTMLDocumentClass document, IElement element)
		{
			this.document = document;
			this.element = element;
		}

		/// <summary>
		/// The trimmed TextContent keeps the text of script and style elements and the source's
		/// whitespace, unlike IE's innerText, which gives the text as rendered.
		/// </summary>
		public string innerText { get { return element.TextContent.Trim(); } }
		public string outerHTML { get { return element.OuterHtml; } }
		public string tagName { get { return element.TagName.ToUpperInvariant(); } }
		public IHTMLElement parentElement { get { return element.ParentElement == null ? null : new HTMLElementClass(document, element.ParentElement); } }
		public string href { get { return document.Resolve(element.GetAttribute("href")).ToString(); } }

		public string value
		{
			get
			{
				string sPath;
				if (IsFileInput)
				{
					return document.chosenFiles.TryGetValue(element, out sPath) ? sPath : "";
				}
				return ((IHtmlInputElement)element).Value;
			}
			set
			{
				if (IsFileInput)
				{
					// Setting a file input's value here records the path as if it had been chosen,
					// unlike IE, which does not let a file input's value be set.
					document.chosenFiles[element] = value;
				}
				else
				{
					((IHtmlInputElement)element).Value = value;
				}
			}
		}

		public bool @checked
		{
			get { return ((IHtmlInputElement)element).IsChecked; }
			set { ((IHtmlInputElement)element).IsChecked = value; }
		}

		private bool IsFileInput
		{
			get { return element is IHtmlInputElement && ((IHtmlInputElement)element).Type == "file"; }
		}

		public void click()
		{
			string sType = element is IHtmlInputElement ? ((IHtmlInputElement)element).Type : element.GetAttribute("type") ?? "submit";
			if (element is IHtmlAnchorElement || element is IHtmlAreaElement)
			{
				if (element.HasAttribute("href"))
				{
					document.browser.Load(new HttpRequestMessage(HttpMethod.Get, document.Resolve(element.GetAttribute("href"))));
				}
			}
			else if (IsFileInput)
			{
				string sPath = document.browser.ShowDialog("-choose");
				if (sPath.Length > 0)
				{
					document.chosenFiles[element] = sPath;
				}
			}
			else if (sType == "checkbox" || sType == "radio")
			{
				@checked = sType == "radio" || !@checked;
			}
			else if ((element is IHtmlInputElement || element is IHtmlButtonElement) && (sType == "submit" || sType == "image"))
			{
				// No script runs here: an onclick holding confirm( only brings up the OK/Cancel
				// box, and any other onclick is ignored, unlike IE, which runs the handler.
				bool bConfirm = (element.GetAttribute("onclick") ?? "").Contains("confirm(");
				if (bConfirm && document.browser.ShowDialog(CONFIRM_CAPTION, "OK", "Cancel") != "OK")
				{
					return;
				}
				IHtmlFormElement form = element.Closest("form") as IHtmlFormElement;
				if (form != null)
				{
					document.Submit(form, element);
				}
			}
		}

		public void submit()
		{
			document.Submit((IHtmlFormElement)element, null);
		}
	}
}
