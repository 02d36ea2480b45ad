/*
 * Runs a one-window installer. On load it picks a client setup package to suit the OS and .NET
 * level and downloads it to a random temp .exe. At the same time, if the WebView2 runtime is
 * missing, it fetches and unpacks that runtime. When the client download finishes, a
 * BackgroundWorker checks the embedded signature and the signer's organization, and only a passing
 * file is run silently on a thread-pool thread. That install thread waits on
 * mDownloadWebView2FileOkEvent when WebView2 was needed, and outcomes and timings are sent through
 * FinderUtils. UI changes from background threads go through Dispatcher.BeginInvoke helpers, and
 * one ActionButton is reused for retry, log packing and launch, chosen by its Tag.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using BelsaRen.Common;
using log4net;
using BelsaRen.Utils;
using SharpRaven;
using Downloader;
using System.Net;
using System.Reflection;
using SharpRaven.Data;
using App.Dispatch;
using Application = System.Windows.Application;

namespace BelsaRen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Logger named after the type that declares the current method, found through reflection.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Created once in MainWindow_Loaded and reused for every download attempt, so the check
		/// always runs off the UI thread through the same worker.
		/// </summary>
		private BackgroundWorker bwVerifySignature;
		/// <summary>
		/// True from the start of the client download until its completion handler runs. OnClosing
		/// uses it to choose between asking to cancel and deleting temp files. It does not track
		/// the WebView2 download.
		/// </summary>
		private bool mIsDownloadingClient;
		/// <summary>
		/// Time of the first progress event. Speed is averaged from this point, not per interval.
		/// </summary>
		private DateTime mLastCheckSpeedTime;
		/// <summary>
		/// Volatile because it is written on the UI thread in startAndDownloadClient and read on
		/// the thread-pool install thread.
		/// </summary>
		private volatile bool mInstallWebView2;
		/// <summary>
		/// Guard against starting a second WebView2 download while one is still downloading or
		/// unpacking.
		/// </summary>
		private volatile bool mIsDownloadingWebView2Installer;
		/// <summary>
		/// Shared WebClient instance; cancelDownload cancels through this same object.
		/// </summary>
		private readonly BufferedWebClient client = new BufferedWebClient();
		/// <summary>
		/// Fixed once per window, so retries write to the same path and OnClosing can delete it.
		/// </summary>
		private string clientSetupFile = string.Empty;
		private string actualDownloadLink = string.Empty;
		private DownloadService webView2Downloader = new DownloadService();
		private string webView2Dir = string.Empty;
		private string webView2TempFileName = string.Empty;
		/// <summary>
		/// Manual reset, so once Set it stays signalled and any later WaitOne returns at once.
		/// </summary>
		private ManualResetEvent mDownloadWebView2FileOkEvent = new ManualResetEvent(false);
		/// <summary>
		/// Stopwatch.Start resumes without resetting, so elapsed times add up across retries.
		/// </summary>
		private Stopwatch mInstallAndDownloadWatch = new Stopwatch();
		private Stopwatch mInstallOnlyWatch = new Stopwatch();
		private Stopwatch WebView2WatchDownloadAndInstall = new Stopwatch();

		public MainWindow()
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(MainWindow_Loaded);
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribes first so this setup runs only once for the window.
			Loaded -= new RoutedEventHandler(MainWindow_Loaded);
			WindowsEx.SetCaption(this, RootGrid);
			Title = LocalizedStrings.WindowTitle;
			StatusText.Text = LocalizedStrings.InitialStatus;
			mIsDownloadingClient = false;
			// A random name in the temp folder avoids clashing with files left by an earlier run.
			clientSetupFile = Path.Combine(
				Path.GetTempPath(), Path.GetRandomFileName() + ".exe"
			);

			// No progress or cancellation: the check either yields a bool result or fails through
			// e.Error.
			bwVerifySignature = new BackgroundWorker
			{
				WorkerReportsProgress = false,
				WorkerSupportsCancellation = false
			};
			bwVerifySignature.DoWork += OnVerifySignature;
			bwVerifySignature.RunWorkerCompleted += OnVerifySignatureCompleted;
			// The link is chosen once per window; retries reuse it.
			actualDownloadLink = getActualDownloadLink();
			startAndDownloadClient();
		}

		/// <summary>
		/// Returns the WPF link when isWpfClientSuitable holds, using the ARM64 variant on ARM64,
		/// and the WinForms link otherwise. An exception from either probe also falls back to
		/// WinForms.
		/// </summary>
		private string getActualDownloadLink()
		{
			try
            {
                if (isWpfClientSuitable())
                {
                    return OSInfoUtils.IsArm64Platform() ? Config.WpfClientDownloadLink_ARM64 : Config.WpfClientDownloadLink;
                }
				else
				{
					return Config.WinFormsClientDownloadLink;
				}
			}
			catch (Exception e)
			{
				Log.Error("getDownloadLink: ", e);
				return Config.WinFormsClientDownloadLink;
			}
		}

		/// <summary>
		/// The WPF build needs Windows 7 or later and .NET Framework 4.6.2 or later. Older Windows
		/// returns false before .NET is checked.
		/// </summary>
		private bool isWpfClientSuitable()
        {
			if (OSInfoUtils.IsWin7OrLater)
			{
				return DotNetChecker.IsDotNet462OrGreater();
			}
			return false;
        }


		
		/// <summary>
		/// Starts one client attempt and, when WebView2 is unavailable, the WebView2 download
		/// alongside it. The two paths only meet when the install thread waits on
		/// mDownloadWebView2FileOkEvent.
		/// </summary>
		private void startAndDownloadClient(bool isFirstAttempt = true)
		{
			mInstallAndDownloadWatch.Start();
			// The button stays hidden while downloading; the error, signature and completion paths
			// show it again.
			ActionButton.Visibility = Visibility.Collapsed;
			InstallProgress.IsIndeterminate = false;
			InstallProgress.Value = InstallProgress.Minimum;
			InstallProgress.Foreground = Application.Current.Resources["GreenNutColor"] as Brush;

			// On the fallback attempt the case-sensitive "WPF" text in the link becomes "Winform".
			// A link without "WPF" is requested unchanged.
			string downloadLink = isFirstAttempt ? actualDownloadLink : actualDownloadLink.Replace("WPF", "Winform");
            Log.Info("client download link: " + downloadLink);
			downloadRenleniaFile(new Uri(downloadLink), clientSetupFile);
            // Checked on every attempt, so a retry after WebView2 became available skips its
            // download and the install does not wait.
            bool webView2Available = WebView2Utils.IsWebView2Available();
			mInstallWebView2 = !webView2Available;
			if (mInstallWebView2)
			{
				Log.Info("WebView2 Unavailable, install it now");
				downloadWebView2();
			}
		}



		/// <summary>
		/// Fetches the WebView2 runtime archive into a temp .zip for later unpacking into the
		/// per-user ApplicationData WebView2 folder. Completion is event-driven:
		/// DownloadWebView2FileCompleted queues the extraction, and the extraction sets
		/// mDownloadWebView2FileOkEvent.
		/// </summary>
		private void downloadWebView2()
		{
			// Returns without touching the event, so a repeat call relies on the earlier
			// download's signal.
			if (mIsDownloadingWebView2Installer)
				return;
			mIsDownloadingWebView2Installer = true; // download or cancel but not completed NOT allowed
			WebView2WatchDownloadAndInstall.Start();

			webView2Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Renlenia", "WebView2");
			if (!Directory.Exists(webView2Dir)) 
            {
				Directory.CreateDirectory(webView2Dir);
			}

			// Assigned before the early exit so OnClosing always has a path to test, even when
			// nothing was downloaded.
			webView2TempFileName = Path.Combine(
				Path.GetTempPath(), Path.GetRandomFileName() + ".zip"
			);

			// An already unpacked runtime counts as done. The watch stops, the guard clears and
			// the event is set without any download.
			if (File.Exists(System.IO.Path.Combine(webView2Dir, "msedgewebview2.exe")))
			{
				WebView2WatchDownloadAndInstall.Stop();
				mIsDownloadingWebView2Installer = false;
				mDownloadWebView2FileOkEvent.Set();
				return;
			}

			string actualWebView2Link = "";

			// ARM64 is tested first, so an ARM64 system gets its own link whatever the bitness
			// check would report.
			if (OSInfoUtils.IsArm64Platform()) {
				actualWebView2Link = Config.WebView2RuntimeDownloadLink_arm64;
			} else if (OSInfoUtils.Is64BitOperatingSystem)
			{
				actualWebView2Link = Config.WebView2RuntimeDownloadLink_x64;
			}
			else
			{
				actualWebView2Link = Config.WebView2RuntimeDownloadLink_x86;
			}

			Log.Info("WebView2 download link: " + actualWebView2Link);

			// The archive is split into six parallel chunks, each retried up to five times.
			// Chunking is skipped for files under 1024 * 4 = 4096 bytes.
			var downloadOpt = new DownloadConfiguration
			{
				BufferBlockSize = 10240,
				ChunkCount = 6, // file parts to download, default value is 1
				MaxTryAgainOnFailover = 5,
				ParallelDownload = true,
				ParallelCount = 6,
				Timeout = 3000,  // timeout (millisecond) per stream block
				RangeDownload = false, // set true if you want to download just a specific range of bytes of a large file
				MinimumSizeOfChunking = 1024 * 4,  // in byte, minimum size of chunking to allow parallel downloads
				ReserveStorageSpaceBeforeStartingDownload = true,  // if set true, will reserve storage space ( of file size) before start the download, so can avoid probable storage related errors
				RequestConfiguration = new RequestConfiguration // config and customize request headers
					{
						UserAgent = GetUserAgentString()
					}
			};
			// Replaces the field's initial DownloadService, so cancelDownload reaches the instance
			// that is actually downloading.
			webView2Downloader = new DownloadService(downloadOpt);

			webView2Downloader.DownloadFileCompleted +=
				new EventHandler<AsyncCompletedEventArgs>(DownloadWebView2FileCompleted);

			// Not awaited: success, error and cancel all arrive through DownloadFileCompleted.
			webView2Downloader.DownloadFileTaskAsync(actualWebView2Link, webView2TempFileName);
		}

		/// <summary>
		/// Starts the async client download. The progress handler updates the bar, and the
		/// completion handler hands the file on to verification.
		/// </summary>
		private void downloadRenleniaFile(Uri downloadLink, string fileName)
        {
			using (client)
			{
				client.DownloadProgressChanged +=
					new DownloadProgressChangedEventHandler(DownloadProgressChanged);
				client.DownloadFileCompleted +=
					new AsyncCompletedEventHandler(DownloadInstallFileCompleted);
				// Uses the same generated user agent as the WebView2 requests.
				client.Headers[HttpRequestHeader.UserAgent] = GetUserAgentString();
				client.DownloadFileAsync(
					downloadLink,
					fileName
				);
				Log.Info("start download and install");
				// Set once DownloadFileAsync has returned, which is before any bytes arrive.
				mIsDownloadingClient = true;
			}
        }

        /// <summary>
        /// Hashes the fixed text "DotNet_Client" joined with the current UTC time, formatted down
        /// to the second, with SHA-256. It wraps the hex result in the prefix and parentheses. Two
        /// calls within the same second give the same value, and if hashing throws the parentheses
        /// are left empty.
        /// </summary>
        private String GetUserAgentString()
        {
			String strUUID = "";
            try { 
				string strClient = "DotNet_Client";
				string strDateTimeUTC;
				SHA256 mySHA256;
				DateTimeOffset currentTime = DateTimeOffset.UtcNow;	
				strDateTimeUTC = currentTime.ToString("yyyy-MM-dd HH:mm:ss");
				mySHA256 = SHA256.Create();
				using (mySHA256)
				{
					// BitConverter gives dash-separated byte pairs. Removing the dashes leaves the
					// 32-byte hash as 64 hex characters.
					strUUID = BitConverter.ToString(mySHA256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strClient + strDateTimeUTC))).Replace("-", "").ToUpper();
				}

			}
            catch (Exception ex)
            {
				Log.Warn("Exception: ", ex);

			}
			return "Renlenia_DotNet_Client(" + strUUID + ")";

		}

		/// <summary>
		/// Cancels both downloads. Each active one then raises its completion handler with
		/// e.Cancelled set.
		/// </summary>
		private void cancelDownload()
        {
			webView2Downloader?.CancelAsync();
			client?.CancelAsync();
        }

		// download WebView2 complete event
		void DownloadWebView2FileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Stopped at the end of the download, so the total later taken with Math.Max counts
			// WebView2 download time but not unzip time.
			WebView2WatchDownloadAndInstall.Stop();
			// A cancelled download clears the guard so a later attempt may start another.
			if (e.Cancelled)
			{
				mIsDownloadingWebView2Installer = false; // OK download or cancel allowed
				Log.Info("Download WebView2 Cancelled");
				return;
			}

			// A failed download still sets the event, so the install thread is not held waiting
			// for a runtime that will not arrive. The failure is reported on its own.
			if (e.Error != null)
			{
				mIsDownloadingWebView2Installer = false; // OK download or cancel allowed

				FinderUtils.SendDownloadFailedEventAsync("下载 WebView2 运行时失败：" + e.Error.Message);
				Log.Error("Download WebView2 Failed ", e.Error);
				mDownloadWebView2FileOkEvent.Set();
				return;
			}

			Log.Info(string.Format("Download WebView2 Complete at {0} ms", WebView2WatchDownloadAndInstall.ElapsedMilliseconds));

			// Extraction runs on the thread pool, off the downloader's completion callback.
			ThreadPool.QueueUserWorkItem(
				ExtractWebView2InstallerAndOutputToTempDir);
		}

		/// <summary>
		/// A cancel returns quietly. A TLS trust failure restarts with the fallback link, other
		/// errors offer a retry, and success starts signature verification.
		/// </summary>
		void DownloadInstallFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			mIsDownloadingClient = false; // OK download or cancel allowed
			if (e.Cancelled)
			{
				Log.Info("Download Cancelled");
				return;
			}

			if (e.Error != null)
			{
				Log.Warn("Download install file failed", e.Error);

				// 安装包下载过程中遭遇签名校验失败被阻断
				if (e.Error is WebException webException)
				{
					// TrustFailure means the server's certificate chain was rejected during the
					// request.
					if (webException.Status == WebExceptionStatus.TrustFailure) {
						Log.Warn("Install File Signature Verification Failed, give up retry download.");
						startAndDownloadClient(false);
						return;
					}
				}

				// Other failures show a retry button. RetryDownload calls startAndDownloadClient
				// with its default, so it starts again from the first-choice link.
				showErrorStatus(string.Format(LocalizedStrings.DownloadFailedFormat, LocalizedStrings.DownloadFailedDetail));
				ActionButton.Visibility = Visibility.Visible;
				ActionButton.Content = LocalizedStrings.RetryButtonText;
				ActionButton.Tag = ActionType.RetryDownload;
				return;
			}
			updateStatus(LocalizedStrings.VerifyingStatus);
			// BackgroundWorker throws if RunWorkerAsync is called while busy, so a worker still
			// checking is not started again.
			if (bwVerifySignature != null)
			{
				if (bwVerifySignature.IsBusy != true)
				{
					bwVerifySignature.RunWorkerAsync(clientSetupFile);
				}
			}
		}

		/// <summary>
		/// Speed is the bytes received divided by the seconds since the first event. For example,
		/// 6,000,000 bytes at 3 s gives 2,000,000 bytes/s. The first event only records the start
		/// time and shows a speed of 0.
		/// </summary>
		void DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			InstallProgress.Value = e.ProgressPercentage;

			double downloadSpeed = 0;
			if (mLastCheckSpeedTime == default(DateTime))
			{
				mLastCheckSpeedTime = DateTime.Now;
			}
			else
			{
				var lastTimeInterval = (DateTime.Now - mLastCheckSpeedTime);
				double totalSeconds = lastTimeInterval.TotalSeconds;
				if (totalSeconds > 0)
				{
					downloadSpeed = e.BytesReceived / totalSeconds;
				}
			}

			string downloadSpeedString = downloadSpeed.ToShortFormatSize();
			updateStatus(string.Format(
				LocalizedStrings.DownloadProgressFormat,
				e.ProgressPercentage, downloadSpeedString));
		}

		/// <summary>
		/// e.Error is read before e.Result because reading Result after a failed DoWork rethrows
		/// the stored exception. A thrown check gives the error status, false gives the
		/// invalid-signature status with retry, and only true goes on to install.
		/// </summary>
		private void OnVerifySignatureCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				showErrorStatus(LocalizedStrings.SignatureCheckErrorStatus);
				Log.Warn("Verify signature failed", e.Error);
				mInstallAndDownloadWatch.Stop();
				FinderUtils.SendInstallFailEventAsync(mInstallAndDownloadWatch.Elapsed.TotalSeconds, 0, "客户端校验失败");
				return;
			}
			bool isSigned = (bool)e.Result;
			if (isSigned)
			{
				Log.Info("verify signature succ, start install renlenia");
				// The bar spins with no fixed value during install, since the installer reports no
				// progress.
				this.Dispatcher.BeginInvoke((MethodInvoker)delegate ()
				{
					InstallProgress.IsIndeterminate = true;
				});
				// Install runs on the thread pool because it blocks on the installer process and
				// possibly on the WebView2 event.
				ThreadPool.QueueUserWorkItem(
					state => InstallRenleniaClient(clientSetupFile));
			}
			else
			{
				showErrorStatus(LocalizedStrings.SignatureInvalidStatus);
				Log.Warn("Renlenia Signature verification failed.");
				mInstallAndDownloadWatch.Stop();
				FinderUtils.SendInstallFailEventAsync(mInstallAndDownloadWatch.Elapsed.TotalSeconds, 0, "Renlenia Signature verification failed.");
				this.Dispatcher.BeginInvoke((MethodInvoker)delegate ()
				{
					ActionButton.Visibility = Visibility.Visible;
					ActionButton.Content = LocalizedStrings.RetryButtonText;
					ActionButton.Tag = ActionType.RetryDownload;
				});
				return;
			}
		}

		/// <summary>
		/// Runs on the worker thread, and the result is true only when the embedded signature
		/// verifies and the signer's organization matches. The X509Certificate2 constructor reads
		/// the signer certificate from the file and throws when it cannot, which reaches the
		/// completion handler as e.Error.
		/// </summary>
		void OnVerifySignature(object sender, DoWorkEventArgs e)
		{
			// try re-install CA cert
			CertUtils.CheckAndInstallCodeSigningCA();

			var fileName = (string)e.Argument;
			bool isVerified = WinTrust.VerifyEmbeddedSignature(fileName);

			Log.Info("Renlenia VerifyEmbeddedSignature result = " + isVerified.ToString());
			var cert = new X509Certificate2(fileName);

			bool isSigner = isRenleniaSigner(cert.Subject);
			Log.Info("Renlenia Signer Check = " + isSigner.ToString());
			e.Result = isVerified && isSigner;
		}

		/// <summary>
		/// Takes the first comma-separated part starting with "O=" and compares its value exactly
		/// with the entries in Config.DigitalSignatureSigners. Substring(3) works on the untrimmed
		/// part, so in "CN=A, O=B" the part is " O=B" and "B" remains. A subject with no O= part
		/// returns false.
		/// </summary>
		bool isRenleniaSigner(string subject)
        {
			Log.Info("Renlenia Cert Subject = " + subject);
			var subjectList = subject.Split(',');
			foreach (var sub in subjectList)
			{
				if (sub.Trim().StartsWith("O="))
				{
					var orgName = sub.Substring(3).Trim();

					return Config.DigitalSignatureSigners.Any(o => orgName.Equals(o));
				}
			}
			return false;
		}

		/// <summary>
		/// Blocks until the installer exits. Exit code 0 waits for WebView2 if needed, then reports
		/// success and shows Launch. Any other code, including 3010, raises an ArgumentException
		/// that the catch turns into a failure report, error status and log upload.
		/// </summary>
		private void InstallRenleniaClient(string exeName)
		{
			Log.Info("start install: " + exeName);
			try
			{
				updateStatus(LocalizedStrings.InstallingStatus);
				// Stops the download-and-verify watch and starts the install-only watch, so the
				// two reported durations do not overlap.
				mInstallAndDownloadWatch.Stop();
				mInstallOnlyWatch.Start();

				RegistryUtils.TrySetRenleniaIEEmulation();
				
				// The error log path is quoted so a path with spaces stays a single argument.
				using (var proc = Process.Start(new ProcessStartInfo
				{
					Arguments = "/S /SL=\"" + Config.InstallErrorLogFile + "\"",
					CreateNoWindow = true,
					FileName = exeName,
					WindowStyle = ProcessWindowStyle.Hidden,
					ErrorDialog = false,
					UseShellExecute = false
				}))
				{
					if (proc == null)
					{
						return;
					}
                    proc.WaitForExit();
                    int exitCode = proc.ExitCode;
                    Log.Info(string.Format("install and exit with exit code: {0}", exitCode));
                    mInstallOnlyWatch.Stop();
					if (exitCode == 0)
					{
						if (mInstallWebView2)
						{
							// wait InstallWebView2 completed
							mDownloadWebView2FileOkEvent.WaitOne();
						}

						HttpListenerUtils.AddUrlAclForWin7();
						// Reports the longer of the client and WebView2 paths, since they ran in
						// parallel. For example, a 40 s client path and a 55 s WebView2 path
						// report 55 s.
						FinderUtils.SendInstallSuccessEventAsync(
							Math.Max(
								mInstallAndDownloadWatch.Elapsed.TotalSeconds,
								WebView2WatchDownloadAndInstall.Elapsed.TotalSeconds),
							mInstallOnlyWatch.Elapsed.TotalSeconds
						);
						setCompleteUI();
					}
					else
					{
						string extra = string.Empty;
						// Listed codes map to localized explanations. Any other nonzero code
						// leaves the message empty, so no alert appears before the throw.
						switch (exitCode)
						{
							case 1603:
								extra = LocalizedStrings.FatalInstallErrorMessage;
								break;
							case 1618:
								extra = LocalizedStrings.AnotherInstallInProgressMessage;
								break;
							case 1625:
								extra = LocalizedStrings.InstallForbiddenByPolicyMessage;
								break;
							case 3010:
								extra = LocalizedStrings.RestartRequiredMessage;
								break;
							default:
								extra = String.Empty;
								break;
						}

						string message = extra;

						// 尝试获取安装器的 SetupLog 内容
						if (exitCode == 1603)
						{
							string setupLogContent;
							// For 1603, filtered lines from the installer's log are appended when
							// they can be read. Otherwise the message stays as it is.
							var success = LogConfiguration.TryReadFilteredLines(Config.InstallErrorLogFile, out setupLogContent);
							if (success)
							{
								message += Environment.NewLine + setupLogContent;
							}
						}

						// 如果 Message 不为空则弹出错误提示
						if (!String.IsNullOrEmpty(message))
						{
							MessageBoxEx.Alert(
								this,
								message,
								LocalizedStrings.WindowTitle,
								MessageBoxImage.Hand,
								true
							);
						}

						// 如果不尊敬提示的话就继续下面这个异常用于 Sentry 采集
						throw new ArgumentException(
							String.Format(@"exit code '{0}', reason: '{1}'",
							exitCode,
							message
						));
					}
				}
			}
			catch (Exception e)
			{
				// Catches both the exit-code exception above and any failure to start the
				// installer.
				Log.Fatal("fail to start.", e);
				mInstallOnlyWatch.Stop();
				if (mInstallWebView2)
				{
					// Waits here too, so the failure report's total includes WebView2 time.
					mDownloadWebView2FileOkEvent.WaitOne();
				}
				FinderUtils.SendInstallFailEventAsync(
					Math.Max(mInstallAndDownloadWatch.Elapsed.TotalSeconds, WebView2WatchDownloadAndInstall.Elapsed.TotalSeconds),
					mInstallOnlyWatch.Elapsed.TotalSeconds,
					e.Message
				);
				showErrorStatus(string.Format(LocalizedStrings.InstallFailedFormat, LocalizedStrings.InstallFailedDetail));
				// Uploads only the installer's error log, and only if it exists and is within the
				// size limit.
				uploadLogFile(Config.InstallErrorLogFile);
			}
		}

		/// <summary>
		/// Unpacks the archive into webView2Dir. The finally clears the guard and sets the event on
		/// every path, including a missing archive and a failed unzip, so the install thread is
		/// released either way.
		/// </summary>
		private void ExtractWebView2InstallerAndOutputToTempDir(object state)
		{
			try
			{
				Stopwatch webView2UnzipStopWatch = Stopwatch.StartNew();
				// start unzip WebView2 installer
				if (!File.Exists(webView2TempFileName))
				{
					Log.Info("unzip fail, WebView2 file not exists");
					return;
				}

				SevenZipUtils.Unzip(webView2TempFileName, webView2Dir);

				webView2UnzipStopWatch.Stop();
				Log.Info("unzip webview cost: " + webView2UnzipStopWatch.ElapsedMilliseconds);
				return;
			}
			catch (Exception ee)
			{
				Log.Fatal("fail to unzip WebView2 installer", ee);
			}
			finally
			{
				mIsDownloadingWebView2Installer = false;
				// download and unzip ok event signal to start install Renlenia Client
				mDownloadWebView2FileOkEvent.Set();
			}

		}

		/// <summary>
		/// Sends the whole log text as one Sentry event message through a new RavenClient. A
		/// missing or oversized file is skipped without notice.
		/// </summary>
		private void uploadLogFile(string logFile)
		{
			var logFileInfo = new FileInfo(logFile);
			if (logFileInfo.Exists)
			{
				if (logFileInfo.Length <= Config.LogFileUploadSizeLimit)
				{
					var client = new RavenClient(
						Config.SentryDsn,
						null, null, null);
					var fileContent = File.ReadAllText(logFile, System.Text.Encoding.UTF8);
					client.Capture(new SentryEvent(fileContent));
				}
			}
		}

		/// <summary>
		/// The single button's action comes from its Tag. A Tag that is not an ActionType does
		/// nothing.
		/// </summary>
		private void action_btn_Click(object sender, EventArgs e)
		{
			var tag = ActionButton.Tag;

			if (tag is ActionType)
			{
				switch ((ActionType)tag)
				{
					case ActionType.Launch:
						LaunchOnClientInstalled();
						break;
					case ActionType.RetryDownload:
						// A retry uses the default isFirstAttempt, so it restarts from the
						// first-choice link.
						startAndDownloadClient();
						break;
					case ActionType.PackLogs:
						packLogs();
						break;
				}
			}
		}

		/// <summary>
		/// Asks for a save location, archives Config.LogsDir there and selects the result in
		/// Explorer. A missing logs folder or a cancelled dialog does nothing, and errors are only
		/// logged.
		/// </summary>
		private static void packLogs()
		{
			try
			{
				if (!Directory.Exists(Config.LogsDir))
				{
					return;
				}

				var saveFileDialog = new SaveFileDialog
				{
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
					RestoreDirectory = true,
					Filter = "ZIP 压缩文件|*.7z",
					FilterIndex = 1,
					Title = LocalizedStrings.PackLogsDialogTitle,
					FileName = string.Format(
						LocalizedStrings.PackLogsFileNameFormat,
						DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss"))
				};

				if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string destFileName = saveFileDialog.FileName;
					SevenZipUtils.Zip(Config.LogsDir, destFileName, true);
					OpenPathInExplorer(destFileName);
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed to pack log files.", e);
			}
		}

		/// <summary>
		/// "/select," makes Explorer open the containing folder with the file highlighted.
		/// </summary>
		public static void OpenPathInExplorer(string targetPath)
		{
			var arguments = @"/select,""" + targetPath + @"""";
			Process.Start(new ProcessStartInfo()
			{
				Arguments = arguments,
				FileName = "Explorer.exe",
				UseShellExecute = false,
				ErrorDialog = true,
				WindowStyle = ProcessWindowStyle.Normal
			});
		}  // openExplorer

		/// <summary>
		/// Looks in Program Files first, then in Program Files (x86). In every case, even when no
		/// executable is found, the window closes in the finally block.
		/// </summary>
		private void LaunchOnClientInstalled()
		{
			try
			{
				string exePath = string.Empty;
				string backUpX64 = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Renlenia", "Renlenia.exe");
				string backUpX86 = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Renlenia", "Renlenia.exe");

				if (File.Exists(backUpX64))
				{
					exePath = backUpX64;
				}
				else if (File.Exists(backUpX86))
				{
					exePath = backUpX86;
				}
				else
				{
					throw new FileNotFoundException("可执行文件 Renlenia.exe 未找到！");
				}

				// The WaitForExit result is ignored. It only delays closing by up to 3 seconds.
				Process.Start(exePath).WaitForExit(3000);
			}
			catch (Exception ex)
			{
				Log.Error("Renlenia launch failed", ex);
			}
			finally
			{
				Close();
			}
		}  // launchOnClientInstalled

		/// <summary>
		/// Queued through BeginInvoke so worker threads can call it. The bar is filled gray, and if
		/// the logs folder exists the button switches to log packing.
		/// </summary>
		private void showErrorStatus(string message)
		{
			this.Dispatcher.BeginInvoke(
				(MethodInvoker) delegate()
				{
					StatusText.Foreground = Application.Current.Resources["GrayNutColor"] as Brush;
					StatusText.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					StatusText.Text = message;
					InstallProgress.IsIndeterminate = false;
					InstallProgress.Value = InstallProgress.Maximum;
					InstallProgress.Foreground = Application.Current.Resources["GrayNutColor"] as Brush;
					if (Directory.Exists(Config.LogsDir))
					{
						ActionButton.Visibility = Visibility.Visible;
						ActionButton.Content = LocalizedStrings.PackLogsButtonText;
						ActionButton.Tag = ActionType.PackLogs;
					}
				});
		}

		/// <summary>
		/// Queued on the dispatcher, so calls made from any thread are applied on the UI thread in
		/// the order they were queued.
		/// </summary>
		private void updateStatus(string text)
		{
			this.Dispatcher.BeginInvoke(
				(MethodInvoker)delegate ()
				{
					StatusText.Foreground = Application.Current.Resources["StatusTextColor"] as Brush;
					StatusText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
					StatusText.Text = text;
				});
		}

		/// <summary>
		/// The nested updateStatus queues another dispatcher item, which runs after this one.
		/// </summary>
		private void setCompleteUI()
		{
			this.Dispatcher.BeginInvoke(
				(MethodInvoker)delegate ()
				{
					InstallProgress.IsIndeterminate = false;
					InstallProgress.Value = InstallProgress.Maximum;
					updateStatus(LocalizedStrings.InstallCompletedStatus);
					ActionButton.Content = LocalizedStrings.LaunchButtonText;
					ActionButton.Tag = ActionType.Launch;
					ActionButton.Visibility = Visibility.Visible;
				});
		}

		/// <summary>
		/// Closing during the client download asks for confirmation. Yes reports a cancel and
		/// cancels both downloads, while No keeps the window open. Otherwise the setup file and
		/// WebView2 archive are deleted and delete errors are ignored.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// 如果下载没有完成，确认是否终止任务
			if (mIsDownloadingClient)
			{
				if (MessageBoxEx.Confirm(this,
					LocalizedStrings.CancelDownloadQuestion,
					LocalizedStrings.CancelDownloadCaption,
					MessageBoxImage.Warning,
					true) == MessageBoxResult.Yes)
				{
					mInstallAndDownloadWatch.Stop();
					FinderUtils.SendInstallCancelEventAsync(mInstallAndDownloadWatch.Elapsed.TotalSeconds, 0);
					cancelDownload();
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				// delete temp download file for another trail to install
				try
				 {
					if (File.Exists(clientSetupFile))
					{
						File.Delete(clientSetupFile);
					}

					if (File.Exists(webView2TempFileName))
					{
						File.Delete(webView2TempFileName);
					}
				}catch{}
			}
		} // OnClosing
	}
}
