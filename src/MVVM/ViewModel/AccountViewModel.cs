/*
 * Backs the account window: it shows the stored email, the app version and the subscription expiry
 * text, logs out by clearing the saved token and opening the auth window, and runs a self-update
 * flow. The update command toggles. When idle it asks AppUpdateService whether a newer package
 * exists, confirms with the user, clears the temp zip and extract folder, then streams the package
 * to disk while pushing progress, size and speed to bound properties. When the download ends the
 * zip is extracted, a batch script is written and started, and the process exits. While a download
 * runs, the same command cancels it through the shared CancellationTokenSource.
 */
using Newtonsoft.Json;
using PelraLix.Core;
using PelraLix.Core.Services;
using PelraLix.Core.Services.Dialog;
using PelraLix.MVVM.Model;
using PelraLix.MVVM.View;
using PelraLix.MVVM.View.Dialog;
using PelraLix.MVVM.ViewModel.Dialog;
using PelraLix.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel
{
    public class AccountViewModel : ViewModelBase
    {
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
        public Action CloseAction { get; set; }

        public string Email => Settings.Default.Email;

        public string AppVersion => Application.ResourceAssembly.GetName().Version.ToString();

        /// <summary>
        /// Returns empty text until subscription data is loaded. The "Lifetime" plan shows its
        /// name; any other plan shows a formatted end date.
        /// </summary>
        public string ExpiresAt
        {
            get
            {
                var data = Global.VerifySubscriptionModel?.Data;
                if (data != null)
                {
                    if (data.Name == "Lifetime")
                    {
                        return data.Name;
                    }
                    else
                    {
                        // A trial end date takes priority over the regular end date. The value is
                        // turned into a string and parsed back with DateTime.Parse, so both steps
                        // use the current culture.
                        var remainingDate = data.TrialEndsAt?.ToString() ?? data.EndsAt.ToString();
                        var parsedDate = DateTime.Parse(remainingDate).ToString("dd MMMM, yyy");

                        return $"Valid until: {parsedDate}";
                    }
                }

                return string.Empty;
            }
        }

        #region Updater
        private IDialogService _dialogService;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Set from the Content-Length header in StartDownload, or 0 when the server sends none,
        /// which keeps the percentage at 0.
        /// </summary>
        private long? remoteFileSize;
        private string TempPath;
        /// <summary>
        /// Fixed zip location in the user temp folder. It is deleted before each download and
        /// checked by IsDownloadedFileAvailable.
        /// </summary>
        private string FilePath;
        /// <summary>
        /// Extraction target. InitUpdateScript writes update.bat here, and the batch runs the
        /// installer from this same temp subfolder.
        /// </summary>
        private string ExtractPath;

        private int? _progressPercentage;
        public int? ProgressPercentage
        {
            get { return _progressPercentage; }
            set { _progressPercentage = value; OnPropertyChanged("ProgressPercentage"); }
        }
        private string _progressBarValue;
        public string ProgressBarValue
        {
            get { return _progressBarValue; }
            set { _progressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
        }

        /// <summary>
        /// Callers must assign true or false only, because the setter reads value.Value to choose
        /// the button caption.
        /// </summary>
        private bool? _downloadStarted = false;
        public bool? DownloadStarted
        {
            get { return _downloadStarted; }
            set
            {
                _downloadStarted = value;
                OnPropertyChanged("DownloadStarted");
                // The single update button's caption follows this flag, which is why the same
                // command both starts and cancels a download.
                UpdateButtonText = value.Value ? "Cancel Update" : "Check for update";
            }
        }

        private string _downloadSpeed;
        public string DownloadSpeed
        {
            get { return _downloadSpeed; }
            set { _downloadSpeed = value; OnPropertyChanged("DownloadSpeed"); }
        }

        private string _updateButtonText = "Check for update";
        public string UpdateButtonText
        {
            get { return _updateButtonText; }
            set { _updateButtonText = value; OnPropertyChanged("UpdateButtonText"); }
        }
        #endregion

        /// <summary>
        /// Resolves every update path once, and all later steps read these fields instead of
        /// recomputing them.
        /// </summary>
        public AccountViewModel()
        {
            _dialogService = new DialogService();
            TempPath = Path.GetTempPath();
            FilePath = Path.Combine(TempPath, "pelralix-latest.zip");
            ExtractPath = Path.Combine(TempPath, "pelralix-installer");
        }

        private RelayCommand _logoutCommand;
        public ICommand LogoutCommand => _logoutCommand ??= new RelayCommand(LogoutCommandExecute);

        /// <summary>
        /// Does nothing when no token is stored. Otherwise the cleared token is saved before the
        /// auth window opens, and CloseAction lets the hosting view close itself.
        /// </summary>
        private void LogoutCommandExecute(object obj)
        {
            if (!string.IsNullOrEmpty(Settings.Default.Token))
            {
                Settings.Default.Token = string.Empty;
                Settings.Default.Save();

                var authWindow = new AuthWindow();
                authWindow.Show();

                CloseAction?.Invoke();
            }
        }

        private RelayCommand _checkUpdateCommand;
        public ICommand CheckUpdateCommand => _checkUpdateCommand ??= new RelayCommand(CheckUpdateCommandExecute);

        /// <summary>
        /// Runs as an async void command handler, so exceptions must be caught here; the outer try
        /// covers the check phase.
        /// </summary>
        private async void CheckUpdateCommandExecute(object obj)
        {
            // A second press during a download cancels the token, so the next read in
            // StartDownload throws OperationCanceledException. The progress display is reset at
            // once rather than after the download task unwinds.
            if (DownloadStarted.Value)
            {
                if(_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    DownloadStarted = false;
                    ProgressPercentage = 0;
                    ProgressBarValue = string.Empty;
                    DownloadSpeed = string.Empty;
                }
                return;
            }

            try
            {
                var updateCheckerService = new AppUpdateService();
                var isUpdateAvailable = await updateCheckerService.Check();
                // CheckFailed is read apart from the returned flag, so a false result means "up to
                // date" only when the check itself succeeded.
                if (updateCheckerService.CheckFailed)
                {
                    DownloadStarted = false;
                    var alertDialogViewModel = new AlertDialogViewModel(GlobalViewModel.ApplicationName, $"Unable to check for updates. Please verify your internet connection and try again.");
                    alertDialogViewModel.CancelButtonText = "Close";
                    _dialogService.OpenDialog<DialogResultsEnum>(alertDialogViewModel);
                    return;
                }

                if (isUpdateAvailable)
                {
                    var confirmDialogViewModel = new ConfirmDialogViewModel(GlobalViewModel.ApplicationName, "New update available, do you want to download and update it?");
                    var dialogResults = _dialogService.OpenDialog<DialogResultsEnum>(confirmDialogViewModel);
                    if (dialogResults == DialogResultsEnum.Yes)
                    {
                        try
                        {
                            // Leftovers from an earlier run are removed first. A surviving extract
                            // folder would make HttpDownloader_DownloadCompleted skip extraction
                            // and run the older installer.
                            if (File.Exists(FilePath)) File.Delete(FilePath);
                            if (Directory.Exists(ExtractPath)) Directory.Delete(ExtractPath, true);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error cleaning up temp files: " + ex.Message);
                            return;
                        }

                        try
                        {
                            var downloadPackageUrl = updateCheckerService.DownloadNewVersionUrl;

                            // Each download gets a fresh source, and the cancel branch above acts
                            // only once this field is set.
                            _cancellationTokenSource = new CancellationTokenSource();
                            // Set before awaiting so the button reads "Cancel Update" while bytes
                            // stream.
                            DownloadStarted = true;
                            await StartDownload(downloadPackageUrl, FilePath, _cancellationTokenSource.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            // Already handled
                        }
                        catch (Exception ex)
                        {
                            // Covers HTTP status, network and file-write errors raised by
                            // StartDownload, and resets the button so the user can retry.
                            DownloadStarted = false;
                            MessageBox.Show("Download failed: " + ex.Message);
                        }
                    }
                }
                else
                {
                    DownloadStarted = false;
                    var alertDialogViewModel = new AlertDialogViewModel(GlobalViewModel.ApplicationName, $"You have already installed a latest version.");
                    alertDialogViewModel.CancelButtonText = "Ok";
                    _dialogService.OpenDialog<DialogResultsEnum>(alertDialogViewModel);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation that escapes the inner try ends the flow silently with the button
                // reset.
                DownloadStarted = false;
            }
            catch (Exception ex)
            {
                DownloadStarted = false;
                var alertDialogViewModel = new AlertDialogViewModel(GlobalViewModel.ApplicationName, $"Unable to check for updates: {ex.Message}");
                alertDialogViewModel.CancelButtonText = "Close";
                _dialogService.OpenDialog<DialogResultsEnum>(alertDialogViewModel);
            }
        }

        /// <summary>
        /// Streams the response to disk in 8 KB chunks instead of buffering it whole;
        /// ResponseHeadersRead lets the body be read as it arrives. Cancellation is checked before
        /// each read and is passed to every async call.
        /// </summary>
        private async Task StartDownload(string url, string destinationPath, CancellationToken token)
        {
            using (var client = new HttpClient())
            {
                // Replaces HttpClient's default 100-second timeout for this request.
                client.Timeout = TimeSpan.FromMinutes(30);
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    // A missing length becomes 0, so the percentage stays at 0 and updates fire on
                    // the 500 ms interval alone.
                    remoteFileSize = response.Content.Headers.ContentLength ?? 0;

                    using (var contentStream = await response.Content.ReadAsStreamAsync(token))
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        var totalBytesRead = 0L;
                        var readCount = 0L;
                        var buffer = new byte[8192];
                        var isMoreToRead = true;

                        Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        long lastReportTime = stopwatch.ElapsedMilliseconds;
                        long lastBytesRead = 0;

                        do
                        {
                            token.ThrowIfCancellationRequested();

                            var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, token);
                            if (bytesRead == 0)
                            {
                                isMoreToRead = false;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, bytesRead, token);
                                totalBytesRead += bytesRead;
                                readCount++;

                                long currentTime = stopwatch.ElapsedMilliseconds;
                                
                                // To mitigate UI thread saturation blocking downloads
                                if ((currentTime - lastReportTime > 500) || totalBytesRead == remoteFileSize)
                                {
                                    // Progress is pushed about every 500 ms, and once more when
                                    // the byte count reaches the header length. Example: 3,145,728
                                    // bytes in 600 ms gives 5,242,880 B/s, shown as 5.00 MB/s.
                                    var elapsedMs = currentTime - lastReportTime;
                                    var deltaBytes = totalBytesRead - lastBytesRead;
                                    double speed = 0;
                                    if (elapsedMs > 0)
                                    {
                                        speed = deltaBytes / (elapsedMs / 1000.0);
                                    }

                                    // Example: 52,428,800 of 104,857,600 bytes gives 50, shown as
                                    // 50.00% in the text. The int cast for ProgressPercentage
                                    // truncates, so 99.9 shows as 99.
                                    var progress = remoteFileSize > 0 ? (double)totalBytesRead / remoteFileSize.Value * 100 : 0;
                                    
                                    // Invoke runs the property updates on the dispatcher and waits
                                    // for them before the next chunk is read.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ProgressPercentage = (int)progress;
                                        var totalSizeText = remoteFileSize.HasValue ? (remoteFileSize.Value / 1024.0 / 1024.0).ToString("0.00") : "?";
                                        ProgressBarValue = $"{(totalBytesRead / 1024.0 / 1024.0):0.00} MB / {totalSizeText} MB - {progress:0.00}% completed";
                                        DownloadSpeed = $"{(speed / 1024.0 / 1024.0):0.00} MB/s";
                                    });

                                    lastReportTime = currentTime;
                                    lastBytesRead = totalBytesRead;
                                }
                            }
                        }
                        while (isMoreToRead);
                    }
                }
            }

            // Runs after all streams are disposed, so the zip is closed and its length is final
            // before it is checked and extracted.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsDownloadedFileAvailable())
                {
                    HttpDownloader_DownloadCompleted(null, EventArgs.Empty);
                }
                else
                {
                    DownloadStarted = false;
                    MessageBox.Show("The downloaded update file could not be found. Please try again.");
                }
            });
        }

        /// <summary>
        /// Called directly with a null sender. It re-checks the file, extracts only when the
        /// extract folder is absent, then starts the update script.
        /// </summary>
        private void HttpDownloader_DownloadCompleted(object? sender, EventArgs e)
        {
            if (!IsDownloadedFileAvailable())
            {
                DownloadStarted = false;
                MessageBox.Show("The update package is missing. Please retry the download.");
                return;
            }
            
            if (!Directory.Exists(ExtractPath))
            {
                try
                {
                    ZipFile.ExtractToDirectory(FilePath, ExtractPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Extraction failed: " + ex.Message);
                    DownloadStarted = false;
                    return;
                }
            }

            InitUpdateScript();
            DownloadStarted = false;
        }

        /// <summary>
        /// A missing, zero-length or unreadable file counts as unavailable. A zero-length file is
        /// deleted so the next attempt starts clean, and any exception, including one from that
        /// delete, yields false.
        /// </summary>
        private bool IsDownloadedFileAvailable()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }

                var fileInfo = new FileInfo(FilePath);
                if (fileInfo.Length == 0)
                {
                    File.Delete(FilePath);
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a batch that force-ends the running executable by name, installs the MSI from the
        /// temp installer folder, then changes to this executable's folder and starts it again.
        /// </summary>
        private void InitUpdateScript()
        {
            // Any earlier update.bat is replaced, so the script always carries the current
            // executable path.
            var updateFilePath = ExtractPath + "/update.bat";
            if (File.Exists(updateFilePath)) File.Delete(updateFilePath);

            var updateContentBuilder = new StringBuilder();

            updateContentBuilder.AppendLine($"@echo off");
            updateContentBuilder.AppendLine($"Taskkill /f /im pelralix.exe");
            updateContentBuilder.AppendLine($":exit");
            updateContentBuilder.AppendLine($"msiexec.exe /i %TEMP%\\pelralix-installer\\PelraLixInstaller.msi");
            // Embeds this process's executable folder so the batch can restart the app from there
            // after the installer finishes.
            updateContentBuilder.AppendLine($"cd \"{Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)}\"");
            updateContentBuilder.AppendLine($@"start pelralix.exe");

            File.WriteAllText(updateFilePath, updateContentBuilder.ToString());

            var process = new Process();
            process.StartInfo = new ProcessStartInfo()
            {
                FileName = updateFilePath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                Verb = "runas"
            };

            process.Start();

            // Terminates at once with exit code 1, so the caller's statements after
            // InitUpdateScript are not reached.
            Environment.Exit(1);
        }
    }
}
