// Stand-in for the Privitec claims portal: its production site under /prod and its testing site
// under /test, on 127.0.0.1 at the port given. Usage: Portal FOLDER PORT. The folder holds the
// state of both sites: accounts.txt (a line an account: "user password", with " change" after it
// for an account that the site asks for a new password), reports/ (the reports offered) and
// received/ (the claim files sent). Pages behind the login answer only a logged-in session cookie.
// Page, link and field names are those of script/ECSTornevikScript.ccs. Logins and logouts are
// printed on standard output.
using System.Collections.Concurrent;
using System.Net;

string sFolder = args[0];
string sReports = Path.Combine(sFolder, "reports");
string sReceived = Path.Combine(sFolder, "received");
Directory.CreateDirectory(sReports);
Directory.CreateDirectory(sReceived);
ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:" + args[1]);
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

const string PROD_LOGIN_FORM = "<form method=\"post\" action=\"/prod/login\">User name <input type=\"text\" name=\"txtUserName\"> "
	+ "Password <input type=\"password\" name=\"txtPassword\"> <input type=\"submit\" name=\"btnLogin\" value=\"Log in\"></form>";
const string PROD_UPLOAD_FORM = "<form method=\"post\" action=\"/prod/upload\" enctype=\"multipart/form-data\">Claim file "
	+ "<input type=\"file\" name=\"fileClaim\"> <input type=\"submit\" name=\"btnUpload\" value=\"Upload\"></form>";
const string TEST_LOGIN_FORM = "<form method=\"post\" action=\"/test/login\">User name <input type=\"text\" name=\"username\"> "
	+ "Password <input type=\"password\" name=\"password\"> <input type=\"submit\" name=\"submit\" value=\"Submit\"></form>";
const string TEST_LOGOUT = " <a href=\"/test/logout\">Log Out</a>";

IResult Page(string sBody) => Results.Content("<html><body>" + sBody + "</body></html>", "text/html");
string Html(string sText) => WebUtility.HtmlEncode(sText);
string[] ReportNames() => Directory.GetFiles(sReports).Select(Path.GetFileName).Order().ToArray();
string User(HttpContext context) =>
	context.Request.Cookies.TryGetValue("PortalSession", out string sSession) && sessions.TryGetValue(sSession, out string sUser) ? sUser : null;

// "ok", "change" or null for a wrong user name or password
string CheckAccount(string sUser, string sPassword)
{
	foreach (string sLine in File.ReadAllLines(Path.Combine(sFolder, "accounts.txt")))
	{
		string[] sFields = sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (sFields.Length >= 2 && sFields[0] == sUser && sFields[1] == sPassword)
		{
			return sFields.Length > 2 && sFields[2] == "change" ? "change" : "ok";
		}
	}
	return null;
}

void StartSession(HttpContext context, string sUser)
{
	string sSession = Guid.NewGuid().ToString("N");
	sessions[sSession] = sUser;
	Console.WriteLine("login " + sUser);
	context.Response.Cookies.Append("PortalSession", sSession, new CookieOptions { Path = "/" });
}

void EndSession(HttpContext context)
{
	if (context.Request.Cookies.TryGetValue("PortalSession", out string sSession))
	{
		if (sessions.TryRemove(sSession, out string sUser))
		{
			Console.WriteLine("logout " + sUser);
		}
	}
}

// Stores the files of a multipart form; returns their names. An empty file is refused.
async Task<string> Receive(HttpContext context)
{
	IFormCollection form = await context.Request.ReadFormAsync();
	List<string> sNames = new List<string>();
	foreach (IFormFile file in form.Files.Where(f => f.Length > 0))
	{
		string sName = Path.GetFileName(file.FileName.Replace('\\', '/'));
		using (FileStream stream = File.Create(Path.Combine(sReceived, sName)))
		{
			await file.CopyToAsync(stream);
		}
		sNames.Add(sName);
	}
	return string.Join(", ", sNames);
}

IResult Report(HttpContext context, string sName, bool bAttachment)
{
	string sPath = Path.Combine(sReports, Path.GetFileName(sName));
	if (User(context) == null || !File.Exists(sPath))
	{
		return Results.NotFound();
	}
	return Results.File(File.ReadAllBytes(sPath), "application/octet-stream", bAttachment ? Path.GetFileName(sPath) : null);
}

//——————————————————————————————————————Production site——————————————————————————————————————

IResult TransferPage()
{
	string sList = string.Concat(ReportNames().Select(s => "<tr><td><input type=\"checkbox\" name=\"" + Html(s) + "\"></td>"
		+ "<td><a href=\"/prod/report/" + Uri.EscapeDataString(s) + "\">" + Html(s) + "</a></td></tr>"));
	return Page("<h1>Upload/Download</h1>"
		+ PROD_UPLOAD_FORM
		+ "<form method=\"post\" action=\"/prod/delete\"><table>" + sList + "</table>"
		+ "<input type=\"submit\" name=\"btnDelete\" value=\"Delete Selected\" onclick=\"return confirm('Delete the selected files?')\"></form>"
		+ "<a href=\"/prod/logout\">Logout</a>");
}

app.MapGet("/prod/login", () => Page(PROD_LOGIN_FORM));
app.MapPost("/prod/login", async (HttpContext context) =>
{
	IFormCollection form = await context.Request.ReadFormAsync();
	if (CheckAccount(form["txtUserName"], form["txtPassword"]) == null)
	{
		return Page("<p>Invalid user name or password</p>" + PROD_LOGIN_FORM);
	}
	StartSession(context, form["txtUserName"]);
	return Page("<p>Welcome " + Html(form["txtUserName"]) + "</p><a href=\"/prod/transfer\">Upload/Download Files</a> <a href=\"/prod/logout\">Logout</a>");
});
app.MapGet("/prod/transfer", (HttpContext context) => User(context) == null ? Results.Redirect("/prod/login") : TransferPage());
app.MapPost("/prod/upload", async (HttpContext context) =>
{
	if (User(context) == null)
	{
		return Results.Redirect("/prod/login");
	}
	string sNames = await Receive(context);
	return Page((sNames.Length > 0 ? "<p>The file " + Html(sNames) + " was received.</p>" : "<p>No file was sent.</p>") + "Click <a href=\"/prod/transfer\">here</a> to return to the upload/download page."
		+ PROD_UPLOAD_FORM);
});
app.MapGet("/prod/report/{sName}", (HttpContext context, string sName) => Report(context, sName, true));
app.MapPost("/prod/delete", async (HttpContext context) =>
{
	if (User(context) == null)
	{
		return Results.Redirect("/prod/login");
	}
	IFormCollection form = await context.Request.ReadFormAsync();
	if (form.ContainsKey("btnDelete"))
	{
		foreach (string sName in ReportNames().Where(s => form.ContainsKey(s)))
		{
			File.Delete(Path.Combine(sReports, sName));
		}
	}
	return TransferPage();
});
app.MapGet("/prod/logout", (HttpContext context) =>
{
	EndSession(context);
	return Page("<p>You have logged out.</p>" + PROD_LOGIN_FORM);
});

//——————————————————————————————————————Testing site——————————————————————————————————————————

IResult ToPrivitecPage(string sMessage) => Page(sMessage + "<form method=\"post\" action=\"/test/upload\" enctype=\"multipart/form-data\">"
	+ "<fieldset><legend>Upload a file</legend><input type=\"file\" name=\"uploadfile\"></fieldset></form>"
	+ "<a href=\"/test/transfers\">Up</a>" + TEST_LOGOUT);

app.MapGet("/test/login", () => Page(TEST_LOGIN_FORM));
app.MapPost("/test/login", async (HttpContext context) =>
{
	IFormCollection form = await context.Request.ReadFormAsync();
	string sAccount = CheckAccount(form["username"], form["password"]);
	if (sAccount == null)
	{
		return Page("<p>Login failed</p>" + TEST_LOGIN_FORM);
	}
	if (sAccount == "change")
	{
		return Page("<p>Your password has expired. Please choose a new password.</p>");
	}
	StartSession(context, form["username"]);
	return Page("<a href=\"/test/transfers\">File Transfers</a>" + TEST_LOGOUT);
});
app.MapGet("/test/transfers", (HttpContext context) => User(context) == null ? Results.Redirect("/test/login")
	: Page("<a href=\"/test/to\">To Privitec</a> <a href=\"/test/from\">From Privitec</a>" + TEST_LOGOUT));
app.MapGet("/test/to", (HttpContext context) => User(context) == null ? Results.Redirect("/test/login") : ToPrivitecPage(""));
app.MapPost("/test/upload", async (HttpContext context) =>
{
	if (User(context) == null)
	{
		return Results.Redirect("/test/login");
	}
	string sNames = await Receive(context);
	return ToPrivitecPage(sNames.Length > 0 ? "<p>The file " + Html(sNames) + " was received.</p>" : "<p>No file was sent.</p>");
});
app.MapGet("/test/from", (HttpContext context) => User(context) == null ? Results.Redirect("/test/login")
	: Page(string.Concat(ReportNames().Select(s => "<a href=\"/test/file/" + Uri.EscapeDataString(s) + "\">" + Html(s) + "</a><br>"))
		+ "<a href=\"/test/transfers\">Up</a>" + TEST_LOGOUT));
app.MapGet("/test/file/{sName}", (HttpContext context, string sName) => Report(context, sName, false));
app.MapGet("/test/logout", (HttpContext context) =>
{
	EndSession(context);
	return Page("<p>You have logged out.</p><a href=\"/test/login\">Log in</a>");
});

app.Run();
