/*
 * Collects a diagnostic report after a crash, a hang or a user request, shows it in a modal
 * window, and can email it with the log files attached. ShowReport, ShowHang and ShowCrash set the
 * report type and its data, then Show builds the report text and opens a window bound to this
 * object. Setting ViewReportButton, SendReport or Cancel to true performs an action, and their
 * getters always return false. SendReport and Cancel close the window through the stored window
 * reference. The nested ReportViewer shows the report text in its own modal window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using PelvaVio.GUI;
using ZenteVel.GUI;
using ZenteVel.Logging;

namespace PelvaVio.GUI.Manager
{
    public class ErrorReporting : ViewBase
    {
        /// <summary>
        /// Decides the title text and the mail subject prefix, and whether the hang time goes into
        /// the report. Set by the Show methods.
        /// </summary>
        private ErrorReportType _ReportType;
        private Exception _Except;
        private string _UserComments;
        private int _HangTime;
        private System.Windows.Window _Win;
        /// <summary>
        /// Rebuilt by GenerateReport on each Show. SendReport appends the user's comments to it
        /// before sending.
        /// </summary>
        private string _ErrorReport;
        /// <summary>
        /// Logs are attached unless this is turned off.
        /// </summary>
        private bool _SendLogs = true;
        private Command _CmdViewLogs;

        public ErrorReporting()
        {
            _CmdViewLogs = new Command(CmdViewLogs);
        }


        public bool ViewReportButton
        {
            get { return false; }
            set
            {
                // The viewer opens modally, so this setter returns only after the viewer is
                // closed.
                if (value)
                {
                    // Clicked View Report button.
                    new ReportViewer().Show(_ErrorReport);
                }
            }
        }
        public bool SendLogs
        {
            get { return _SendLogs; }
            set
            {
                if (value != _SendLogs)
                {
                    _SendLogs = value;
                }
            }
        }
        public string UserComments
        {
            get { return _UserComments; }
            set { _UserComments = value; }
        }
        public bool SendReport
        {
            get { return false; }
            set
            {
                if (value)
                {
                    // Clicked send button.

                    try
                    {
                        // Appended to the stored report, so the mail body is the report followed
                        // by the comments. The window is closed afterwards whether or not sending
                        // worked.
                        _ErrorReport += "User Comments: \n\n";
                        _ErrorReport += _UserComments;

                        // .NET reads no <mailSettings>, so host and port are App.config's appSettings
                        // SmtpHost and SmtpPort.
                        using SmtpClient client = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"], int.Parse(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]));
                        // Timeout is in milliseconds. A missing or non-numeric SmtpPort makes
                        // int.Parse throw before this line; the outer catch swallows that, and the
                        // window still closes.
                        client.Timeout = 15000; // 15 second timeout
                        string subject;
                        // Subject is a fixed prefix for the report type plus the current UTC time,
                        // formatted with the current culture.
                        if (_ReportType == ErrorReportType.Crash)
                        {
                            subject = "Pririlio Crash Report - ";
                        }
                        else if (_ReportType == ErrorReportType.Hang)
                        {
                            subject = "Pririlio Hang Report - ";
                        }
                        else
                        {
                            subject = "Pririlio User Report - ";
                        }
                        subject += DateTime.UtcNow.ToString();
                        // Disposing the message disposes its attachments and their log file streams.
                        using MailMessage message = new MailMessage("crash-sender@mail.example", "crash-inbox@mail.example");
                        message.Body = _ErrorReport;
                        message.BodyEncoding = System.Text.Encoding.UTF8;
                        message.Subject = subject;
                        message.SubjectEncoding = System.Text.Encoding.UTF8;
                        // Attach all the log files in the log folder to the message.
                        try
                        {
                            // Each .log file in the logs folder is opened for reading with
                            // ReadWrite sharing, so files still open for writing elsewhere can
                            // still be read.
                            if (_SendLogs == true)
                            {
                                // User wants to send logs.
                                string[] LogFilesPaths = Directory.GetFiles(Log.LogsFolder, "*.log");
                                if (LogFilesPaths.Length > 0)
                                {
                                    // Log files exist.
                                    foreach (string Path in LogFilesPaths)
                                    {
                                        // Open file as stream to email.
                                        FileStream AttachmentStream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                        // Create the attachment.
                                        Attachment attachment = new Attachment(AttachmentStream, System.IO.Path.GetFileName(Path), "text/plain");
                                        // Add the attachment.
                                        message.Attachments.Add(attachment);
                                    }
                                }
                            }
                        }
                        catch (Exception)
{
                            // Failed to attach
                        }
                        // Any attach failure was caught above, so the message goes out with
                        // whatever attachments were added before it.
                        client.Send(message);
                    }
                    catch (Exception)
{
                        // Failed to send.
                    }
                    finally
{
                        // Close the error dialog.
                        _Win.Close();
                    }
                }
            }
        }
        public bool Cancel
        {
            get { return false; }
            set
            {
                // Closes the window without sending, and the report is dropped.
                if (value)
                {
                    // Close the error dialog.
                    _Win.Close();
                }
            }
        }
        public Command CViewLogs
        {
            get { return _CmdViewLogs; }
        }

        public string TitleMessage
        {
            get
            {
                // Crash and hang get their own messages. Support and any other value fall through
                // to the user-report text.
                if (_ReportType == ErrorReportType.Crash)
                {
                    return "RapidCore Configuration Software has encontered a problem and needs to close.  Any data you were working on may be lost.";
                }
                else if (_ReportType == ErrorReportType.Hang)
                {
                    return "RapidCore Configuration Software is unresponsive.";
                }
                else
                {
                    return "User submitted report.";
                }
            }
        }
        public void ShowReport()
        {
            // All three Show methods block until the window closes, because Show uses ShowDialog.
            _ReportType = ErrorReportType.Support;
            Show();
        }
        public void ShowHang(int HangTime)
        {
            _ReportType = ErrorReportType.Hang;
            // Stored only to be printed in the report; no unit is applied here.
            _HangTime = HangTime;
            Show();
        }
        internal void ShowCrash(Exception Except)
        {
            _ReportType = ErrorReportType.Crash;
            // Only crashes set _Except. GenerateReport adds exception details only when it is
            // non-null.
            _Except = Except;
            this.Show();
        }
        private void Show()
        {
            // This builds the main report.
            GenerateReport();

            _Win = new System.Windows.Window();
            // TryFindResource returns null when the style is missing, leaving the window with its
            // default style.
            _Win.Style = (System.Windows.Style)System.Windows.Application.Current.TryFindResource("ErrReportWinStyle");
            _Win.DataContext = this;
            // The same object is both data context and content, so the window displays this view
            // and its bindings read these properties.
            _Win.Content = this;
            _Win.ShowDialog();
        }
        private void GenerateReport()
        {
            // Version of the assembly running this code.
            Version Ver = Assembly.GetExecutingAssembly().GetName().Version;
            _ErrorReport = "RapidCore Version: " + Ver.ToString() + "\n\n";

            // OS Name
            string Name = "Unknown";
            try
            {
                // WMI query for the OS caption. Any failure or a null caption leaves Name as
                // "Unknown".
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    object Caption = searcher.Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                    if (Caption != null)
                    {
                        Name = Caption.ToString();
                    }
                }
            }
            catch { }
            _ErrorReport += "OS Name: " + Name + "\n";
            // OS Version
            try
            {
                _ErrorReport += "OS Version: " + Environment.OSVersion?.ToString() + "\n";
            }
            catch { }

            // Bit-ness
            _ErrorReport += "Is OS 64bit?: " + Environment.Is64BitOperatingSystem.ToString() + "\n";
            _ErrorReport += "Is process 64bit?: " + Environment.Is64BitProcess.ToString() + "\n";
            _ErrorReport += "Processor Count: " + Environment.ProcessorCount + "\n\n";

            // Only hang reports include the stored hang time.
            if (_ReportType == ErrorReportType.Hang)
            {
                _ErrorReport += "Hang Time: " + _HangTime + "\n\n";
            }
            if (_Except != null)
            {
                _ErrorReport += "Exception Message: \n\n";
                _ErrorReport += _Except.Message + "\n\n\n";

                _ErrorReport += "Inner Exception: \n\n";
                // The inner exception is added in its string form, which carries its own message
                // and stack. A null adds only the blank lines, as does a null TargetSite below.
                _ErrorReport += _Except.InnerException + "\n\n\n";

                _ErrorReport += "Stack Trace: \n\n";
                _ErrorReport += _Except.StackTrace + "\n\n\n";

                _ErrorReport += "Target Site: \n\n";
                _ErrorReport += _Except.TargetSite + "\n\n\n";
            }
        }
        private void CmdViewLogs()
        {
            try
            {
                // With UseShellExecute the shell opens the folder path. Any failure, such as a
                // missing folder, is ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Log.LogsFolder) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Read-only viewer for the report text, styled from the ReportViewWinStyle resource and
        /// bound to itself like the report window.
        /// </summary>
        public class ReportViewer : ViewBase
        {
            private System.Windows.Window _Win;
            private string _Report;

            public string ReportText
            {
                get { return _Report; }
            }

            internal void Show(string Report)
            {
                // Stored before the window opens, so ReportText already holds it when bindings
                // first read it.
                _Report = Report;

                _Win = new System.Windows.Window();
                _Win.Style = (System.Windows.Style)System.Windows.Application.Current.TryFindResource("ReportViewWinStyle");
                _Win.DataContext = this;
                _Win.Content = this;
                _Win.ShowDialog();
            }
        }
    }
}
