/*
 * Starts the WPF app and picks silent or interactive mode from the command line. Silent logging is
 * set up and exception handlers are hooked first. Then, in order, it moves the old per-user data
 * folder, loads the language, exits if another instance runs in the same session, closes running
 * apps, and sets TLS 1.2 with a certificate callback. With "-s" it drives MainViewModel through
 * welcome and then update or install, and ends the process with an exit code. Without it, it just
 * shows the main window.
 */
namespace MelvaRa
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Helpers;
    using ViewModels;

    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Файл журнала
        /// </summary>
        public static string LogFile { get; private set; }

        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            // Runs first so MessageUtils.IsSilentMode and LogFile are already set when any later
            // step reports an error through MessageUtils.
            InitSilentMode(e.Args);
            SubscribeToUnhandledExceptions();
            try
            {
                // Runs before the language and single-instance checks and swallows its own errors,
                // so startup carries on even when the move fails.
                RenameAppDataDirectory();
                Langs.InitLang();
                // May end the process with code -1 before any window exists.
                CheckCanRun();
                LanleTroAppsCloser.CloseApps();
                // Assignment replaces the whole protocol set, so later connections made through
                // ServicePointManager offer only TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
                // The other flags ("-i", "-p") are read only on the silent path.
                if (e.Args.Contains("-s"))
                {
                    // Silent mode
                    await SilentMode(e.Args);
                }
                else
                {
                    // UI mode
                    UIMode();
                }
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }
        }

        /// <summary>
        /// Without "-s" nothing is touched: LogFile stays null and MessageUtils keeps its defaults.
        /// </summary>
        private static void InitSilentMode(string[] args)
        {
            if (!args.Contains("-s"))
                return;

            try
            {
                // The log sits in the entry executable's folder, named MelvaRaLog.txt.
                LogFile = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    "MelvaRaLog.txt");
            }
            catch (Exception)
            {
                // An unresolvable location leaves the path null instead of stopping startup.
                LogFile = null;
            }

            MessageUtils.IsSilentMode = true;
            MessageUtils.LogFile = LogFile;
        }

        private static async Task SilentMode(string[] args)
        {
            // Starts at failure, so a thrown exception or a run that misses the success check
            // below both end with 1.
            var exitCode = 1;
            try
            {
                var mainWindow = new MainWindow();
                Current.MainWindow = mainWindow;
                // "-i" gives a zero-size, borderless, hidden, non-activated window with no taskbar
                // entry; the view model still gets a real window to work with.
                if (args.Contains("-i"))
                {
                    mainWindow.MaxHeight = 0;
                    mainWindow.MinWidth = 0;
                    mainWindow.ResizeMode = ResizeMode.NoResize;
                    mainWindow.Width = 0;
                    mainWindow.Height = 0;
                    mainWindow.WindowStyle = WindowStyle.None;
                    mainWindow.ShowInTaskbar = false;
                    mainWindow.ShowActivated = false;
                    mainWindow.Visibility = Visibility.Hidden;
                }

                var vm = new MainViewModel(mainWindow);
                // Every found product is chosen up front because no user is there to pick.
                vm.SelectAllFoundProducts();
                mainWindow.DataContext = vm;
                mainWindow.Show();
                await vm.FromWelcome();
                // An existing install takes the update path; otherwise a fresh install runs into a
                // folder chosen by "-p".
                if (vm.HasInstalledLanleTro)
                {
                    await vm.FromUpdate();
                }
                else
                {
                    // Without "-p" the products go under the per-user AppData folder. That gives
                    // the same "LanleTro" path that RenameAppDataDirectory checks at startup, and
                    // it moves that folder's content only when LanleTro.ico or UserData is found
                    // there.
                    vm.InstallationParentFolder =
                        Environment.GetFolderPath(
                            args.Contains("-p") ? Environment.SpecialFolder.ProgramFiles : Environment.SpecialFolder.ApplicationData);
                    vm.InstallationFolder = Path.Combine(vm.InstallationParentFolder, "LanleTro");
                    // A static setting read elsewhere, so it must be set before GoToInstallation;
                    // e.g. the AppData root gives ...\LanleTro\Extensions.
                    SupportedProducts.SupportProductInteraction.ExtensionsDirectory =
                        Path.Combine(vm.InstallationFolder, "Extensions");
                    await vm.GoToInstallation(false);
                }

                // The run succeeded only when LanleTro was registered and no step failed.
                if (vm.RegistrationSuccess == Visibility.Visible && vm.HasInstallationErrors != Visibility.Visible)
                    exitCode = 0;
            }
            catch (Exception e)
            {
                MessageUtils.ShowException(e);
            }
            finally
            {
                // Ends the process once the silent run is over, whether it succeeded or threw, so
                // the window is never left waiting for input: 0 on success, 1 on failure.
                Environment.Exit(exitCode);
            }
        }

        /// <summary>
        /// Same window and view model as silent mode, but no steps run automatically; the user
        /// drives the flow from the window.
        /// </summary>
        private static void UIMode()
        {
            var mainWindow = new MainWindow();
            Current.MainWindow = mainWindow;
            var vm = new MainViewModel(mainWindow);
            mainWindow.DataContext = vm;
            mainWindow.Show();
        }

        private static void SubscribeToUnhandledExceptions()
        {
            // wpf
            Current.DispatcherUnhandledException += (_, args) =>
            {
                // Marking it handled keeps WPF from closing the app; in silent mode the process
                // still exits with 1 so a calling script sees failure.
                args.Handled = true;
                MessageUtils.ShowException(args.Exception);
                if (MessageUtils.IsSilentMode)
                    Environment.Exit(1);
            };

            // other unhandled
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                // This handler only logs; it cannot stop the process from terminating.
                if (args.ExceptionObject is Exception exception)
                {
                    MessageUtils.WriteToLog($"UNHANDLED: {exception}");
                }
            };

            // unobserved task
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                // SetObserved keeps the unobserved exception from being escalated; it is logged
                // instead.
                args.SetObserved();
                MessageUtils.WriteToLog($"UNOBSERVED: {args.Exception}");
            };
        }

        private static void CheckCanRun()
        {
            if (HasSameProcess())
            {
                MessageUtils.ShowInfo(Langs.GetLangValue("single"));
                Environment.Exit(-1);
            }
        }

        private static bool HasSameProcess()
        {
            // The current process matches its own filter, so a count above one means another
            // instance. The match is a case-insensitive "melvara" name prefix within the same
            // session, so instances in other sessions don't block this one.
            var sessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcesses()
                .Where(p => p.ProcessName.ToLower().StartsWith("melvara"))
                .Count(p => p.SessionId == sessionId) > 1;
        }

        /// <summary>
        /// Moves content from AppData\LanleTro to AppData\LanleTro Data, but only when the old
        /// folder holds LanleTro.ico or UserData. The folder tree is built first, then each file is
        /// moved with its attributes reset to Normal. Top-level subfolders are then deleted, while
        /// the old root folder itself is kept.
        /// </summary>
        private void RenameAppDataDirectory()
        {
            try
            {
                var pApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var oldAppDataDirectory = Path.Combine(pApplicationData, "LanleTro");
                var newAppDataDirectory = Path.Combine(pApplicationData, "LanleTro Data");
                if (!Directory.Exists(oldAppDataDirectory))
                    return;

                if (!File.Exists(Path.Combine(oldAppDataDirectory, "LanleTro.ico")) &&
                    !Directory.Exists(Path.Combine(oldAppDataDirectory, "UserData")))
                    return;

                Directory.CreateDirectory(newAppDataDirectory);
                CreateSubDirectories(oldAppDataDirectory, newAppDataDirectory);
                foreach (var file in Directory
                    .GetFiles(oldAppDataDirectory, "*", SearchOption.AllDirectories))
                {
                    // Rebuilds the target path by swapping the root, e.g.
                    // ...\LanleTro\UserData\a.json becomes ...\LanleTro Data\UserData\a.json.
                    var jsonFile = file.Replace(oldAppDataDirectory, newAppDataDirectory);
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Move(file, jsonFile);
                }

                var mpIconFile = Path.Combine(newAppDataDirectory, "LanleTro.ico");
                if (File.Exists(mpIconFile))
                {
                    // Opens or creates the per-user uninstall entry so its DisplayIcon points at
                    // the icon's new location.
                    using (var keyLocalMachine = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\LanleTro"))
                    {
                        keyLocalMachine?.SetValue("DisplayIcon", mpIconFile);
                    }
                }

                // Each delete has its own try so one locked folder doesn't stop the others.
                foreach (var directory in Directory.GetDirectories(oldAppDataDirectory, "*", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch 
                    {
                        // ignore
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Recreates only the folder tree, depth-first and without files, e.g. old\A\B becomes
        /// dest\A\B, so the file moves never target a missing folder.
        /// </summary>
        private void CreateSubDirectories(string fromDirectory, string destDirectory)
        {
            foreach (var dirPath in Directory.GetDirectories(fromDirectory, "*", SearchOption.TopDirectoryOnly))
            {
                var dirName = Path.GetFileName(dirPath);
                var targetDirectory = Path.Combine(destDirectory, dirName);
                Directory.CreateDirectory(targetDirectory);
                CreateSubDirectories(dirPath, targetDirectory);
            }
        }

        /// <summary>
        /// Accepts a server certificate only when chain, name and availability checks all report no
        /// errors.
        /// </summary>
        private static bool RemoteCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
