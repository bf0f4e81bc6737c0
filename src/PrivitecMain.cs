/*
 * Runs one unattended session that drives Internet Explorer. The constructor reads credentials and
 * modes from an info file and deletes it, then loads page and dialog names from a script file and
 * adjusts IE registry settings. It then logs in to the production or the testing site, uploads
 * every file in the upload folder and downloads report files. Meanwhile a timer on a pool thread
 * scans IE windows each second to answer pop-ups, fill file choosers and watch for an abort file.
 * Both threads share sCurrentUploadFile, bDoingLogin, sAllowDelete, three download-dialog flags
 * and the capture writer, and a done file is written at the end or on abort.
 */
using System;
using System.IO;
using System.Xml;
using System.Timers;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TeltaTro
{

	/// <summary>
	/// An instance does its whole run from its constructor, so creating one is the program; every
	/// other member is a step, a log writer or a pop-up handler called from there or from the
	/// timer.
	/// </summary>
	public class PrivitecMain
	{	
		/// <summary>
		/// LoadScript reads this path without checking that it exists, so a missing script file
		/// makes the constructor throw before any web step runs and before any done file is
		/// written.
		/// </summary>
		private const string ECS_PRIVITEC_SCRIPT_FILE = "c:\\norrimex\\ecs\\Tornevik\\ECSTornevikScript.ccs";		// Script file must be in this location
		/// <summary>
		/// Element names that ProcessXmlElement looks for in the script file; each one maps to
		/// exactly one webScript field.
		/// </summary>
		private const string PRIVITEC_SCRIPT_VERSION_XML = "ScriptVersion";
		private const string PRIVITEC_PRODUCTION_URL_XML = "ProductionURL";
		private const string PRIVITEC_NAME_EDITBOX_XML = "UserNameEditboxName";
		private const string PRIVITEC_PASSWORD_EDITBOX_XML = "PasswordEditboxName";
		private const string PRIVITEC_LOGIN_BUTTON_XML = "LoginButtonName";
		private const string PRIVITEC_UPLOAD_DOWNLOAD_LINK_XML = "UploadDownloadLinkName";
		private const string PRIVITEC_DOWNLOAD_DIR_XML = "DownloadDirectory";
		private const string PRIVITEC_UPLOAD_DIR_XML = "UploadDirectory";
		private const string PRIVITEC_TIMER_INTERVAL_XML = "TimerInterval";
		private const string PRIVITEC_FILE_TYPE_XML = "DownloadFileType";
		private const string PRIVITEC_EDITBOX_NAME_XML = "UploadEditboxName";
		private const string PRIVITEC_UPLOAD_BUTTON_XML = "UploadButtonName";
		private const string PRIVITEC_DELETE_BUTTON_XML = "DeleteButtonName";
		private const string PRIVITEC_SAVE_AS_CAPTION_XML = "SaveAsCaption";
		private const string PRIVITEC_DOWNLOAD_CAPTION_XML = "FileDownloadCaption";
		private const string PRIVITEC_DOWNLOAD_SECURITY_CAPTION_XML = "FileDownloadSecurityCaption";
		private const string PRIVITEC_CHOOSE_FILE_XML = "ChooseFileCaption";
		private const string PRIVITEC_CHOOSE_FILE_TO_UPLOAD_DIALOG_XML = "ChooseFileToUploadDialog";
		private const string PRIVITEC_SAVE_BUTTON_TEXT_XML = "SaveButtonText";
		private const string PRIVITEC_CHOOSE_FILE_CHILD_XML = "ChooseFileChild";
		private const string PRIVITEC_DELETE_CAPTION_XML = "DeleteConfirmation";
		private const string PRIVITEC_OK_BUTTON_TEXT_XML = "OkButtonText";
		private const string PRIVITEC_LISTBOX_CHILD_XML = "ListboxChild";
		private const string PRIVITEC_OPEN_BUTTON_TEXT_XML = "OpenButtonText";

		private const string PRIVITEC_FILE_DOWNLOAD_CAPTION = "FileDownloadCaption";
		/// <summary>
		/// Element names for dialog captions and button texts; the pop-up handlers compare window
		/// titles and child texts against the values read for them.
		/// </summary>
		private const string PRIVITEC_DOWNLOAD_COMPLETE_CAPTION_XML = "DownloadComplete";
		private const string PRIVITEC_INVALID_USERNAME_XML = "InvalidUsername";
		private const string PRIVITEC_AUTO_COMPLETE_DIALOG_XML = "AutoCompleteDialog";
		private const string PRIVITEC_DIGITAL_CERT_DIALOG_XML = "DigitalCertDialog";
		private const string PRIVITEC_MS_IE_WARNING_DIALOG_XML = "MsIeWarningDialog";
		private const string PRIVITEC_IE_MESSAGE_DIALOG_XML = "IeMessageDialog";
		private const string PRIVITEC_WINDOWS_IE_DIALOG_XML = "WindowsIeDialog";
		private const string PRIVITEC_MESSAGE_FROM_WEBPAGE_DIALOG_XML = "MessageFromWebPageDialog";
		private const string PRIVITEC_SECURITY_ALERT_DIALOG_XML = "SecurityAlertDialog";
		private const string PRIVITEC_CANCEL_BUTTON_XML = "CancelButton";
		private const string PRIVITEC_YES_BUTTON_XML = "YesButton";
		private const string PRIVITEC_NO_BUTTON_XML = "NoButton";

		/// <summary>
		/// Element names for the testing site's pages, read by the testing steps that run when
		/// RunMode is "1"; TestUploadSuccessMessage is also what decides whether a production
		/// upload succeeded.
		/// </summary>
		private const string PRIVITEC_TESTING_URL_XML = "TestingURL";
		private const string PRIVITEC_TESTING_SITE_XML = "TestingSite";
		private const string PRIVITEC_TEST_NAME_EDITBOX_XML = "TestUserNameEditbox";
		private const string PRIVITEC_TEST_PASSWORD_EDITBOX_XML = "TestPasswordEditbox";
		private const string PRIVITEC_TEST_SUBMIT_BUTTON_XML = "TestSubmitButton";
		private const string PRIVITEC_TEST_LOGIN_ERROR_MESSAGE_XML = "TestLoginErrorMessage";
		private const string PRIVITEC_TEST_PASSWORD_CHANGE_MESSAGE_XML = "TestPasswordChangeMessage";
		private const string PRIVITEC_TEST_OLD_PASSWORD_EDITBOX_XML = "TestOldPasswordEditbox";
		private const string PRIVITEC_TEST_NEW_PASSWORD_EDITBOX_XML = "TestNewPasswordEditbox";
		private const string PRIVITEC_TEST_CONFIRM_PASSWORD_EDITBOX_XML = "TestConfirmPasswordEditbox";
		private const string PRIVITEC_TEST_SUBMIT_BUTTON_NAME_XML = "TestSubmitButtonName";
		private const string PRIVITEC_TEST_SUBMIT_OK_BUTTON_VALUE_XML = "TestSubmitOkButtonValue";
		private const string PRIVITEC_TEST_FILE_TRANSFERS_LINK_XML = "TestFileTransfersLink";
		private const string PRIVITEC_TEST_TO_PRIVITEC_LINK_XML = "TestToPrivitecLink";
		private const string PRIVITEC_TEST_FROM_PRIVITEC_LINK_XML = "TestFromPrivitecLink";
		private const string PRIVITEC_TEST_UP_PRIVITEC_LINK_XML = "TestUpPrivitecLink";
		private const string PRIVITEC_TEST_UPLOAD_EDITBOX_XML = "TestUploadEditbox";
		private const string PRIVITEC_TEST_UPLOAD_FORM_LEGEND_XML = "TestUploadFormLegend";
		private const string PRIVITEC_TEST_UPLOAD_SUCCESS_MESSAGE_XML = "TestUploadSuccessMessage";
		private const string PRIVITEC_TEST_LOG_OUT_LINK_XML = "TestLogOutLink";

		/// <summary>
		/// Element names in the info file that GetLoginInfo matches by name at any depth.
		/// </summary>
		private const string PRIVITEC_ECS_INFO_XML_TAG = "WebEcsInfo";
		private const string PRIVITEC_LOGIN_NAME_XML_TAG = "Login";
		private const string PRIVITEC_PASSWORD_XML_TAG = "Password";
		private const string PRIVITEC_NEW_PASSWORD_XML_TAG = "NewPassword";
		private const string PRIVITEC_ALLOW_DELETE_XML_TAG = "EcsAllowDelete";
		private const string PRIVITEC_RUN_MODE_XML_TAG = "RunMode";
		private const string PRIVITEC_TRANSMIT_MODE_XML_TAG = "TransmitMode";
		private const string PRIVITEC_INTERFACE_MODE_XML_TAG = "InterfaceMode";

		/// <summary>
		/// Each FileTypes element in the info file appends one more entry to sDownloadTypeList
		/// instead of replacing the last one.
		/// </summary>
		private const string ECS_FILE_DOWNLOAD_TYPE_TAG = "FileTypes";
		/// <summary>
		/// Element written inside the legacy error log, which is used only when sInterfaceMode is
		/// "0".
		/// </summary>
		private const string PRIVITEC_ECS_ERROR = "ECS_ERROR";
		private const string PRIVITEC_ECS_STATUS = "ECS_STATUS";
		/// <summary>
		/// GetLoginInfo reads this file once and the constructor deletes it right after, so it must
		/// be recreated before each run; if it is absent, the first Read throws in the constructor.
		/// </summary>
		private const string ECS_LOGIN_SCRIPT = "c:\\norrimex\\ecs\\EcsInfo.ccs";			// Username/ password information file location
		private const string ECS_ERROR_LOG = "c:\\norrimex\\ecs\\ECSError.ccs";			// Standard error log file, outdated by ECS site
		private const string ECS_STATUS_LOG = "c:\\norrimex\\ecs\\ECSStatus.ccs";			// Standard status log file, outdated by ECS site

		private const string ECS_DONE_FILE = "c:\\norrimex\\ecs\\webecsdone.ccs";			// Used to tell agent process is complete
		/// <summary>
		/// CheckForUserAbort looks for this file on every timer tick, and when it exists the
		/// process ends from the timer thread.
		/// </summary>
		private const string ECS_ABORT_FILE = "c:\\norrimex\\ecs\\WebEcsAbort.ccs";		// Used to tell agent to abort immediately

		private const string ECS_CAPTURE_LOG = "c:\\norrimex\\ecs\\WebEcsCapture.ccs";		// Note: full, debug standard xml
		/// <summary>
		/// CaptureLog is written as a root element only in interface mode "0"; in any other mode
		/// the capture file is a plain series of LogMessage elements with no root.
		/// </summary>
		private const string ECS_CAPTURE_TAG = "CaptureLog";
		private const string ECS_LOG_MESSAGE = "LogMessage";

		private const string ECS_STATUS_FILE = "c:\\norrimex\\ecs\\WebEcsStatus.ccs";		// New status file
		private const string ECS_STATUS_ENTRY = "StatusEntry";		// Root tag
		private const string ECS_PASSWORD_CHANGE = "PasswordChange";
		private const string ECS_ERROR_FILE = "c:\\norrimex\\ecs\\WebEcsError.ccs";		// New error file
		private const string ECS_ERROR_ENTRY = "ErrorEntry";		// Root tag
		private const string ECS_ERROR_TYPE = "ErrorType";
		private const string ECS_ERROR_MESSAGE = "ErrorMessage";
		/// <summary>
		/// Numeric codes written as text in the ErrorType element of the new error file; the legacy
		/// log used in interface mode "0" records only the message and drops the type.
		/// </summary>
		private const int UNDEFINED_ERROR = 0;
		private const int OS_VERSION_ERROR = 1;
		private const int IE_VERSION_ERROR = 2;
		private const int URL_ACCESS_ERROR = 3;
		private const int PAGE_LOAD_ERROR = 4;
		private const int USER_LOGIN_ERROR = 5;
		private const int WEBSITE_ERROR = 6;
		private const int TRANSFER_ERROR = 7;
		private const int INSTALL_ERROR = 8;
		private const int EXCEPTION_ERROR = 9;
		private const int USER_ABORT_ERROR = 10;

		private const string ECS_ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";		// Note: short, user friendly messages
		private const string ECS_ACTIVITY_MESSAGE = "ActMessage";


		/// <summary>
		/// Raises OnTimerAnswerPopup; System.Timers.Timer fires Elapsed on a thread-pool thread, so
		/// the dialog handling runs at the same time as the constructor's web steps.
		/// </summary>
		private System.Timers.Timer AnswerTimer;
		/// <summary>
		/// Milliseconds between timer ticks; the AnswerInterval setter keeps this and
		/// AnswerTimer.Interval equal.
		/// </summary>
		private int iAnswerTimerInterval = 1000;
		/// <summary>
		/// Starts false and is set once the Process class throws during a scan; from then on, ticks
		/// on XP take the toolhelp snapshot path. It is public, so other code can also set it.
		/// </summary>
		public bool bProcessClassDisabled = false;
		/// <summary>
		/// True from the start of a login until the upload/download link is found. While it is set,
		/// the timer thread answers a delete-confirmation dialog with OK and records a login error.
		/// The testing run never clears it.
		/// </summary>
		private bool bDoingLogin = false;
		/// <summary>
		/// Credentials from the info file. sPassword is typed into the page, but every capture
		/// entry masks it with asterisks; sLogin is logged in clear.
		/// </summary>
		private string sLogin = "";
		private string sPassword = "";
		private string sNewPassword = "";
		/// <summary>
		/// Only "Y" lets the pop-up handler confirm the site's delete dialog with OK. Any other
		/// value, including empty, clicks Cancel, so the downloaded files stay on the site.
		/// </summary>
		private string sAllowDelete = "";
		/// <summary>
		/// Defaults apply when the info file lacks the element. Run mode "1" selects testing, and
		/// any other value runs production. Transmit mode "0" does both transfers, "1" upload only
		/// and "2" download only. Interface mode "0" selects the legacy log formats.
		/// </summary>
		private string sRunMode = "0";
		private string sTransmitMode = "0";
		private string sInterfaceMode = "1";
		/// <summary>
		/// Full path of the file being uploaded. It is set before the file chooser opens because
		/// the timer thread copies it into the chooser's ChooseFileChild control.
		/// </summary>
		private string sCurrentUploadFile = "";
		/// <summary>
		/// Counts files the site confirmed with the success text; each upload method resets it to 0
		/// before its loop.
		/// </summary>
		private int iFilesUploaded = 0;
		/// <summary>
		/// Fixed room for 100 type strings, filled by GetLoginInfo or, when none were read, by
		/// three defaults in the constructor; it is passed whole, null slots included, to the
		/// driver as the download filter.
		/// </summary>
		private string[] sDownloadTypeList = new string[100];
		private int iDownloadTypeCount = 0;
		/// <summary>
		/// In the production run it tracks the number of files in the emptied download folder as
		/// WaitForFileDownload last saw it; in the testing run it counts names that
		/// CheckIfFileDownloaded found.
		/// </summary>
		private int iFilesDownloaded = 0;
		/// <summary>
		/// Set by the timer thread after it answers the file download, save-as and
		/// download-complete dialogs; WaitForFileDownload clears each one it sees and restarts its
		/// wait, and the download loop clears all three before each click.
		/// </summary>
		private bool bFileDownloadDialog = false;
		private bool bSaveFileAsDialog = false;
		private bool bDownloadCompleteDialog = false;

		/// <summary>
		/// Supplies the window-message constants, control ids and the XP flag that the pop-up code
		/// uses.
		/// </summary>
		public OsControl osControl;
		/// <summary>
		/// Performs the page work: navigation, form fields, buttons, links, page text checks and
		/// downloads; it shares the capture writer.
		/// </summary>
		public IeDriver ieDriver;
		/// <summary>
		/// Holds every value read from the script file; LoadScript must fill it before the timer
		/// starts, because the pop-up handlers compare window texts against its fields.
		/// </summary>
		public WebScript webScript;
		/// <summary>
		/// Created during field initialisation, before the constructor body runs, so the capture
		/// file is created or emptied as soon as the object is built; it is shared by both threads
		/// and closed by mode 2.
		/// </summary>
		public XmlTextWriter XmlCaptureWriter = new XmlTextWriter(ECS_CAPTURE_LOG, null);
		/// <summary>
		/// Last text passed to WriteCaptureFile; in every mode except 3, an equal text is not
		/// written again.
		/// </summary>
		private string sLastCaptureMessage;
		/// <summary>
		/// Last text given to WriteActivityFile; CheckForUserAbort quotes it in the error entry so
		/// the abort shows which step was running.
		/// </summary>
		private string sLastActivityMessage;

		/// <summary>
		/// Main only constructs the agent; all work happens inside that constructor, and when it
		/// returns Main ends the process, since timer callbacks run on background pool threads.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Privitec WebEcs agent
			new PrivitecMain();
		}

		/// <summary>
		/// Runs the session in a fixed order. Credentials come before any capture or error write,
		/// because sInterfaceMode decides their format. The script loads before the timer starts,
		/// because the handlers read webScript. Folders are created before any transfer, and site
		/// work runs only when the OS check passes.
		/// </summary>
		public PrivitecMain()
		{
			WriteActivityFile("Privitec WebEcs Agent Started");
			// Must run before the first WriteCaptureFile and WriteErrorFile calls, which branch on
			// the sInterfaceMode value it reads.
			GetLoginInfo();
			// The info file holds the password in plain text and is removed as soon as it has been
			// read; the next run needs a new copy.
			File.Delete(ECS_LOGIN_SCRIPT);

			// Mode 1 opens the capture document: indented output and, in interface mode "0", the
			// CaptureLog root element that mode 2 closes later.
			WriteCaptureFile("PriviTec WebEcs Agent Started", 1);
			WriteCaptureFile("Initializing OS Control", 0);
			osControl = new OsControl();

			WriteCaptureFile("Initializing IE driver", 0);
			ieDriver = new IeDriver();
			// The driver is given the same writer, so its entries land in the same capture file.
			ieDriver.InitializeCaptureLog(XmlCaptureWriter);

			WriteCaptureFile("Initializing Web Script", 0);
			webScript = new WebScript();

			// Fills webScript from the script file; every later step and every pop-up rule reads
			// the values loaded here.
			LoadScript();

			AnswerTimer = new System.Timers.Timer();
			AnswerTimer.Elapsed += new ElapsedEventHandler(OnTimerAnswerPopup);
			// Convert.ToInt32 throws on non-numeric text and turns a null TimerInterval into 0,
			// which Timer.Interval rejects with an exception; otherwise the next line overwrites
			// the value with 1000 ms.
			AnswerInterval = Convert.ToInt32(webScript.TimerInterval);
			AnswerInterval = 1000;
			// From here on, the timer thread answers dialogs each second while the constructor
			// drives the site.
			EnableAnswerTimer();

			// Used only when the info file listed no FileTypes; these three strings then become
			// the download filter.
			if (iDownloadTypeCount == 0)
			{
				sDownloadTypeList[0] = ".997";
				sDownloadTypeList[1] = "835RSP";
				sDownloadTypeList[2] = "U277";
				iDownloadTypeCount = 3;
			}

			// Both folders must exist before the upload and download steps call GetFiles on them.
			if (!Directory.Exists(webScript.UploadDirectory))
			{
				Directory.CreateDirectory(webScript.UploadDirectory);
			}
			if (!Directory.Exists(webScript.DownloadDirectory))
			{
				Directory.CreateDirectory(webScript.DownloadDirectory);
			}

			// Only Windows 5.x with a minor version above 0, or any 6.x, passes. On any other OS
			// the run skips all registry and site work and goes straight to QuitWebEcs.
			if (SetOSSpecifics())
			{
				SetDownloadDirectoryInRegistry(webScript.DownloadDirectory);			// add directory to auto download
				SetDomainAsTrustedSiteInRegistry();										// remove confirmation messages
				DisableIePopupBlocker();												// disable pop up blocker
				// Shows IE only when the debug marker file exists; otherwise the browser runs
				// hidden.
				CheckIfAndMakeIeVisible();

				// Only "1" selects the testing branch; any other run mode string falls through to
				// production.
				switch (sRunMode)
				{
					case "1" :		// Testing
						if (NavigateToTestingWebsite())
						{	
							if (LoginToTestingWebsite())
							{
								if (NavigateToFileTransferPageForTesting())
								{
									// Upload runs for transmit mode "0" or "1" and download for
									// "0" or "2"; any other value skips both but still logs out.
									if (sTransmitMode.Equals("0") || sTransmitMode.Equals("1"))
									{
										if (LoadToPrivitecDirectory())
										{
											UploadEcsClaimsFilesForTesting();
											// Goes back to directory selection so the 'From'
											// directory link can be found next; its result is not
											// checked before the download step.
											BackUpFromPrivitecDirectory();
										}
									}
									if (sTransmitMode.Equals("0") || sTransmitMode.Equals("2"))
									{
										if (LoadFromPrivitecDirectory())
										{
											DownloadEcsReportFilesForTesting();
										}
									}
								}
								// Reached whenever the login succeeded, even if a later step
								// failed; a failed login skips logout altogether.
								LogoutFromTestingWebsite();
							}
						}
						break;
					case "0" :		// Production
					default :
						if (NavigateToProductionWebsite())
						{	
							if (LoginToProductionWebsite())
							{
								if (GotoUploadDownloadSection())
								{
									if (sTransmitMode.Equals("0") || sTransmitMode.Equals("1"))
									{
										// Its return value is not checked, so a failed upload does
										// not stop the download step.
										UploadFilesForProduction();
									}
									if (sTransmitMode.Equals("0") || sTransmitMode.Equals("2"))
									{
										// Files are removed from the site only when at least one
										// download was counted, and only after a four-second
										// pause.
										if (DownLoadFilesForProduction())
										{
											Thread.Sleep(4000);
											RemoveDownloadedFiles();
										}
									}
								}
								LogoutFromWebsite();
							}
						}
						break;
				}
			}

			// Every path reaches this call, including an unsupported OS or a failed login; it
			// closes the capture log and writes the done file.
			QuitWebEcs();	// Write done file
		}


		//—————————————————————————————————————Debugging Capture File———————————————————————————————————————
		public void WriteCaptureFile(string sLogMessage, int iMode)
		{
			// The constructor and the pop-up timer both write here, so one thread at a time uses
			// the writer, and nothing is written once it is closed.
			lock (XmlCaptureWriter)
			{
				// Mode 0 writes a timestamped entry and flushes. Mode 1 also starts the document,
				// and mode 3 writes the text with no timestamp and no duplicate check. Mode 2
				// writes the entry, ends the root in interface mode "0" and closes the writer.
				// Example: two mode 0 calls with the same text give one entry.
				if (XmlCaptureWriter.WriteState == WriteState.Closed)
				{
					return;
				}
				switch(iMode)
				{
					case 1 :		// Begin mode
						XmlCaptureWriter.Formatting = Formatting.Indented;

						// Write root element, skip root element if in The TheDll interface mode
						// since TheDll bombs when reading root element and 
						// gives incorrect capture log for TheEcs viewer
						if (sInterfaceMode.Equals("0"))
						{
							XmlCaptureWriter.WriteStartElement(ECS_CAPTURE_TAG);
						}
						break;
					default :
						break;
				}

				// Write capture entry
				if (iMode == 3)
				{
					// Special case for old log version
					XmlCaptureWriter.WriteElementString(ECS_LOG_MESSAGE, sLogMessage);
				}
				else
				{
					string sTimeStamp = "[" + DateTime.Now.ToLongTimeString() + "] ";
					// The duplicate check compares the text only, not the timestamp, so a repeat
					// is dropped even minutes later. The mode switch below still runs, so a
					// repeated mode 2 text still closes the writer.
					if (!sLogMessage.Equals(sLastCaptureMessage))
					{
						// Do not write duplicate messages
						XmlCaptureWriter.WriteElementString(ECS_LOG_MESSAGE, sTimeStamp + sLogMessage);
					}
				}

				switch (iMode)
				{
					case 2 :		// End mode
						// End element, skip end element in TheDll interface mode (see comments above)
						if (sInterfaceMode.Equals("0"))
						{
							XmlCaptureWriter.WriteEndElement();
						}
						// After mode 2 the writer is closed, and later capture writes are dropped.
						// Mode 2 is used only when the agent ends, either by quitting or by abort.
						XmlCaptureWriter.Close();
						break;
					default :
						XmlCaptureWriter.Flush();
						break;
				}
				// Updated in every mode, so a mode 3 entry also suppresses an identical mode 0
				// entry that follows it.
				sLastCaptureMessage = sLogMessage;
			}
		}

		// Capture exceptions and stack traces for debugging information
		public void WriteExceptionError(string sLogMessage, Exception exception)
		{
			// Mode 3 writes the entry even if it repeats the last message; the same text also goes
			// to the error file with type EXCEPTION_ERROR, which makes QuitWebEcs report an
			// unsuccessful run.
			WriteCaptureFile("Exception Error: " + sLogMessage + "! " + exception.Message, 3);
			WriteErrorFile("Exception Error: " + sLogMessage + "! " + exception.Message, EXCEPTION_ERROR);
		}

		/// <summary>
		/// In interface mode "0", a message is written only when the legacy log is absent, so later
		/// errors in that mode leave no entry. In other modes each call adds an ErrorEntry by
		/// rewriting the whole file: old text is copied raw, then the new entry, giving ErrorEntry
		/// elements in sequence without a common root.
		/// </summary>
		public void WriteErrorFile(string sMessage, int iType)
		{
			// Change message to type user msg data so old ErrorViewer Can use
			if (sInterfaceMode.Equals("0"))
			{
				if (!File.Exists(ECS_ERROR_LOG))
				{
					XmlTextWriter xmlErrorWriter = new XmlTextWriter(ECS_ERROR_LOG, null);
					xmlErrorWriter.Formatting = Formatting.Indented;

					// Write element for new
					xmlErrorWriter.WriteStartElement("ECS_ERROR_LOG");
					xmlErrorWriter.WriteElementString(PRIVITEC_ECS_ERROR, sMessage);
					xmlErrorWriter.WriteEndElement();

					xmlErrorWriter.Close();
				}
			}
			else
			{
				string sErrorType = "" + iType;
				if (!File.Exists(ECS_ERROR_FILE))
				{
					XmlTextWriter xmlErrorWriter = new XmlTextWriter(ECS_ERROR_FILE, null);
					xmlErrorWriter.Formatting = Formatting.Indented;

					// Write element for new
					xmlErrorWriter.WriteStartElement(ECS_ERROR_ENTRY);
					xmlErrorWriter.WriteElementString(ECS_ERROR_TYPE, sErrorType);
					xmlErrorWriter.WriteElementString(ECS_ERROR_MESSAGE, sMessage);
					xmlErrorWriter.WriteEndElement();				

					xmlErrorWriter.Close();
				}
				else
				{
					// For older viewer
					StreamReader streamReader = new StreamReader(ECS_ERROR_FILE);
					// The old content is read fully and the reader closed before the writer
					// reopens the same path, because the new writer empties the file when it opens
					// it.
					string strText = streamReader.ReadToEnd();
					streamReader.Close();

					XmlTextWriter xmlErrorWriter = new XmlTextWriter(ECS_ERROR_FILE, null);
					xmlErrorWriter.Formatting = Formatting.Indented;
			
					// Pop on any previous entries
					xmlErrorWriter.WriteRaw(strText);

					// Write element for new
					xmlErrorWriter.WriteStartElement(ECS_ERROR_ENTRY);
					xmlErrorWriter.WriteElementString(ECS_ERROR_TYPE, sErrorType);
					xmlErrorWriter.WriteElementString(ECS_ERROR_MESSAGE, sMessage);
					xmlErrorWriter.WriteEndElement();

					xmlErrorWriter.Close();
				}
			}
		}

		/// <summary>
		/// Writes the message only while the activity file is absent, so the file keeps one message
		/// until another program removes it; sLastActivityMessage is updated either way. Any
		/// exception is swallowed after a one-second pause, and then sLastActivityMessage keeps its
		/// old value.
		/// </summary>
		public void WriteActivityFile(string sMessage)
		{
			// Change message to type user msg data
			try
			{
				if (!File.Exists(ECS_ACTIVITY_FILE))
				{
					XmlTextWriter xmlInfWriter = new XmlTextWriter(ECS_ACTIVITY_FILE, null);
					xmlInfWriter.Formatting = Formatting.Indented;

					// Write element for new
					xmlInfWriter.WriteElementString(ECS_ACTIVITY_MESSAGE, sMessage);
					xmlInfWriter.Close();
				}
				sLastActivityMessage = sMessage;
			}
			catch
			{
				Thread.Sleep(1000);
			}
		}


		//—————————————————————————————————————————WORK MISC——————————————————————————————————————————

		private static void WriteDoneFile()
		{
			// Creates or overwrites the done file with the text Done; QuitWebEcs and
			// CheckForUserAbort both call it, so the file appears however the run ends.
			StreamWriter swDoneFile = new StreamWriter(ECS_DONE_FILE);
			swDoneFile.Write("Done");
			swDoneFile.Close();
		}


		//——————————————————————————————————————————LOAD INFO——————————————————————————————————————————

		/*******************************************************
				Load login/password from ECS info file
		*******************************************************/
		public void GetLoginInfo()
		{
			// Walks the info file. For each known start element, it steps onto the text node, and
			// ReadString returns the text, leaving the reader on the end tag for the outer Read to
			// pass. Unknown elements are skipped, and a repeated element overwrites the earlier
			// value, except FileTypes, which appends.
			XmlTextReader xtrEcsReader = new XmlTextReader (ECS_LOGIN_SCRIPT);

			xtrEcsReader.Read();	// <Root>
			while (xtrEcsReader.Read())
			{
				if (xtrEcsReader.IsStartElement())
				{
					if (xtrEcsReader.Name == PRIVITEC_LOGIN_NAME_XML_TAG)
					{
						xtrEcsReader.Read();
						sLogin = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == PRIVITEC_PASSWORD_XML_TAG)
					{
						xtrEcsReader.Read();
						sPassword = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == PRIVITEC_NEW_PASSWORD_XML_TAG)
					{
						xtrEcsReader.Read();
						sNewPassword = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == PRIVITEC_ALLOW_DELETE_XML_TAG)
					{
						xtrEcsReader.Read();
						sAllowDelete = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == ECS_FILE_DOWNLOAD_TYPE_TAG)
					{
						xtrEcsReader.Read();
						// Appends at iDownloadTypeCount with no bound check; a 101st FileTypes
						// entry indexes past the 100-slot array and throws, and nothing here
						// catches it.
						sDownloadTypeList[iDownloadTypeCount] =  xtrEcsReader.ReadString();
						iDownloadTypeCount ++;
					}
					if (xtrEcsReader.Name == PRIVITEC_RUN_MODE_XML_TAG)
					{
						xtrEcsReader.Read();
						sRunMode = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == PRIVITEC_TRANSMIT_MODE_XML_TAG)
					{
						xtrEcsReader.Read();
						sTransmitMode = xtrEcsReader.ReadString();
					}
					if (xtrEcsReader.Name == PRIVITEC_INTERFACE_MODE_XML_TAG)
					{
						xtrEcsReader.Read();
						sInterfaceMode = xtrEcsReader.ReadString();
					}
				}
			}
			xtrEcsReader.Close();
		}

		/*******************************************************
					Load script file from xml
		*******************************************************/
		public void LoadScript()
		{
			// XML reader
			XmlTextReader xtrReader = new XmlTextReader (ECS_PRIVITEC_SCRIPT_FILE);

			// Skips the root element, then hands every start element at any depth to
			// ProcessXmlElement; IsStartElement first moves past whitespace and other non-content
			// nodes.
			xtrReader.Read();	// <Privitec>
			while (xtrReader.Read()) {	// </Privitec>
				if (xtrReader.IsStartElement()) {

					// Process XML
					ProcessXmlElement(xtrReader);
				}
			}
			xtrReader.Close();
		}


		//—————————————————————————————————————————WORK MISC———————————————————————————————————————————

		//——————————————————————————————————————Process xml elements———————————————————————————————————

		public void ProcessXmlElement(XmlTextReader xtrReader)
		{
			//------------- script version —————————————————————————————
			if (xtrReader.Name == PRIVITEC_SCRIPT_VERSION_XML) {
				// Each block compares the reader's current name with one element name; on a match
				// it moves to the text node, and ReadString stores the text in webScript. All
				// names checked are distinct, and after a match the reader sits on that element's
				// end tag, so at most one field is set per call.
				xtrReader.Read();
				webScript.Version = xtrReader.ReadString();
			}
			//------------- Production URL —————————————————————————————
			if (xtrReader.Name == PRIVITEC_PRODUCTION_URL_XML) {
				xtrReader.Read();
				webScript.ProductionUrl = xtrReader.ReadString();
			}
			//------------ username editbox ————————————————————————————
			if (xtrReader.Name == PRIVITEC_NAME_EDITBOX_XML) {
				xtrReader.Read();
				webScript.NameEditbox = xtrReader.ReadString();
			}
			//------------ password editbox ————————————————————————————
			if (xtrReader.Name == PRIVITEC_PASSWORD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.PasswordEditBox = xtrReader.ReadString();
			}
			//------------ login button ————————————————————————————————
			if (xtrReader.Name == PRIVITEC_LOGIN_BUTTON_XML) {
				xtrReader.Read();
				webScript.LoginButton = xtrReader.ReadString();
			}

			//------------ upload/download link ——————————————————————————
			if (xtrReader.Name == PRIVITEC_UPLOAD_DOWNLOAD_LINK_XML) {
				xtrReader.Read();
				webScript.UploadDownloadLink = xtrReader.ReadString();
			}
			//------------ download directory ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DOWNLOAD_DIR_XML) {
				xtrReader.Read();
				// Stored as given. The download code joins it to file names by plain
				// concatenation, so it must end with a path separator for files to land inside the
				// folder.
				webScript.DownloadDirectory = xtrReader.ReadString() ;
			}
			//------------ upload directory ——————————————————————————
			if (xtrReader.Name == PRIVITEC_UPLOAD_DIR_XML) {
				xtrReader.Read();
				webScript.UploadDirectory = xtrReader.ReadString() ;
			}
			//------------ timer interval ——————————————————————————
			if (xtrReader.Name == PRIVITEC_TIMER_INTERVAL_XML) {
				xtrReader.Read();
				// Kept as text; the constructor parses it once and then sets the timer to 1000 ms
				// regardless.
				webScript.TimerInterval = xtrReader.ReadString() ;
			}
			//------------ download file type extension ——————————————————————————
			if (xtrReader.Name == PRIVITEC_FILE_TYPE_XML) {
				xtrReader.Read();
				webScript.DownloadType  = xtrReader.ReadString() ;
			}
			//------------ upload editbox ——————————————————————————
			if (xtrReader.Name == PRIVITEC_EDITBOX_NAME_XML) {
				xtrReader.Read();
				webScript.UploadEditboxName  = xtrReader.ReadString() ;
			}
			//------------ upload button ——————————————————————————
			if (xtrReader.Name == PRIVITEC_UPLOAD_BUTTON_XML) {
				xtrReader.Read();
				webScript.UploadButtonName  = xtrReader.ReadString() ;
			}
			//------------ Delete button ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DELETE_BUTTON_XML) {
				xtrReader.Read();
				webScript.DeleteButtonName  = xtrReader.ReadString() ;
			}
			//------------ Save As caption ——————————————————————————
			if (xtrReader.Name == PRIVITEC_SAVE_AS_CAPTION_XML) {
				xtrReader.Read();
				webScript.SaveAsCaption  = xtrReader.ReadString() ;
			}
			//------------ File Download caption ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DOWNLOAD_CAPTION_XML) {
				xtrReader.Read();
				webScript.FileDownloadCaption  = xtrReader.ReadString() ;
			}
			//------------ File Download Security caption ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DOWNLOAD_SECURITY_CAPTION_XML) {
				xtrReader.Read();
				webScript.FileDownloadSecurityCaption  = xtrReader.ReadString() ;
			}
			//------------ Choose file caption ——————————————————————————
			if (xtrReader.Name == PRIVITEC_CHOOSE_FILE_XML) {
				xtrReader.Read();
				webScript.ChooseFileCaption  = xtrReader.ReadString() ;
			}
			//------------ Choose file to upload dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_CHOOSE_FILE_TO_UPLOAD_DIALOG_XML) {
				xtrReader.Read();
				webScript.ChooseFileToUploadDialog  = xtrReader.ReadString() ;
			}
			//------------ Save button text ——————————————————————————
			if (xtrReader.Name == PRIVITEC_SAVE_BUTTON_TEXT_XML) {
				xtrReader.Read();
				webScript.SaveButtonText  = xtrReader.ReadString() ;
			}
			//------------ Choose file child ——————————————————————————
			if (xtrReader.Name == PRIVITEC_CHOOSE_FILE_CHILD_XML) {
				xtrReader.Read();
				webScript.ChooseFileChild  = xtrReader.ReadString() ;
			}
			//------------ Delete caption ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DELETE_CAPTION_XML) {
				xtrReader.Read();
				webScript.DeleteConfirmation  = xtrReader.ReadString() ;
			}
			//------------ OK Button text ——————————————————————————
			if (xtrReader.Name == PRIVITEC_OK_BUTTON_TEXT_XML) {
				xtrReader.Read();
				webScript.OkButtonText  = xtrReader.ReadString() ;
			}
			//------------ Open button text ——————————————————————————
			if (xtrReader.Name == PRIVITEC_OPEN_BUTTON_TEXT_XML) {
				xtrReader.Read();
				webScript.OpenButtonText = xtrReader.ReadString();
			}
			//------------ Listbox child ——————————————————————————
			if (xtrReader.Name == PRIVITEC_LISTBOX_CHILD_XML) {
				xtrReader.Read();
				webScript.ListboxChild = xtrReader.ReadString() ;
			}
			//------------ Download complete ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DOWNLOAD_COMPLETE_CAPTION_XML) {
				xtrReader.Read();
				webScript.DownloadCompleteText  = xtrReader.ReadString() ;
			}
			//------------ Invalid username ——————————————————————————
			if (xtrReader.Name == PRIVITEC_INVALID_USERNAME_XML) {
				xtrReader.Read();
				webScript.InvalidUsername  = xtrReader.ReadString() ;
			}
			//------------ AutoComplete dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_AUTO_COMPLETE_DIALOG_XML) {
				xtrReader.Read();
				webScript.AutoCompleteDialog  = xtrReader.ReadString() ;
			}
			//------------ Digital certificate dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_DIGITAL_CERT_DIALOG_XML) {
				xtrReader.Read();
				webScript.DigitalCertDialog  = xtrReader.ReadString() ;
			}
			//------------ MS IE Warning dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_MS_IE_WARNING_DIALOG_XML) {
				xtrReader.Read();
				webScript.MsIeWarningDialog  = xtrReader.ReadString() ;
			}
			//------------ IE Message dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_IE_MESSAGE_DIALOG_XML) {
				xtrReader.Read();
				webScript.IeMessageDialog  = xtrReader.ReadString() ;
			}
			//------------ Windows For IE dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_WINDOWS_IE_DIALOG_XML) {
				xtrReader.Read();
				webScript.WindowsIeDialog  = xtrReader.ReadString() ;
			}
			//------------ Message from web page dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_MESSAGE_FROM_WEBPAGE_DIALOG_XML) {
				xtrReader.Read();
				webScript.MessageFromWebpageDialog  = xtrReader.ReadString() ;
			}
			//------------ Security Alert dialog ——————————————————————————
			if (xtrReader.Name == PRIVITEC_SECURITY_ALERT_DIALOG_XML) {
				xtrReader.Read();
				webScript.SecurityAlertDialog  = xtrReader.ReadString() ;
			}
			//------------ Cancel button ——————————————————————————
			if (xtrReader.Name == PRIVITEC_CANCEL_BUTTON_XML) {
				xtrReader.Read();
				webScript.CancelButton  = xtrReader.ReadString() ;
			}
			//------------ Yes button ——————————————————————————
			if (xtrReader.Name == PRIVITEC_YES_BUTTON_XML) {
				xtrReader.Read();
				webScript.YesButton  = xtrReader.ReadString() ;
			}
			//------------ no button ——————————————————————————
			if (xtrReader.Name == PRIVITEC_NO_BUTTON_XML) {
				xtrReader.Read();
				webScript.NoButton  = xtrReader.ReadString() ;
			}
		
			//------------ Testing URL —————————————————————————————
			if (xtrReader.Name == PRIVITEC_TESTING_URL_XML) {
				xtrReader.Read();
				webScript.TestingUrl = xtrReader.ReadString();
			}
			//------------ Testing web site part ——————————————————————
			if (xtrReader.Name == PRIVITEC_TESTING_SITE_XML) {
				xtrReader.Read();
				webScript.TestingSite = xtrReader.ReadString();
			}
			//------------ Testing username editbox ————————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_NAME_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestUserNameEditbox = xtrReader.ReadString();
			}
			//------------ Testing password editbox ————————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_PASSWORD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestPasswordEditbox = xtrReader.ReadString();
			}
			//------------ Testing Submit button ————————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_SUBMIT_BUTTON_XML) {
				xtrReader.Read();
				webScript.TestSubmitButton = xtrReader.ReadString();
			}
			//------------ Testing Login Error Page —————————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_LOGIN_ERROR_MESSAGE_XML) {
				xtrReader.Read();
				webScript.TestLoginErrorMessage = xtrReader.ReadString();
			}
			//------------ Testing Password Change Page —————————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_PASSWORD_CHANGE_MESSAGE_XML) {
				xtrReader.Read();
				webScript.TestPasswordChangeMessage = xtrReader.ReadString();
			}
			//------------ Testing Old Password Editbox ———————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_OLD_PASSWORD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestOldPasswordEditbox = xtrReader.ReadString();
			}
			//------------ Testing New Password Editbox ———————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_NEW_PASSWORD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestNewPasswordEditbox = xtrReader.ReadString();
			}
			//------------ Testing Confirm Password Editbox ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_CONFIRM_PASSWORD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestConfirmPasswordEditbox = xtrReader.ReadString();
			}
			//------------ Testing Submit Button ———————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_SUBMIT_BUTTON_NAME_XML) {
				xtrReader.Read();
				webScript.TestSubmitButtonName = xtrReader.ReadString();
			}
			//------------ Testing Submit OK Button ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_SUBMIT_OK_BUTTON_VALUE_XML) {
				xtrReader.Read();
				webScript.TestSubmitOkButtonValue = xtrReader.ReadString();
			}
			//------------ Testing File Transfers Link ——————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_FILE_TRANSFERS_LINK_XML) {
				xtrReader.Read();
				webScript.TestFileTransfersLink = xtrReader.ReadString();
			}
			//------------ Testing To Privitec Link ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_TO_PRIVITEC_LINK_XML) {
				xtrReader.Read();
				webScript.TestToPrivitecLink = xtrReader.ReadString();
			}
			//------------ Testing From Privitec Link ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_FROM_PRIVITEC_LINK_XML) {
				xtrReader.Read();
				webScript.TestFromPrivitecLink = xtrReader.ReadString();
			}
			//------------ Testing Up Privitec Link ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_UP_PRIVITEC_LINK_XML) {
				xtrReader.Read();
				webScript.TestUpPrivitecLink = xtrReader.ReadString();
			}
			//------------ Testing Upload Editbox ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_UPLOAD_EDITBOX_XML) {
				xtrReader.Read();
				webScript.TestUploadEditbox = xtrReader.ReadString();
			}
			//------------ Testing Upload Form Legend ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_UPLOAD_FORM_LEGEND_XML) {
				xtrReader.Read();
				webScript.TestUploadFormLegend = xtrReader.ReadString();
			}
			//------------ Testing Upload Success Message ——————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_UPLOAD_SUCCESS_MESSAGE_XML) {
				xtrReader.Read();
				webScript.TestUploadSuccessMessage = xtrReader.ReadString();
			}
			//------------ Testing Logout Link ————————————————————————
			if (xtrReader.Name == PRIVITEC_TEST_LOG_OUT_LINK_XML) {
				xtrReader.Read();
				webScript.TestLogOutLink = xtrReader.ReadString();
			}
		}


		//————————————————————————————OS, REGISTRY, AND IE SETUP————————————————————————————

		//-----------------------------Change Download Directory in Windows Registry--------------
		public void SetDownloadDirectoryInRegistry(string sDirectory)
		{
			// Writes the folder as IE's Download Directory for the current user. If the key is
			// missing, OpenSubKey returns null, SetValue throws, and the exception is only logged.
			RegistryKey rk = null;
			try 
			{
				WriteCaptureFile("Setting download directory in Windows registry", 0);
				rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer", true);			
				rk.SetValue("Download Directory", sDirectory);
				rk.Close();
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot set download directory in Windows registry", exception);
			}
			finally
			{
				// Closes the key when an exception skipped the Close inside the try.
				if (rk != null) rk.Close();
			}
		}


		//-----------Set the portal sites as trusted sites, so popups do not appear——————————————
		public void SetDomainAsTrustedSiteInRegistry()
		{
			// For each of two domains, acts only when the domain's ZoneMap key is absent: it
			// creates that key, then a www subkey with the https value set to 2. An existing
			// domain key is left as it is, even if it has no www subkey.
			RegistryKey rk = null;
			RegistryKey rk2 = null;
			
			try 
			{
				WriteCaptureFile("Setting www.claims-portal.example as trusted site in Windows registry", 0);
				rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claims-portal.example", true);

				if (rk == null)
				{
					Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claims-portal.example").Close();
					rk = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\claims-portal.example\\www");
					rk.SetValue("https", 2);
					rk.Close();
				}

				WriteCaptureFile("Setting www.payer-home.example as trusted site in Windows registry", 0);
				rk2 = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\payer-home.example", true);

				if (rk2 == null)
				{
					Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\payer-home.example").Close();
					rk2 = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\payer-home.example\\www");
					rk2.SetValue("https", 2);
					rk2.Close();
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot set Privitec domain as a trusted site", exception);
			}
			finally
			{
				if (rk != null) rk.Close();
				if (rk2 != null) rk2.Close();
			}
		}

		public void SetUrlAsAllowedSiteInRegistry(string sAllowedUrl)
		{
			// Adds the URL as a value named after it under IE's New Windows Allow key, set to 0,
			// only if no such value exists yet. A missing Allow key means nothing is written and
			// nothing is logged.
			RegistryKey rk = null;			
			try 
			{
				WriteCaptureFile("Setting URL " + sAllowedUrl + " as a trusted site, allowed to have pop-ups", 0);
				rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\New Windows\\Allow", true);
				
				if (rk != null)
				{
					if (rk.GetValue(sAllowedUrl) == null)
					{
						rk.SetValue(sAllowedUrl, 0x00);
					}
					rk.Close();
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Setting URL " + sAllowedUrl + " as a trusted site, allowed to have pop-ups", exception);
			}
			finally
			{
				if (rk != null) rk.Close();
			}
		}

		public void SetSyncMode5InRegistry()
		{
			// Sets SyncMode5 to 4 when the current user's Internet Settings key exists; a missing
			// key is skipped without any log entry.
			RegistryKey rk = null;			
			try 
			{
				WriteCaptureFile("Setting IE SyncMode5 to always check for newer web pages", 0);
				rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
				
				if (rk != null)
				{
					rk.SetValue("SyncMode5", 0x00000004);
					rk.Close();
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot set IE SyncMode5 to always check for newer versions of stored pages", exception);
			}
			finally
			{
				if (rk != null) rk.Close();
			}
		}

		//-------------Disable popup blocker----------------------------------------

		public void DisableIePopupBlocker()
		{
			// Sets the value named 1809 to 3 in zone 2 of the current user's Internet Settings;
			// the key is only opened, never created, so a missing key is skipped.
			RegistryKey rk = null;			
			try 
			{
				WriteCaptureFile("Disabling IE pop-up blocker", 0);
				rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\Zones\\2", true);
				
				if (rk != null)
				{
					rk.SetValue("1809", 0x00000003);
					rk.Close();
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot disable IE pop-up blocker", exception);
			}
			finally
			{
				if (rk != null) rk.Close();
			}
		}

		//-------------Enable Process Performance Performance Counter----------------------------

		public void EnableProcessPerformanceCounter()
		{
			// Under HKEY_LOCAL_MACHINE, sets Disable Performance Counters to 0 only when that
			// value already exists. Opening the key for writing needs write access there; when it
			// fails, the exception is logged.
			RegistryKey rk = null;			
			try 
			{
				WriteCaptureFile("Enabling the process performance counter", 0);
				rk = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\PerfProc\\Performance", true);
				
				if (rk != null)
				{
					if (rk.GetValue("Disable Performance Counters") != null)
					{
						rk.SetValue("Disable Performance Counters", 0x00000000);
					}
					rk.Close();
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot enable process performance counter", exception);
			}
			finally
			{
				if (rk != null) rk.Close();
			}
		}

		//-----------------------Check the OS to setup EnumThreadWindows method---------------
		public bool SetOSSpecifics()
		{
			// Decides by Environment.OSVersion. On the 9x platform every case returns false. On
			// NT, major 3, 4 and 5.0 fail with an error entry, while 5.x above minor 0 and every
			// 6.x pass. Example: 5.1 and 6.1 pass; 10.0 fails with only a capture entry, so no
			// error file marks that run.
			try 
			{
				OperatingSystem osVersion = Environment.OSVersion;
				WriteCaptureFile("Checking Operating System specifics (XP SP2 or Vista is required)", 0);

				switch (osVersion.Platform) 
				{
					case PlatformID.Win32Windows:
						switch (osVersion.Version.Minor) 
						{
							case 0:
								// Windows 95
								WriteCaptureFile("Using Windows 95, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows 95. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 10:
								// Windows 98
								WriteCaptureFile("Using Windows 98, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows 98. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 90:
								// Windows ME
								WriteCaptureFile("Using Windows ME, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows ME. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							default :
								WriteCaptureFile("Could Not determine Operating System!", 0);
								return false;
						}
					case PlatformID.Win32NT:
						switch (osVersion.Version.Major) 
						{
							case 3 :
								// Windows NT 3.51
								WriteCaptureFile("Using Windows NT 3.51, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows NT 3.51. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 4 :
								// Windows NT 4.0
								WriteCaptureFile("Using Windows NT 4.0, this application cannot run with this Operating System", 0);
								WriteErrorFile("This application does run with Windows NT 4.0. XP sp2 or later is needed", OS_VERSION_ERROR);
								return false;
							case 5 :
								switch(osVersion.Version.Minor) 
								{
									case 0 :
										// Windows 2000
										WriteCaptureFile("Using Windows 2000, this application cannot run with this Operating System", 0);
										WriteErrorFile("This application does run with Windows 2000. XP sp2 or later is needed", OS_VERSION_ERROR);
										return false;
									default :
										// Windows XP
										WriteCaptureFile("Using Windows XP", 0);
										return true;
								}
							case 6 :
								// Windows Vista
								WriteCaptureFile("Using Windows Vista", 0);
								return true;
							default :
								WriteCaptureFile("Could Not determine Operating System!", 0);
								return false;
						}
					default :
						WriteCaptureFile("Could Not determine Operating System!", 0);
						return false;
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot set operating system specifics", exception);
				return false;
			}
		}


		//-----------Check the IE Version so that file download process goes smoothly------------
		public bool CheckIEVersion()
		{
			RegistryKey rk = null;
			try 
			{
				// Reads IE's Version string from HKEY_LOCAL_MACHINE and parses only its first
				// character, so "8.0" gives 8. A major below 6 writes an error entry and returns
				// false; a missing key or value throws, is logged and also returns false.
				int iMajorVersion = 0;
				WriteCaptureFile("Checking Internet Explorer version (6 or later is required)", 0);

				rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer", true);			 
				string sVersion = (string)rk.GetValue("Version");
				rk.Close();
				iMajorVersion = Convert.ToInt32(sVersion.Substring(0, 1));
			
				if (iMajorVersion < 6)
				{
					WriteCaptureFile("Running Internet Explorer version " + iMajorVersion + ", cannot use application", 0);
					WriteErrorFile("Internet Explorer 6 or later is needed to run this application", IE_VERSION_ERROR);
					return false;
				}
				else
				{
					WriteCaptureFile("Running Internet Explorer version " + iMajorVersion + "", 0);
					return true;
				}
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot check IE version", exception);
				return false;
			}
			finally
			{
				if (rk != null) rk.Close();
			}
		}

		//-----------Show IE only if the debug file is present------------
		public void CheckIfAndMakeIeVisible()
		{
			try
			{
				// The marker file's presence alone decides visibility; its content is never read.
				if (File.Exists("c:\\norrimex\\ccsdebugecs.ccs"))
				{
					ieDriver.MakeVisible(true);
				}
				else
				{
					ieDriver.MakeVisible(false);
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Cannot check IE visibility", exception);
			}
		}

		//————————————————————————————NAVIGATION, LOGIN AND DOWNLOAD———————————————————————————————


		//——————————————————————————————Production URL and Navigation————————————————————————————

		/*******************************************************
				Navigate to the production URL
		*******************************************************/
		public bool NavigateToProductionWebsite()
		{
			// Success means only that the page lacks this exact error text after the page loads;
			// any other failure page still counts as retrieved.
			try
			{
				WriteActivityFile("Navigating to URL " + webScript.ProductionUrl);
				WriteCaptureFile("Navigating to URL " + webScript.ProductionUrl, 0);
				ieDriver.NavigateToUrl(webScript.ProductionUrl, true);
				Thread.Sleep(1000);
		
				if (ieDriver.CheckPageForError("The requested URL could not be retrieved"))
				{			
					WriteActivityFile("The URL " + webScript.ProductionUrl + " could not be retrieved!");
					WriteCaptureFile("The URL " + webScript.ProductionUrl + " could not be retrieved", 0);
					WriteErrorFile("The URL " + webScript.ProductionUrl + " could not be retrieved!", URL_ACCESS_ERROR);
					return false;
				}
				WriteActivityFile("The URL " + webScript.ProductionUrl + " was retrieved");
				WriteCaptureFile("The URL " + webScript.ProductionUrl + " was retrieved", 0);
				Thread.Sleep(1000);
				return true;
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot navigate to URL", exception);
				return false;
			}
		}

		/*******************************************************
				Login to the production website
		*******************************************************/
		public bool LoginToProductionWebsite()
		{
			// Fills the script's name and password fields, clicks login and judges failure only by
			// the InvalidUsername text. bDoingLogin is set first and stays set after a failure, so
			// a later delete-confirmation dialog is still treated as a login error.
			try 
			{
				WriteActivityFile("Logging on to Privitec website");
				bDoingLogin = true;
				WriteCaptureFile("Setting the login edit box '"+ webScript.NameEditbox + "' with user name '" + sLogin + "'", 0);
				ieDriver.EditboxSet(webScript.NameEditbox, sLogin);
				WriteCaptureFile("Setting the password edit box '"+ webScript.PasswordEditBox + "' with password '********'", 0);
				ieDriver.EditboxSet(webScript.PasswordEditBox, sPassword);
				WriteCaptureFile("Clicking the login button '" + webScript.LoginButton + "' to submit login ID and password", 0);
				ieDriver.ClickButton(webScript.LoginButton, true);
				Thread.Sleep(1000);
				
				WriteCaptureFile("Checking for valid login", 0);
				if (ieDriver.CheckPageForError(webScript.InvalidUsername))
				{			
					WriteActivityFile("Login was unsuccessful, invalid user name or password!");
					WriteCaptureFile("Login was unsuccessful, invalid user name or password", 0);
					WriteErrorFile("Login was unsuccessful, invalid user name or password!", USER_LOGIN_ERROR);
					Thread.Sleep(1000);
					return false;
				}

				WriteActivityFile("Login was successful!");
				WriteCaptureFile("Login was successful", 0);
				Thread.Sleep(1000);
				return true;
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot login to website", exception);
				return false;
			}
		}


		//—————————————————————————————Upload and Download Section———————————————————————————————


		/*******************************************************
				Navigate to file transfers section
		*******************************************************/
		public bool GotoUploadDownloadSection()
		{
			// ClickLink's result shows whether the link was found; only after a found link does
			// bDoingLogin go false, which returns delete-confirmation dialogs to the sAllowDelete
			// rule.
			bool bRetval = false;
			try
			{
				WriteActivityFile("Accessing file upload/download page");
				WriteCaptureFile("Clicking on the link '" + webScript.UploadDownloadLink + "' to go to upload/download section", 0);
				bRetval = ieDriver.ClickLink(webScript.UploadDownloadLink, true);

				if (!bRetval)
				{
					WriteCaptureFile("Upload/Download link could not be found, cannot go to upload/download section", 0);
					WriteErrorFile("Cannot access file upload/download page", PAGE_LOAD_ERROR);
					return false;
				}
				
				WriteCaptureFile("Upload/Download link clicked", 0);
				bDoingLogin = false;
				return true;
			}
			catch (Exception exception)
			{
				WriteExceptionError("Cannot access file Upload/Download page", exception);
				return false;
			}
		}


		//—————————————————————————Upload Files—————————————————————————————————

		/*******************************************************
				Load file to upload folder and upload
		*******************************************************/
		public bool UploadFilesForProduction()
		{
			// The folder is listed before the try, so an exception from GetFiles reaches the
			// constructor instead of being logged here.
			DirectoryInfo mydir = new DirectoryInfo(webScript.UploadDirectory);
			FileInfo[] mfile = mydir.GetFiles("*.*");
			iFilesUploaded = 0;

			try
			{
				WriteActivityFile("Uploading claim(s) file");
				WriteCaptureFile("Entering claim file upload process", 0);
				foreach(FileInfo fData in mfile)
				{
					// Set before the edit box click opens the file chooser, because the timer
					// thread copies this path into the chooser and then clicks Open.
					sCurrentUploadFile = fData.FullName;
					WriteActivityFile("Uploading claims file '" + sCurrentUploadFile + "'");
					WriteCaptureFile("Uploading file '" + sCurrentUploadFile + "' to PriviTec", 0);
					// The file name is filled into the choose file dialog by the pop-up timer
					WriteCaptureFile("Setting upload edit box '" + webScript.UploadEditboxName + "' with '" + sCurrentUploadFile + "'", 0);
					ieDriver.EditboxClick(webScript.UploadEditboxName);
					// With the timer at 1000 ms, this pause gives the timer thread about one tick
					// to fill and close the chooser before the upload button is clicked.
					Thread.Sleep(1000);
					WriteCaptureFile("Clicking upload button '" + webScript.UploadButtonName + "' to submit file '" + sCurrentUploadFile + "'", 0);
					ieDriver.ClickButton(webScript.UploadButtonName, true);
					// As on the testing site, only a file confirmed by the success message is
					// deleted. A file the site rejected stays for the next run.
					if (ieDriver.CheckPageForMessage(webScript.TestUploadSuccessMessage))
					{
						iFilesUploaded ++;
						WriteCaptureFile("" + iFilesUploaded + " Files have now been uploaded", 0) ;
						WriteActivityFile("Claims file " + sCurrentUploadFile + " uploaded");
						WriteCaptureFile("Deleting " + sCurrentUploadFile + "from Norrimex upload folder", 0);
						fData.Delete();
					}
				}
				Thread.Sleep(1000);
				WriteActivityFile("Claim(s) file uploaded process complete");
				WriteCaptureFile("Claim file upload process completed, " + iFilesUploaded + " files have been uploaded", 0);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not upload file", exception);
				return false;
			}

			// Go back to upload download page
			try
			{
				Thread.Sleep(1000);
				WriteCaptureFile("Going back to file upload/download page", 0);
				// Clicks a link whose text is literally 'here' to return to the upload/download
				// page; a failure here returns false even though the uploads are already done.
				ieDriver.ClickLink("here", true);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not return to file upload/download page", exception);
				return false;
			}
			return true;
		}


		/*******************************************************
				Download the reports from the website
		*******************************************************/		// THIS WORKS WITH THE MATCHING OF AN ARRAY
		public bool DownLoadFilesForProduction()
		{
			// Room for 100 names filled by GetExactFileNames; slots it leaves null are skipped in
			// the download loop.
			string[] sDownloadFileNames = new string[100];

			// Check the download folder for already downloaded files
			DirectoryInfo mydir = new DirectoryInfo(webScript.DownloadDirectory);
			// The folder is listed before the site is searched, and these files are deleted
			// afterwards, so later counts in WaitForFileDownload reflect only new downloads.
			FileInfo[] mfile = mydir.GetFiles("*.*");

			iFilesDownloaded = 0;

			// Get file names and put into array list
			try
			{
				Thread.Sleep(1000);
				WriteActivityFile("Searching for files available for downloading");
				WriteCaptureFile("Searching for files available for downloading", 0);
				// Fills sDownloadFileNames from the current page, with sDownloadTypeList as the
				// filter.
				ieDriver.GetExactFileNames(sDownloadFileNames, sDownloadTypeList);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not search for files for downloading", exception);
				return false;
			}

			// Empty the directory first
			try
			{
				WriteCaptureFile("Emptying download directory of previously downloaded files", 0);
				foreach(FileInfo fData in mfile)
				{
					// An empty folder lets WaitForFileDownload detect each download by the file
					// count reaching iFilesDownloaded + 1. Example: after two downloads, the third
					// is seen when the folder holds 3 files.
					fData.Delete();
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not empty download folder", exception);
				return false;
			}

			// Go through each name in the array and download the file
			try
			{
				WriteCaptureFile("Begin looping through file name links for downloading", 0);
				foreach (string sName in sDownloadFileNames) 
				{
					if (sName != null && sName.Length > 0)
					{	
						// A name containing .TXT.ERR in any letter case is never clicked for
						// download.
						if (sName.ToUpper().IndexOf(".TXT.ERR") == -1)
						{							
							// Toggle flags before loop
							bFileDownloadDialog = false;
							bSaveFileAsDialog = false;
							bDownloadCompleteDialog = false;

							WriteActivityFile("Downloading file '" + sName + "'");
							WriteCaptureFile("Clicking link to download file'" + sName + "'", 0);

							// Click on link to download
							if (ieDriver.ClickLink(sName, false))
							{
								// WaitForFileDownload returns true even on timeout, so the loop
								// always moves on to the next name; a link that was not found
								// skips the wait.
								WaitForFileDownload();
								WriteCaptureFile("" + iFilesDownloaded + " Files have now been downloaded", 0);
								WriteActivityFile("File '" + sName + "' downloaded");
							}
						}
					}
				}

				Thread.Sleep(1000);
				WriteCaptureFile("Report file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);
				// The caller removes files from the site only on true, that is, when at least one
				// file arrived in the folder.
				if (iFilesDownloaded > 0) return true;
				else return false;
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not complete file download process", exception);
				return false;
			}
		}

		// Watch for the download dialogs, wait 20 seconds then return to execute next download step
		public bool WaitForFileDownload()
		{
			// Polls the download folder once a second, up to 20 polls. A dialog flag set by the
			// timer thread resets the count; the for-increment follows, so a reset allows 19 more
			// polls. Returns true once the folder holds iFilesDownloaded + 1 or more files and
			// stores that count. On timeout it also returns true but leaves iFilesDownloaded
			// unchanged.
			int iIterations = 0;
			WriteCaptureFile("Waiting for file download of file #" + (iFilesDownloaded + 1), 0);
			WriteCaptureFile("Waiting for file download dialog", 0);

			// Check the download folder for already downloaded file count
			DirectoryInfo mydir = new DirectoryInfo(webScript.DownloadDirectory);
			// This first listing feeds only the capture message; the loop takes a fresh listing on
			// every poll.
			FileInfo[] mfile = mydir.GetFiles("*.*");

			WriteCaptureFile("Files in download directory: " + mfile.Length, 0);

			for(; iIterations < 20; iIterations ++)
			{
				Thread.Sleep(1000);

				// Get snapshot last download count 
				DirectoryInfo mydir2 = new DirectoryInfo(webScript.DownloadDirectory);
				FileInfo[] mfile2 = mydir2.GetFiles("*.*");

				if (bFileDownloadDialog)
				{
					iIterations = 0;
					WriteCaptureFile("File Download dialog seen, waiting for Save As dialog", 0);
					bFileDownloadDialog = false;
				}
				if (bSaveFileAsDialog)
				{
					iIterations = 0;
					WriteCaptureFile("Save As dialog seen, waiting for Download Complete dialog", 0);
					bSaveFileAsDialog = false;
				}
				if (bDownloadCompleteDialog)
				{
					iIterations = 0;
					WriteCaptureFile("Download Complete dialog seen, waiting for new file", 0);
					bDownloadCompleteDialog = false;
				}
				// Check for file count increase
				if (mfile2.Length == (iFilesDownloaded + 1)) // Equals
				{
					WriteCaptureFile("File #" + (iFilesDownloaded + 1) + " downloaded", 0);
					// Update number of files
					iFilesDownloaded = mfile2.Length;
					return true;
				}
				// More files than expected still counts as success, and iFilesDownloaded jumps to
				// the full count. Example: expecting 3 with 4 present sets it to 4, so the next
				// download waits for 5.
				if (mfile2.Length > (iFilesDownloaded + 1)) // Greater
				{
					WriteCaptureFile("File count overrun, download count: " + iFilesDownloaded + ", Files in directory: " + mfile2.Length + "", 0);
					// Still download was successful
					// Update number of files
					iFilesDownloaded = mfile2.Length;
					return true;
				}
			}
			WriteCaptureFile("Time out waiting for download process", 0);
			// Consider this a time out, but not a failure
			return true;
		}

		// Check if the file was downloaded and saved
		public bool CheckIfFileDownloaded(string sFileName)
		{
			// Check the download folder for already downloaded files
			DirectoryInfo mydir = new DirectoryInfo(webScript.DownloadDirectory);
			// Matches by name prefix, so a file named "r1.997" or "r1.997.tmp" both count for the
			// name "r1.997"; an empty name matches any file.
			FileInfo[] mfile = mydir.GetFiles("*");

			foreach (FileInfo fData in mfile) 
			{
				if (fData.Name.StartsWith(sFileName))
				{
					return true;
				}
			}
			return false;
		}


		/*******************************************************
				Remove downloaded files from the website
		*******************************************************/
		// Also removes the ".txt" at the end of each file name not found, and replaces with correct extension
		public bool RemoveDownloadedFiles()
		{
			// Renames each file in the download folder to drop a trailing .txt and a bracketed
			// counter, then ticks its checkbox on the site by the new name. After the loop it
			// clicks the delete button once, and the timer thread answers the confirmation
			// according to sAllowDelete.
			string sFileName;
			string sFileNameRootDrive;

			// Check the download folder for already downloaded files
			DirectoryInfo mydir = new DirectoryInfo(webScript.DownloadDirectory);
			FileInfo[] mfile = mydir.GetFiles("*.*");

			// Go through each name in the array and remove the failed file
			try
			{
				WriteActivityFile("Removing downloaded file(s) from website");
				WriteCaptureFile("Entering remove download files process", 0);
				foreach(FileInfo fData in mfile)
				{
					sFileName = fData.Name;
					WriteCaptureFile("Checking for file '" + sFileName + "'", 0);

					// Names containing .TXT.ERR keep their name but are still ticked for deletion
					// below.
					if (sFileName.ToUpper().IndexOf(".TXT.ERR") == -1)
					{
						// Find files that have lost ".txt" from the name
						if (sFileName.IndexOf(".txt") > 0)
						{
							// Remove .txt in files
							WriteCaptureFile("Removing .txt from '" + sFileName + "'", 0);

							// Each TrimEnd removes every trailing occurrence of its character, in
							// the order t, x, t, dot. Example: "R5[1].txt" becomes "R5[1]", and
							// the bracket step below then gives "R5".
							sFileName = sFileName.TrimEnd('t');
							sFileName = sFileName.TrimEnd('x');
							sFileName = sFileName.TrimEnd('t');
							sFileName = sFileName.TrimEnd('.');

							// Remove ending number
							if ((sFileName.IndexOf("[") > 0) && (sFileName.IndexOf("]") > 0))
							{
								WriteCaptureFile("Removing [#] from '" + sFileName + "'", 0);
								// Removes exactly three characters from the first "[", which
								// covers a one-digit counter such as "[1]"; the "[" must also not
								// be the first character of the name.
								sFileName = sFileName.Remove(sFileName.IndexOf("["), 3);
							}

							// Plain concatenation, so DownloadDirectory must end with a separator.
							// MoveTo throws if the target name already exists, which ends the loop
							// through the catch and skips the delete click.
							sFileNameRootDrive = webScript.DownloadDirectory + sFileName;

							fData.MoveTo(sFileNameRootDrive);
						}
						else if ((sFileName.IndexOf("[") > 0) && (sFileName.IndexOf("]") > 0))
						{
							// Remove [#] in files
							WriteCaptureFile("Removing [#] from '" + sFileName + "'", 0);
							sFileName = sFileName.Remove(sFileName.IndexOf("["), 3);

							sFileNameRootDrive = webScript.DownloadDirectory + sFileName;

							fData.MoveTo(sFileNameRootDrive);
						}

					}

					WriteCaptureFile("Clicking check box for file '" + fData.Name + "'", 0);
					// After MoveTo, fData.Name reports the new name, so the checkbox is looked up
					// by the renamed file, and unrenamed files by their original name.
					ieDriver.CheckToClickCheckbox(fData.Name, false);

				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not click check box for file delete", exception);
				return false;
			}

			try
			{
				WriteCaptureFile("Clicking delete button '" + webScript.DeleteButtonName + "'", 0);
				// The confirmation that follows is answered by the timer thread: OK only when
				// sAllowDelete is "Y", otherwise Cancel. The four-second pause below gives it time
				// before the caller logs out.
				ieDriver.ClickButton(webScript.DeleteButtonName, false);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not click delete selected files button", exception);
				return false;
			}
			
			Thread.Sleep(4000);
			WriteCaptureFile("Remove download files process completed successfully", 0);
			return true;
		}


		//————————————————————————————WEB AGENT FINISH UP———————————————————————————

		/*******************************************************
				Log out of the website
		*******************************************************/
		public void LogoutFromWebsite()
		{
			// Uses the literal link text Logout rather than a script value; failures are only
			// logged, and the run continues to QuitWebEcs.
			try
			{
				WriteActivityFile("Logging out from Privitec Website");
				WriteCaptureFile("Logging out from Privitec Website", 0);
				Thread.Sleep(1000);
				ieDriver.ClickLink("Logout", false);
				Thread.Sleep(1000);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not log out from website", exception);
			}
		}

		/*******************************************************
				Exit web ecs agent
		*******************************************************/
		public void QuitWebEcs()
		{
			// Any existing error file, legacy or new, marks the run as unsuccessful in the closing
			// capture entry; mode 2 closes the capture writer before the done file appears.
			if (File.Exists(ECS_ERROR_FILE) || File.Exists(ECS_ERROR_LOG))
			{
				WriteCaptureFile("Privitec WebEcs Agent Did NOT Finish Successfully", 2);
			}
			else
			{
				WriteCaptureFile("Privitec WebEcs Agent Finished Successfully", 2);
			}
			WriteDoneFile();
		}




	//————————————————————————————————————TESTING———————————————————————————————————

		public bool NavigateToTestingWebsite()
		{

			// Same check as the production navigation, against TestingUrl, with an extra
			// one-second pause before a failure returns.
			try
			{
				WriteActivityFile("Navigating to URL " + webScript.TestingUrl);
				WriteCaptureFile("Navigating to URL " + webScript.TestingUrl, 0);
				ieDriver.NavigateToUrl(webScript.TestingUrl, true);
				Thread.Sleep(1000);
		
				if (ieDriver.CheckPageForError("The requested URL could not be retrieved"))
				{			
					WriteActivityFile("The URL " + webScript.TestingUrl + " could not be retrieved!");
					WriteCaptureFile("The URL " + webScript.TestingUrl + " could not be retrieved", 0);
					WriteErrorFile("The URL " + webScript.TestingUrl + " could not be retrieved!", URL_ACCESS_ERROR);
					Thread.Sleep(1000);
					return false;
				}
				WriteActivityFile("The URL " + webScript.TestingUrl + " was retrieved");
				WriteCaptureFile("The URL " + webScript.TestingUrl + " was retrieved", 0);
				Thread.Sleep(1000);
				return true;
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot navigate to URL", exception);
				return false;
			}
		}

		public bool LoginToTestingWebsite()
		{
			// First looks for the logout link text on the page; finding it means a session is
			// still open, so it logs out before filling the login form.
			try 
			{
				WriteActivityFile("Logging On to Privitec testing website");
				bDoingLogin = true;

				// Check if still logged on from last instance, and log out
				if (ieDriver.CheckPageForMessage(webScript.TestLogOutLink))
				{
					WriteCaptureFile("Did not log out from last session", 0);
					ieDriver.ClickLink(webScript.TestLogOutLink, true);
					Thread.Sleep(1000);
				}

				WriteCaptureFile("Setting the login edit box '"+ webScript.TestUserNameEditbox + "' with user name '" + sLogin + "'", 0);
				ieDriver.EditboxSet(webScript.TestUserNameEditbox, sLogin);
				WriteCaptureFile("Setting the password edit box '"+ webScript.TestPasswordEditbox + "' with password '********'", 0);
				ieDriver.EditboxSet(webScript.TestPasswordEditbox, sPassword);
				WriteCaptureFile("Clicking the submit button '" + webScript.TestSubmitButton + "' to submit user name and password for login", 0);
				ieDriver.ClickButton(webScript.TestSubmitButton, true);
				Thread.Sleep(1000);
				
				WriteCaptureFile("Checking for valid login", 0);
				if (ieDriver.CheckPageForError(webScript.TestLoginErrorMessage))
				{			
					WriteActivityFile("Login was unsuccessful, invalid user name or password!");
					WriteCaptureFile("Login was unsuccessful, invalid user name or password", 0);
					WriteErrorFile("Login was unsuccessful, invalid user name or password!", USER_LOGIN_ERROR);
					Thread.Sleep(1000);
					return false;
				}

				// Check for password change request
				WriteCaptureFile("Checking for password change request", 0);
				// A password change request returns false without an error file entry; the caller
				// then treats the login as failed and skips logout.
				if (ieDriver.CheckPageForError(webScript.TestPasswordChangeMessage))
				{			
					WriteActivityFile("Password change requested by website");
					WriteCaptureFile("Password change requested by website", 0);
					Thread.Sleep(1000);
					return false;
				}

				WriteActivityFile("Login was successful!");
				WriteCaptureFile("Login was successful", 0);
				Thread.Sleep(1000);
				return true;
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot login to website", exception);
				return false;
			}
		}

		/// <summary>
		/// Fills the old field with sPassword and the new and confirm fields with sNewPassword,
		/// then clicks the button matched by both name and value; success is assumed once the click
		/// returns.
		/// </summary>
		public bool ChangePasswordForTesting()
		{
			try 
			{
				WriteActivityFile("Changing Password for Privitec testing website");
				WriteCaptureFile("Setting the old password edit box '"+ webScript.TestOldPasswordEditbox + "' with '********'", 0);
				ieDriver.EditboxSet(webScript.TestOldPasswordEditbox, sPassword);
				WriteCaptureFile("Setting the new password edit box '"+ webScript.TestNewPasswordEditbox + "' with '********'", 0);
				ieDriver.EditboxSet(webScript.TestNewPasswordEditbox, sNewPassword);
				WriteCaptureFile("setting the confirm password edit box '"+ webScript.TestConfirmPasswordEditbox + "' with '********'", 0);
				ieDriver.EditboxSet(webScript.TestConfirmPasswordEditbox, sNewPassword);
				WriteCaptureFile("Clicking Submit OK button the change password", 0);
				ieDriver.ClickButtonWithValue(webScript.TestSubmitButtonName, webScript.TestSubmitOkButtonValue, true);
				Thread.Sleep(1000);
				return true;
			} 
			catch (Exception exception) 
			{
				WriteExceptionError("Cannot change password for testing website", exception);
				return false;
			}
		}


		/// <summary>
		/// A false result from ClickLink means the link was not found, which is recorded as a page
		/// load error.
		/// </summary>
		public bool NavigateToFileTransferPageForTesting()
		{
			try
			{
				WriteActivityFile("Accessing file transfer page for testing");
				WriteCaptureFile("Clicking on the link '" + webScript.TestFileTransfersLink + "' to go to file transfer page for testing", 0);
				if (ieDriver.ClickLink(webScript.TestFileTransfersLink, true))
				{
					WriteCaptureFile("File transfer page link clicked", 0);
					Thread.Sleep(1000);
					return true;
				}
				else
				{
					WriteCaptureFile("Cannot access file transfer page, link could not be found", 0);
					WriteErrorFile("Cannot access file transfer page", PAGE_LOAD_ERROR);
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Cannot access file transfer page", exception);
				return false;
			}
		}

		public bool LoadToPrivitecDirectory()
		{
			try
			{
				WriteActivityFile("Loading 'To Privitec' directory");
				WriteCaptureFile("Clicking on the link '" + webScript.TestToPrivitecLink + "' for 'To Privitec' directory", 0);
				if (ieDriver.ClickLink(webScript.TestToPrivitecLink, true))
				{
					WriteCaptureFile("'To Privitec' directory loaded", 0);
					Thread.Sleep(1000);
					return true;
				}
				else
				{
					WriteCaptureFile("'To Privitec' directory could not be loaded", 0);
					WriteErrorFile("'To Privitec' directory could not be loaded", PAGE_LOAD_ERROR);
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("'To Privitec' directory could not be loaded", exception);
				return false;
			}
		}

		public bool LoadFromPrivitecDirectory()
		{
			try
			{
				WriteActivityFile("Loading 'From Privitec' directory");
				WriteCaptureFile("Clicking on the link '" + webScript.TestFromPrivitecLink + "' for 'From Privitec' directory", 0);
				if (ieDriver.ClickLink(webScript.TestFromPrivitecLink, true))
				{
					WriteCaptureFile("'From Privitec' directory loaded", 0);
					Thread.Sleep(1000);
					return true;
				}
				else
				{
					WriteCaptureFile("'From Privitec' directory could not be loaded", 0);
					WriteErrorFile("'From Privitec' directory could not be loaded", PAGE_LOAD_ERROR);
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("'From Privitec' directory could not be loaded", exception);
				return false;
			}
		}

		/// <summary>
		/// Clicks a link with the literal text Up rather than the script's TestUpPrivitecLink
		/// value.
		/// </summary>
		public bool BackUpFromPrivitecDirectory()
		{
			try
			{
				WriteActivityFile("Backing 'Up' from current Privitec directory");
				WriteCaptureFile("Clicking on the link 'Up' for 'From Privitec' directory", 0);
				if (ieDriver.ClickLink("Up", true))
				{
					WriteCaptureFile("Back 'Up' to Privitec directory selection", 0);
					Thread.Sleep(1000);
					return true;
				}
				else
				{
					WriteCaptureFile("Could not back 'Up' to Privitec directory selection", 0);
					WriteErrorFile("Could not back 'Up' to Privitec directory selection", PAGE_LOAD_ERROR);
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not back 'Up' to Privitec directory selection", exception);
				return false;
			}
		}

		// THIS HAS BEEN CHANGED TO EDIT BOX SET/ BUTTON CLICK
		public bool UploadEcsClaimsFilesForTesting()
		{
			// Unlike production, the path is typed straight into the page's upload box and the
			// form is submitted by its legend text, so no file chooser is involved;
			// sCurrentUploadFile is still set.
			DirectoryInfo mydir = new DirectoryInfo(webScript.UploadDirectory);
			FileInfo[] mfile = mydir.GetFiles("*.*");
			iFilesUploaded = 0;

			try
			{
				WriteActivityFile("Uploading claim(s) file");
				WriteCaptureFile("Entering claim file upload process", 0);
				foreach(FileInfo fData in mfile)
				{
					sCurrentUploadFile = fData.FullName;
					WriteActivityFile("Uploading claims file '" + sCurrentUploadFile + "'");
					WriteCaptureFile("Uploading file '" + sCurrentUploadFile + "' to PriviTec", 0);
					// Using EditSet method replaced Automate Dialog because this was more reliable
					// Automate process is still used for other function calls
					WriteCaptureFile("Setting upload edit box '" + webScript.TestUploadEditbox + "' with '" + sCurrentUploadFile + "'", 0);
					ieDriver.EditboxClickAndSet(webScript.TestUploadEditbox, sCurrentUploadFile);
					Thread.Sleep(1000);
					WriteCaptureFile("Submitting form with legend '" + webScript.TestUploadFormLegend + "'", 0);
					ieDriver.SubmitFormByLegend(webScript.TestUploadFormLegend, false);
					// The page must finish loading before the success text is checked; a file
					// without that text is kept in the folder for the next run.
					ieDriver.WaitForPage();
					if (ieDriver.CheckPageForMessage(webScript.TestUploadSuccessMessage))
					{
						iFilesUploaded ++;
						WriteCaptureFile("" + iFilesUploaded + " Files have now been uploaded", 0) ;
						WriteActivityFile("Claims file '" + fData.Name + "' uploaded");
						WriteCaptureFile("Deleting '" + fData.Name + "' from Norrimex upload folder", 0);
						fData.Delete();
					}
				}
				Thread.Sleep(1000);
				WriteActivityFile("Claim(s) file uploaded process complete");
				WriteCaptureFile("Claim file upload process completed, " + iFilesUploaded + " files have been uploaded", 0);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not upload file", exception);
				return false;
			}
			Thread.Sleep(1000);
			return true;
		}


		public bool DownloadEcsReportFilesForTesting()
		{
			// i indexes sDownloadFilePaths in step with the foreach over sDownloadFileNames; it
			// grows for every slot, empty ones included, so both arrays stay aligned.
			int i = 0;
			string sFileDownload = "";
			string sFileLink = "";
			string sFileName = "";
			string sLocalFilePath = "";
			// Room for 500 entries each; GetFileNamesAndLinks fills paths and link markup into
			// matching slots.
			string[] sDownloadFilePaths = new string[500];
			string[] sDownloadFileNames = new string[500];

			// Check the download folder for already downloaded files
			DirectoryInfo mydir = new DirectoryInfo(webScript.DownloadDirectory);
			FileInfo[] mfile = mydir.GetFiles("*.*");

			iFilesDownloaded = 0;

			// Get file names and put into array list
			try
			{
				WriteActivityFile("Beginning File Download Process");
				WriteCaptureFile("Entering report files download process for testing", 0);
				Thread.Sleep(1000);
				WriteActivityFile("Searching for files available for downloading");
				WriteCaptureFile("Collecting file name links that need to be downloaded", 0);
				ieDriver.GetFileNamesAndLinks(sDownloadFilePaths, sDownloadFileNames, sDownloadTypeList);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not get list of files for download", exception);
				return false;
			}

			// Empty the directory first
			try
			{
				WriteCaptureFile("Emptying download directory of previously downloaded files", 0);
				foreach(FileInfo fData in mfile)
				{
					fData.Delete();
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not empty download folder", exception);
				return false;
			}

			// Go through each name in the array and click link to download the file
			try
			{
				foreach (string sLink in sDownloadFileNames) 
				{
					if (sLink != null && sLink.Length > 0)
					{
						WriteCaptureFile("Attempting to download file '" + sDownloadFilePaths.GetValue(i) + "'", 0);
						WriteCaptureFile("Trying to determine file path from HTML link", 0);

						WriteCaptureFile("Remove prefix from '" + sLink + "'", 0);
						// Takes the text between the first two double quotes of the link markup.
						// Example: for <a href="a/b/name"> the Remove leaves a/b/name"> and the
						// Substring leaves a/b/name. Markup without a quote makes Substring throw,
						// which ends the whole loop through the catch.
						sFileLink = sLink.Remove(0, sLink.IndexOf("\"") + 1);
						WriteCaptureFile("Remove suffix from '" + sFileLink + "'", 0);
						sFileLink = sFileLink.Substring(0, sFileLink.IndexOf("\""));
						WriteCaptureFile("File Path is '" + sFileLink + "'", 0);

						// The relative link is joined directly to TestingSite, so the separator
						// between them must come from one of the two values.
						sFileDownload = webScript.TestingSite + sFileLink;

						// Get the file name only
						sFileName = sFileLink.Substring(sFileLink.LastIndexOf(@"/") + 1,
						sFileLink.Length - sFileLink.LastIndexOf("/") - 1);
						// The part after the last slash (name from a/b/name) is joined to
						// DownloadDirectory, which must end with a separator.
						sLocalFilePath = webScript.DownloadDirectory + sFileName;

						WriteActivityFile("Attempting to download file '" + sFileName + "'");
						WriteCaptureFile("Download from '" + sFileDownload + "'", 0);
						WriteCaptureFile("Download to '" + sLocalFilePath + "'", 0);

						// Download the file
						ieDriver.DownloadFile(sFileDownload, sLocalFilePath);
						Thread.Sleep(1000);

						// Success is judged by a file name prefix in the download folder after a
						// one-second pause, not by any result from DownloadFile.
						if (CheckIfFileDownloaded(sFileName))
						{
							iFilesDownloaded ++;
							WriteCaptureFile("File downloaded successfully, " + iFilesDownloaded + " Files have now been downloaded", 0);
							WriteActivityFile("File '" + sFileName + "' downloaded successfully");
						}
						else
						{
							WriteCaptureFile("File download failed", 0);
							WriteActivityFile("File '" + sFileName + "' download failure");
						}

						Thread.Sleep(1000);

					}
					i ++;
				}
				Thread.Sleep(1000);
				WriteCaptureFile("Report file download process completed, " + iFilesDownloaded + " files have been downloaded", 0);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not complete file download process", exception);
				return false;
			}
			// Returns true even when nothing arrived; the testing branch ignores this result
			// anyway.
			return true;
		}


		//—————————————————————————————Logout—————————————————————————————————

		/*******************************************************
				Logout Of Privitec testing site
		*******************************************************/
		public void LogoutFromTestingWebsite()
		{
			// Uses the script's TestLogOutLink text; failures are only logged.
			try
			{
				WriteActivityFile("Logging out from Privitec testing website");
				WriteCaptureFile("Logging out from Privitec testing website", 0);
				Thread.Sleep(1000);
				ieDriver.ClickLink(webScript.TestLogOutLink, false);
				Thread.Sleep(2000);
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not log out from testing website", exception);
			}
			
		}




		// -------Sets how often the website is checked for popup with answer to answer-——-
		public int AnswerInterval
		{
			// The setter pushes the value to AnswerTimer, so the timer must exist before the first
			// set; the timer rejects a value of 0 or less with an exception.
			get
			{
				return iAnswerTimerInterval;
			}
			set
			{
				iAnswerTimerInterval = value;
				AnswerTimer.Interval = iAnswerTimerInterval;
			}
		}

		//———————————————————————————Timer and method of looking for IE pop-up—————————————————————

		public void OnTimerAnswerPopup(Object oSource, ElapsedEventArgs argElapsedEvent)
		{
			// The timer stops for the whole scan so ticks cannot overlap, and restarts at the end;
			// if CheckForUserAbort ends the process, the restart is never reached. On XP the
			// Process class is used until it has failed once; otherwise the toolhelp path runs.
			DisableAnswerTimer();

			if (osControl.bOsIsXp && bProcessClassDisabled)
			{
				SearchForIeProcessOnVista();
			}
			else if (osControl.bOsIsXp && !bProcessClassDisabled)
			{
				SearchForIeProcessOnXp();
			}
			else
			{
				SearchForIeProcessOnVista();
			}
			CheckForUserAbort();
			EnableAnswerTimer();
		}

		//**************************Timer control methods for pop-up answering**********************
		protected void EnableAnswerTimer()
		{
			AnswerTimer.Enabled = true;
		}
		protected void DisableAnswerTimer()
		{
			AnswerTimer.Enabled = false;
		}

		//——————————————————————————****Vista*****-—Get the IE process-——————-—————————————————————————

		// Uses a Win32 toolhelp snapshot instead of the Process class
		public void SearchForIeProcessOnVista()
		{
			// Takes one snapshot of processes and threads. For each process named iexplore.exe in
			// any case, it walks every thread in the snapshot, not only that process's threads,
			// and checks their windows; with two IE processes each thread is checked twice. The
			// finally closes the snapshot handle on every path.
			IntPtr hSnapshot = IntPtr.Zero;
			try
			{
				hSnapshot = NativeWin32.CreateToolhelp32Snapshot(
									NativeWin32.TH32CS_SNAPPROCESS | NativeWin32.TH32CS_SNAPTHREAD, 0);
				NativeWin32.PROCESSENTRY32 peProcessEntry;
				peProcessEntry = new NativeWin32.PROCESSENTRY32();
				// dwSize has to hold the structure's size before Process32First, which rejects an
				// entry whose size field is not set.
				peProcessEntry.dwSize = (uint)Marshal.SizeOf(typeof(NativeWin32.PROCESSENTRY32));

				if (!NativeWin32.Process32First(hSnapshot, ref peProcessEntry))
				{
					return;
				}

				do
				{
					if (string.Compare(peProcessEntry.szExeFile, "iexplore.exe", true) == 0)
					{
						SearchForPopupToAnswerOnVista(hSnapshot);
					}
				} while (NativeWin32.Process32Next(hSnapshot, ref peProcessEntry));
			}
			catch (Exception exception)
			{
				WriteExceptionError("Could not get handle to IE process or enumerate IE pop-up threads for Vista", exception);
			}
			finally
			{
				NativeWin32.CloseHandle (hSnapshot);
				hSnapshot = IntPtr.Zero;
			}
		}

		// Uses a Win32 toolhelp snapshot instead of the Process class
		public void SearchForPopupToAnswerOnVista(IntPtr hSnapshot)
		{
			try
			{
				// Thread32First restarts the snapshot's thread list on each call, so every IE
				// process match walks the full list from the start; exceptions pass up to the
				// caller.
				NativeWin32.THREADENTRY32 teThreadEntry;
				teThreadEntry = new NativeWin32.THREADENTRY32();
				teThreadEntry.dwSize = (uint)Marshal.SizeOf(typeof(NativeWin32.THREADENTRY32)); 

				if(!NativeWin32.Thread32First(hSnapshot, ref teThreadEntry))
				{
					return;
				}

				do
				{
					NativeWin32.EnumThreadProc callback = new NativeWin32.EnumThreadProc(EnumThreadWindowsProc);
					NativeWin32.EnumThreadWindows(teThreadEntry.th32ThreadId, callback, IntPtr.Zero);
				} while(NativeWin32.Thread32Next(hSnapshot, ref teThreadEntry));
			}
			catch
			{
				throw;

//				The try/catch is caught in the caller SearchForIeProcessOnVista and handles closing process handle
			}
		}

		//-------------------------****XP*****-Get the IE process-------------------------

		// Uses the Process class, Process class throws; StackWalk failed, Too many levels of CAS demands
		// Fails on first call to IsMinimized
		public void SearchForIeProcessOnXp()
		{
			try
			{
				// GetProcessesByName takes the name without .exe and ignores case; any exception
				// sets bProcessClassDisabled, so later ticks take the toolhelp path.
				Process[] pExplorerProcesses = Process.GetProcessesByName("IEXPLORE");

				foreach (Process pProcess in pExplorerProcesses)
				{
					SearchForPopupToAnswerOnXp(pProcess);
				}
			}
			catch (Exception exception)
			{
				WriteCaptureFile("** Exception Error: Could not get handle to IE process or enumerate IE pop-up threads for XP!", 0);
				WriteCaptureFile("** " + exception.Message, 0);
				WriteCaptureFile("** Attempting to recover from exception by using process enumerator for Vista to automate pop-up dialogs", 0);
				// enable the Win32 enum to find the process that the Process class fails on
				bProcessClassDisabled = true;
				// The timer is enabled here and again by OnTimerAnswerPopup after the abort check.
				EnableAnswerTimer();
			}
		}

		// Uses the Process class, Process class throws; StackWalk failed, Too many levels of CAS demands
		// Fails on first call to IsMinimized
		public void SearchForPopupToAnswerOnXp(Process pProcess)
		{
			try
			{
				// Walks only the threads of the given IE process and checks each thread's
				// top-level windows.
				foreach(ProcessThread pThread in pProcess.Threads) 
				{
					// windows enumerator works
					NativeWin32.EnumThreadProc callback = new NativeWin32.EnumThreadProc(EnumThreadWindowsProc);
					NativeWin32.EnumThreadWindows(pThread.Id, callback, IntPtr.Zero);
				}
			}
			catch
			{
				throw;

//				The try/catch is caught in the caller SearchForIeProcessOnXp and disables the use of Process class
			}
		}

		//********************************Vista and XP*****-Check for windows*************************
		// -------------Enumeration method for process threads------------

		public bool EnumThreadWindowsProc(IntPtr hWnd, IntPtr lParam)
		{
			// Reads each window's title with room for 256 characters and returns true in every
			// case so enumeration goes on. A title equal to any configured caption gets its
			// children handled by EnumThreadChildWindowsProc1. File chooser titles get a second
			// pass with EnumThreadChildWindowsProc2, after the first pass has typed the path, so
			// Open is clicked with the path in place.
			NativeWin32.STRINGBUFFER StringBuffer;
			NativeWin32.GetWindowText(hWnd, out StringBuffer, 256);
			string sDialog = StringBuffer.szText;

			// Note: can skip if the dialog window has no text/ caption/ name for performance
			if (sDialog.Length == 0)
			{
				return true;
			}

			if (sDialog.Equals(webScript.AutoCompleteDialog) ||
				sDialog.Equals(webScript.DigitalCertDialog) ||
				sDialog.Equals(webScript.MsIeWarningDialog) ||
				sDialog.Equals(webScript.IeMessageDialog) ||
				sDialog.Equals(webScript.WindowsIeDialog) ||
				sDialog.Equals(webScript.MessageFromWebpageDialog) ||
				sDialog.Equals(webScript.SecurityAlertDialog) ||
				sDialog.Equals(webScript.ChooseFileCaption) ||
				sDialog.Equals(webScript.ChooseFileToUploadDialog) ||
				sDialog.Equals(webScript.FileDownloadCaption) ||
				sDialog.Equals(webScript.FileDownloadSecurityCaption) ||
				sDialog.Equals(webScript.SaveAsCaption) ||
				sDialog.Equals(webScript.DownloadCompleteText) ||
				sDialog.Equals(webScript.DeleteConfirmation) )
			{
				NativeWin32.WndEnumProc callback1 = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc1);
				NativeWin32.EnumChildWindows(hWnd, callback1, IntPtr.Zero);

				if (sDialog.Equals(webScript.ChooseFileCaption) ||
					sDialog.Equals(webScript.ChooseFileToUploadDialog) )
				{
					// Setting the file path after clicking reset, otherwise it is null
					NativeWin32.WndEnumProc callback2 = new NativeWin32.WndEnumProc(EnumThreadChildWindowsProc2);
					NativeWin32.EnumChildWindows(hWnd, callback2, IntPtr.Zero);
				}
			}
			return true;
		}


		// --------Enumeration method for windows in the process threads--------
		public bool EnumThreadChildWindowsProc1(IntPtr hWnd, IntPtr lParam)
		{
			// Called once per child window of a matched dialog. The parent's title selects the
			// rule, and the child's text or class selects the control. Each rule brings the dialog
			// forward and clicks the child by sending button-down then button-up. The rules are
			// separate ifs, so several can act on one child.
			NativeWin32.STRINGBUFFER ClassName, ChildText, DialogText;
			// The parent title is read with room for 1024 characters; child text and class get
			// 256.
			NativeWin32.GetWindowText(NativeWin32.GetParent(hWnd), out DialogText, 1024);
			NativeWin32.GetClassName(hWnd, out ClassName, 256);
			NativeWin32.GetWindowText(hWnd, out ChildText, 256);
			string sChildText = ChildText.szText;
			string sClassName = ClassName.szText;
			string sDialogName = DialogText.szText;

			// If dialog for auto complete, click no
			if ( sDialogName.Equals(webScript.AutoCompleteDialog) && sChildText.Equals(webScript.NoButton) )
			{
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
			}

			// If dialog to use digital certificate, click Cancel (to skip call)
			if ( sDialogName.Equals(webScript.DigitalCertDialog) && sChildText.Equals(webScript.CancelButton) )
			{
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
			}

			// If dialog ms ie warning click ok
			if ( sDialogName.Equals(webScript.MsIeWarningDialog)   ||
			 	 sDialogName.Equals(webScript.IeMessageDialog)     ||
				 sDialogName.Equals(webScript.WindowsIeDialog)     ||
				 sDialogName.Equals(webScript.MessageFromWebpageDialog) )
			{
				// These four captions share one rule: a child whose text equals OkButtonText or
				// YesButton is clicked.
				if ( sChildText.Equals(webScript.OkButtonText) )
				{
					SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				}

				if ( sChildText.Equals(webScript.YesButton) )
				{
					SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				}
			}

			// If Security Alert Dialog, click Ok, or No when asked whether to proceed with the site certificate
			if ( sDialogName.Equals(webScript.SecurityAlertDialog) )
			{
				if ( sChildText.Equals(webScript.OkButtonText) )
				{
					SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				}

				if ( sChildText.Equals(webScript.NoButton) )
				{
					WriteCaptureFile("Security alert for the site certificate declined", 0);
					SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
					NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				}
			}

			// Loop here through child windows of parent dialog, if child class name matches, send filename text
			// The parent dialog text ("Choose file") before even clicking the edit box
			if ( sDialogName.Equals(webScript.ChooseFileCaption) ||
				 sDialogName.Equals(webScript.ChooseFileToUploadDialog))
			{
				if ( sClassName.Equals(webScript.ChooseFileChild) )
				{
					SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
					// WM_SETTEXT puts sCurrentUploadFile into the child whose class name equals
					// ChooseFileChild; the control is found by class, not by text.
					NativeWin32.SendMessage(hWnd, osControl.WM_SETTEXT, 0, sCurrentUploadFile);
				}
			}

			// If file download dialog, click SAVE
			if ( sDialogName.Equals(webScript.FileDownloadCaption) &&
				 sChildText.Equals(webScript.SaveButtonText) )
			{
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				// If the dialog still exists 500 ms after the mouse click, it also gets WM_COMMAND
				// with the Save control id in the low word and BN_CLICKED in the high word, a
				// second click by command.
				Thread.Sleep(500);
				if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
				{
					NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND,
						MakeWParam( osControl.FILE_DOWNLOAD_SAVE_BUTTON, 
						osControl.BN_CLICKED), hWnd);
				}
				// Shows the first of the three dialogs below
				bFileDownloadDialog = true;
			}

			// If file download security dialog, click SAVE
			if ( sDialogName.Equals(webScript.FileDownloadSecurityCaption) &&
				 sChildText.Equals(webScript.SaveButtonText) )
			{
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				Thread.Sleep(500);
				if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
				{
					NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND,
						MakeWParam( osControl.FILE_DOWNLOAD_SAVE_BUTTON, 
						osControl.BN_CLICKED), hWnd);
				}
				// Shows the first of the three dialogs below
				bFileDownloadDialog = true;
			}		

			// If save as dialog, click SAVE
			if ( sDialogName.Equals(webScript.SaveAsCaption) &&
				 sChildText.Equals(webScript.SaveButtonText) )
			{
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				Thread.Sleep(500);
				if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
				{
					NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND,
						MakeWParam( osControl.SAVE_AS_SAVE_BUTTON, 
						osControl.BN_CLICKED), hWnd);
				}
				// Shows the second of the three dialogs below
				bSaveFileAsDialog = true;
			}

			// If download complete dialog, click CLOSE
			if ( sDialogName.Equals(webScript.DownloadCompleteText) &&
				 sChildText.Equals("Close") )
			{
				// Matches the literal child text Close, not a script value, and then sets the
				// third flag that WaitForFileDownload watches.
				SwitchToAndActivateDialog(NativeWin32.GetParent(hWnd));
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
				Thread.Sleep(500);
				if (NativeWin32.IsWindow(NativeWin32.GetParent(hWnd)))
				{
					NativeWin32.SetActiveWindow(NativeWin32.GetParent(hWnd));
					NativeWin32.SendMessage(NativeWin32.GetParent(hWnd), osControl.WM_COMMAND,
						MakeWParam( osControl.BUTTON_CLOSE, osControl.BN_CLICKED), hWnd);
				}
				// Shows the third of the three dialogs below
				bDownloadCompleteDialog = true;
			}

			// If file delete confirm dialog, click OK unless the allow delete flag is on
			if ( sDialogName.Equals(webScript.DeleteConfirmation) )
			{
				// OK is clicked when sAllowDelete is "Y" or a login is in progress, and during a
				// login the dialog is also recorded as a failed login. Otherwise the child with
				// the literal text Cancel is clicked, so the site keeps the files; neither branch
				// brings the dialog forward first.
				if (sAllowDelete.Equals("Y") || bDoingLogin)
				{
					if ( sChildText.Equals(webScript.OkButtonText) )
					{
						if (bDoingLogin)
						{
							WriteActivityFile("Login was unsuccessful, invalid user name or password!");
							WriteCaptureFile("Login was unsuccessful, invalid user name or password", 0);
							WriteErrorFile("Login was unsuccessful, invalid user name or password!", USER_LOGIN_ERROR);
						}
						NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
					}
				}
				else
				{
					if ( sChildText.Equals("Cancel") )
					{
						NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
					}
				}
				return true;
			}
			return true;
		}


		// ----------Enumeration method for Windows Vista edit box in file open dialog---------
		public bool EnumThreadChildWindowsProc2(IntPtr hWnd, IntPtr lParam)
		{
			// Focuses and clicks only the child whose text equals OpenButtonText; it runs after
			// EnumThreadChildWindowsProc1, so the path is already in the file-name box.
			NativeWin32.STRINGBUFFER ChildText;
			NativeWin32.GetWindowText(hWnd, out ChildText, 256);
			string sChildText = ChildText.szText;

			// Click the Open button of the file open dialog
			if ( sChildText.Equals(webScript.OpenButtonText))
			{
				NativeWin32.SetFocus (hWnd);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONDOWN, 0, 0);
				NativeWin32.SendMessage (hWnd, osControl.WM_LBUTTONUP, 0, 0);
			}
			return true;
		}

		//--------------------****Vista and XP***------Method to answer pop-ups--------------
		// -------This searches through the child windows of each parent dialog-------
		//		Id value of button to click, button has control Id = 1
		//		The SendMessage using WM_COMMAND fails for the file save dialog (this still needs to send)
		public bool AutomateDialogButton(string sDialog, string sButton)
		{
			// FindWindowEx with a zero parent searches top-level windows by title alone, then the
			// first child whose text equals sButton. Only the first window with that title is
			// tried. It returns true only when the button was found and clicked, and any exception
			// is logged and returns false.
			IntPtr hWndParent, hWndDialog, hWndButton;

			try
			{
				hWndParent = IntPtr.Zero;
				hWndDialog = IntPtr.Zero;
				hWndButton = IntPtr.Zero;

				// Look for parent
				hWndDialog = NativeWin32.FindWindowEx(hWndParent, hWndDialog, null, sDialog);

				// Found parent
				if (!hWndDialog.Equals(IntPtr.Zero))
				{
					// Look for child
					hWndButton = NativeWin32.FindWindowEx(hWndDialog, hWndButton, null, sButton);

					// Found child
					if (!hWndButton.Equals (IntPtr.Zero))
					{
						// Make LeftButton Down/ LeftButton Up allows some of the dialogs to respond (which breaks their
						// "don't ask me about this again" crap
						SwitchToAndActivateDialog(NativeWin32.GetParent(hWndButton));
						NativeWin32.SendMessage (hWndButton, osControl.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage (hWndButton, osControl.WM_LBUTTONUP, 0, 0);
						WriteCaptureFile("AutomateDialogButton for dialog '" + sDialog + "' and button '" + sButton + "'", 0);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("AutomateDialogButton for dialog '" + sDialog + "' and button '" + sButton + "'", exception);
				return false;
			}
		}

		/// <summary>
		/// Same search and click as AutomateDialogButton; then, if the dialog still exists 500 ms
		/// later, it sends WM_COMMAND carrying iControlId and BN_CLICKED as a second click by
		/// command.
		/// </summary>
		public bool AutomateDialogButtonControlId(string sDialog, string sButton, int iControlId)
		{
			IntPtr hWndParent, hWndDialog, hWndButton;

			try
			{
				hWndParent = IntPtr.Zero;
				hWndDialog = IntPtr.Zero;
				hWndButton = IntPtr.Zero;

				// Look for parent
				hWndDialog = NativeWin32.FindWindowEx(hWndParent, hWndDialog, null, sDialog);

				// Found parent
				if (!hWndDialog.Equals (IntPtr.Zero))
				{
					// Look for child
					hWndButton = NativeWin32.FindWindowEx(hWndDialog, hWndButton, null, sButton);

					// Found child
					if (!hWndButton.Equals (IntPtr.Zero))
					{
						// Make LeftButton Down/ LeftButton Up allows some of the dialogs to respond (which breaks their
						// "don't ask me about this again" crap
						SwitchToAndActivateDialog(NativeWin32.GetParent(hWndButton));
						NativeWin32.SendMessage (hWndButton, osControl.WM_LBUTTONDOWN, 0, 0);
						NativeWin32.SendMessage (hWndButton, osControl.WM_LBUTTONUP, 0, 0);

						Thread.Sleep(500);
						if (NativeWin32.IsWindow(hWndDialog))
						{
							NativeWin32.SetActiveWindow(hWndDialog);
							NativeWin32.SendMessage(hWndDialog, osControl.WM_COMMAND,
								MakeWParam( iControlId, osControl.BN_CLICKED), hWndButton);
						}
						WriteCaptureFile("AutomateDialogButtonControlId for dialog '" + sDialog + "' and button '" + sButton + "'", 0);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("AutomateDialogButtonControlId for dialog '" + sDialog + "' and button '" + sButton + "'", exception);
				return false;
			}
		}


		//————Wrote these just to make things a little easier to read——————
		private static int MakeLParam(int LoWord, int HiWord)
		{
			// Puts HiWord in the upper 16 bits and the low 16 bits of LoWord below. Example:
			// LoWord 0x12345 and HiWord 2 give 0x20000 | 0x2345 = 0x22345.
			return (HiWord << 16) | (LoWord & 0xffff);
		}

		private static int MakeWParam(int LoWord, int HiWord)
		{
			// Same packing as MakeLParam; WM_COMMAND expects the control id in the low word and
			// the notification code in the high word.
			return (HiWord << 16) | (LoWord & 0xffff);
		}

		//----------------This seems to switch whatever windows belong to the dialog, without it
		//			Enumeration of child window to find message box is unreliable
		protected void SwitchToAndActivateDialog(IntPtr hWnd)
		{
			// Attaches this thread's input to the thread of the current foreground window, which
			// lets the foreground change below take effect from a background thread. It then
			// restores, raises and activates hWnd, and detaches the same thread pair again.
			int nCurrentThread = NativeWin32.GetCurrentThreadId();
			int nPopupThread = NativeWin32.GetWindowThreadProcessId(NativeWin32.GetForegroundWindow(), 0);
			NativeWin32.AttachThreadInput(nCurrentThread, nPopupThread, true);
			NativeWin32.ShowWindow(hWnd, osControl.SW_RESTORE);
			NativeWin32.BringWindowToTop(hWnd);
			NativeWin32.SetForegroundWindow(hWnd);
			NativeWin32.AttachThreadInput(nCurrentThread, nPopupThread, false);
		}

		//-------------***Vista and XP***-----Check for abort file created by other programs--------
		protected void CheckForUserAbort()
		{
			try
			{
				// When the abort file exists, it closes the capture log and records the last
				// activity in the error file. It then writes the done file, quits IE and ends the
				// process with exit code 0 from the timer thread, whatever step the constructor is
				// in.
				if (File.Exists(ECS_ABORT_FILE))
				{
					WriteCaptureFile("Aborting TeltaTro Agent!", 2);
					WriteErrorFile("Web ECS aborted while " + sLastActivityMessage + "!", USER_ABORT_ERROR);
					WriteDoneFile();	// To make the pass data module continue
					ieDriver.Quit();
					NativeWin32.ExitProcess(0);
				}
			}
			catch (Exception exception)
			{
				WriteExceptionError("Attempting to abort TeltaTro", exception);
				// On an exception it logs and calls itself again, repeating every step; once the
				// capture writer is closed, the capture entries of the repeat are dropped.
				CheckForUserAbort();
			}
		}

	}
}
