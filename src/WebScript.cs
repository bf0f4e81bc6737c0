/*
 * Holds one set of text settings for a scripted browser session. These cover the site and login
 * fields, the transfer link and directories, the captions and button texts of the browser dialogs
 * to be answered, and a parallel group of items for a testing site. It has no logic. Every field
 * is a public string that starts null until a caller fills it, so numeric-looking values such as
 * TimerInterval must be parsed by the reader.
 */
using System;

namespace TeltaTro
{
    public class WebScript
    {
        public string Url;
        public string Version;
        public string NameEditbox;
        public string PasswordEditBox;
        public string LoginButton;
        public string UploadDownloadLink;
        public string DownloadDirectory;
        public string UploadDirectory;
        /// <summary>
        /// Kept as a string like the rest, so a value such as "5000" must be converted before it
        /// can be used as a number.
        /// </summary>
        public string TimerInterval;
        public string DownloadType;
        public string UploadEditboxName;
        public string UploadButtonName;
        public string DeleteButtonName;
        public string FileDownloadCaption;
        public string FileDownloadSecurityCaption;
        public string SaveAsCaption;
        public string ChooseFileCaption;
        public string ChooseFileToUploadDialog;
        public string SaveButtonText;
        public string ChooseFileChild;
        public string DeleteConfirmation;
        public string OkButtonText;
        public string ListboxChild;
        public string OpenButtonText;
        public string DownloadCompleteText;
        public string ProductionUrl;
        public string InvalidUsername;
        public string AutoCompleteDialog;
        public string DigitalCertDialog;
        public string MsIeWarningDialog;
        public string IeMessageDialog;
        public string WindowsIeDialog;
        public string MessageFromWebpageDialog;
        public string SecurityAlertDialog;
        public string CancelButton;
        public string YesButton;
        public string NoButton;

        /// <summary>
        /// Values for the testing site rather than the production entries above; nothing here links
        /// the two groups.
        /// </summary>
        public string TestingUrl;
        public string TestingSite;
        public string TestUserNameEditbox;
        public string TestPasswordEditbox;
        public string TestSubmitButton;
        public string TestLoginErrorMessage;
        public string TestPasswordChangeMessage;
        public string TestOldPasswordEditbox;
        public string TestNewPasswordEditbox;
        public string TestConfirmPasswordEditbox;
        public string TestSubmitButtonName;
        public string TestSubmitOkButtonValue;
        public string TestFileTransfersLink;
        public string TestToPrivitecLink;
        public string TestFromPrivitecLink;
        public string TestUpPrivitecLink;
        public string TestUploadEditbox;
        public string TestUploadFormLegend;
        public string TestUploadSuccessMessage;
        public string TestLogOutLink;
    }
}
