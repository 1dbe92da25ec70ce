/*
 * Runs an installer wizard for LanleTro. The constructor checks ProductStorage and opens the
 * welcome page, and commands bound to the pages call FromWelcome, FromUpdate, GoToInstallation,
 * MoveToAppData and Uninstall, each switching pages through ControlSetter.SetControl. Installation
 * runs three stages in a fixed order, InstallCore, InstallPluginsAsync and Registration. Archives
 * come from a storage client, with the update API and fixed addresses as fallbacks, and are
 * unpacked with ZipReader before registry keys, menus, autorun and an uninstall entry are written.
 * InstallationFolder, InstallationParentFolder, the InstallFor flags and the Plugins list are
 * shared state that earlier steps fill and later steps read, so the folders must be set before any
 * install path runs. Every stage reports through Opacity, Success, NotSuccess and Progress
 * properties plus the shared progress values and ProgressText.
 */
using MelvaRa.Helpers;
using MelvaRa.Models;
using mpAutoUpdater.Models;
using mpAutoUpdater.Utils;
using mpConfig.Helpers;
using SupportedProducts;
using SupportedProducts.Products;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using MelvaRa.Web;
using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using Point = System.Drawing.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;
using SearchOption = System.IO.SearchOption;

namespace MelvaRa.ViewModels
{
    public class MainViewModel : VmBase
    {
        /// <summary>
        /// Last error text from a failed connection check or API call; ShowNoConnectionPage stores
        /// it and ShowNoWebConnectionExceptionMessageCommand shows it again on request.
        /// </summary>
        private string _noConnectionExceptionMessage;
        /// <summary>
        /// Each stage row starts with opacity 0.5 and all its visibilities Hidden. Setting the
        /// opacity near 1 marks the row active, and the Success and NotSuccess setters below turn
        /// the row's spinner off when a result is shown.
        /// </summary>
        private double _coreInstallationOpacity = 0.5;

        private Visibility _coreInstallationSuccess = Visibility.Hidden;

        private Visibility _coreInstallationNotSuccess = Visibility.Hidden;
        private Visibility _coreInstallationProgress = Visibility.Hidden;
        private double _coreDownloadOpacity = 0.5;

        private Visibility _coreDownloadSuccess = Visibility.Hidden;

        private Visibility _coreDownloadNotSuccess = Visibility.Hidden;

        private double _coreExtractOpacity = 0.5;

        private Visibility _coreExtractSuccess = Visibility.Hidden;

        private Visibility _coreExtractNotSuccess = Visibility.Hidden;
        private double _pluginsInstallationOpacity = 0.5;

        private Visibility _pluginsInstallationSuccess = Visibility.Hidden;

        private Visibility _pluginsInstallationNotSuccess = Visibility.Hidden;
        private Visibility _pluginsInstallationProgress = Visibility.Hidden;
        private double _pluginsDownloadOpacity = 0.5;

        private Visibility _pluginsDownloadSuccess = Visibility.Hidden;

        private Visibility _pluginsDownloadNotSuccess = Visibility.Hidden;

        private double _pluginsExtractOpacity = 0.5;

        private Visibility _pluginsExtractSuccess = Visibility.Hidden;

        private Visibility _pluginsExtractNotSuccess = Visibility.Hidden;

        /// <summary>
        /// Collapsed rather than Hidden, so the error markers take no layout space until
        /// Installation sets them Visible at the end of a run.
        /// </summary>
        private Visibility _hasInstallationErrors = Visibility.Collapsed;

        private Visibility _hasNotInstalledPlugins = Visibility.Collapsed;

        /// <summary>
        /// Filled by FromWelcome from HasInstalledApplication and passed back to the Update page
        /// when FromUpdate is cancelled, so that page can offer the move again.
        /// </summary>
        private bool _needMoveToAppData;
        private bool _isEnabled;
        private string _installationParentFolder;
        private string _installationFolder;
        private bool _isEnableAllControls;
        private string _selectedLanguage;
        /// <summary>
        /// Set by InstallPlugins when both download sources return no stream for a plugin; nothing
        /// here resets it, and Installation turns it into HasNotInstalledPlugins.
        /// </summary>
        private bool _wasNotInstalledPlugins;
        private bool _isIndeterminateProgress;
        private bool _setUpProxy;
        private string _proxyAddress;
        private string _proxyPort;
        private string _proxyLogin;
        private string _proxyPassword;

        /// <summary>
        /// The shared SupportProductInteraction callbacks and Renga messages are assigned before
        /// ProductStorage is built, so anything reported while products are scanned already goes
        /// through MessageUtils with localized texts.
        /// </summary>
        public MainViewModel(MainWindow mainWindow)
        {
            MainWindow = mainWindow;
            IsEnabled = true;
            IsEnableAllControls = true;
            SupportProductInteraction.ShowExceptionAction = MessageUtils.ShowException;
            SupportProductInteraction.ShowExceptionActionWithoutLog = ex => MessageUtils.ShowError(ex.Message);
            SupportProductInteraction.RengaConnectionApplicationNotFound = Langs.GetLangValue("errNoRengaConnector");
            SupportProductInteraction.RengaConnectionLanleTroModuleNotFound = Langs.GetLangValue("errNoRengaModule");
            SupportProductInteraction.RengaConnectionSdkNotFound = Langs.GetLangValue("errNoRengaSdk");
            ProductStorage = new ProductStorage();
            // With no supported product found there is nothing to install into: an info message is
            // shown and the process exits with code -1 before any page is set.
            if (ProductStorage.IsEmpty())
            {
                MessageUtils.ShowInfo(Langs.GetLangValue("err3"));
                Environment.Exit(-1);
            }

            // The welcome page is set only after storage is known to be non-empty.
            ControlSetter.SetControl(PageControl.Welcome, this);
        }

        /// <summary>
        /// Gets the Main window
        /// </summary>
        public MainWindow MainWindow { get; }

        /// <summary>
        /// Gets the command, which process user choice from welcome page
        /// </summary>
        public ICommand FromWelcomeCommand => new RelayCommand(async _ =>
        {
            // Each read of the property builds a new RelayCommand; any exception from FromWelcome
            // is caught inside the lambda and shown through MessageUtils.
            try
            {
                await FromWelcome();
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        });

        /// <summary>
        /// Set only by FromWelcome when an existing installation is confirmed; CanExtractFiles
        /// reads it to decide whether running products must be closed before files are overwritten.
        /// </summary>
        public bool HasInstalledLanleTro { get; private set; }

        public ICommand FromLicenseCommand => new RelayCommand(_ =>
        {
            // Accepting the license only moves on to product selection; no state changes here.
            ControlSetter.SetControl(PageControl.SelectProducts, this);
        });

        public ICommand FromSelectProductsCommand => new RelayCommand(async _ =>
        {
            // Product selection leads to a full install with the Renga connection requested;
            // CanRunRengaConnection can still turn that off in silent mode.
            try
            {
                await GoToInstallation(true);
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        });

        public ICommand FromUpdateCommand => new RelayCommand(async _ =>
        {
            // Update path for an existing installation; FromUpdate selects every found product
            // itself instead of using the selection page.
            try
            {
                await FromUpdate();
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        });

        public ICommand MoveToAppDataCommand => new RelayCommand(async _ =>
        {
            try
            {
                // The move is refused while LanleTro or dependent applications are running; if the
                // user cancels the retry prompt, nothing is changed and the current page stays.
                if (!WaitForClosingRunningProducts())
                {
                    return;
                }

                // The MoveToAppData page is set before the move starts, so its progress bindings
                // are on screen while files and registry values are changed.
                ControlSetter.SetControl(PageControl.MoveToAppData, this);
                await MoveToAppData();
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        });

        #region Properties

        /// <summary>
        /// Характеризует то, что всё доступно
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Raises the change even when the value is unchanged, unlike IsEnableAllControls
                // and SelectedLanguage, which return early on an equal value.
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Родительская папка, где будет установлен LanleTro
        /// </summary>
        public string InstallationParentFolder
        {
            get => _installationParentFolder;
            set
            {
                _installationParentFolder = value;
                OnPropertyChanged();
                // IsEnabledGoToInstallationButton is computed from this folder, so its change is
                // raised here as well. That property checks Directory.Exists first, so the
                // write-permission check, which builds a DirectoryInfo from the folder, runs only
                // for a folder that exists.
                OnPropertyChanged(nameof(IsEnabledGoToInstallationButton));
            }
        }

        /// <summary>
        /// Проверяет, есть ли доступ на запись в выбранную папку
        /// </summary>
        public bool HasWritePermissionForSelectedInstallationParentFolder =>
            new CurrentUserSecurity().HasAccess(new DirectoryInfo(InstallationParentFolder), FileSystemRights.Write);

        /// <summary>
        /// Папка, где проложен LanleTro
        /// </summary>
        public string InstallationFolder
        {
            get => _installationFolder;
            set
            {
                _installationFolder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True - доступны все контролы для пользователя
        /// </summary>
        public bool IsEnableAllControls
        {
            get => _isEnableAllControls;
            set
            {
                // The early return on an equal value avoids repeated notifications while
                // FromWelcome and ShowNoConnectionPage toggle this flag.
                if (Equals(value, _isEnableAllControls))
                {
                    return;
                }

                _isEnableAllControls = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выбранный язык
        /// </summary>
        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (Equals(value, _selectedLanguage))
                {
                    return;
                }

                // SetLanguage later uses this value as a file-name prefix when choosing the
                // language to write to the registry.
                _selectedLanguage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Доступность кнопки перехода к опциям установки
        /// </summary>
        public bool IsEnabledGoToInstallationButton => Directory.Exists(InstallationParentFolder) && HasWritePermissionForSelectedInstallationParentFolder;

        /// <summary>
        /// True - устанавливаем для Revit
        /// </summary>
        public bool InstallForRevit { get; set; }

        /// <summary>
        /// True - устанавливаем для AutoCAD
        /// </summary>
        public bool InstallForAutoCAD { get; set; }

        /// <summary>
        /// True - устанавливаем для Renga
        /// </summary>
        public bool InstallForRenga { get; set; }

        /// <summary>
        /// True - устанавливаем для nanoCAD
        /// </summary>
        public bool InstallForNanoCAD { get; set; }

        #endregion

        /// <summary>
        /// Built once in the constructor. Its Revit, Autocad, Renga and Nanocad lists drive the
        /// InstallFor defaults, plugin version matching, the menu step and which products get
        /// IsConnected in Registration.
        /// </summary>
        public ProductStorage ProductStorage { get; }

        public ICommand UninstallCommand => new RelayCommand(_ =>
        {
            try
            {
                // Uninstall can end the process once it has started the uninstaller, so the catch
                // here only sees failures that happen before that point.
                Uninstall();
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        });

        /// <summary>
        /// Filled by InstallPlugins with one entry per plugin and matching product version, then
        /// pruned of plugins already present locally. Registration reads it to write registry data,
        /// and nothing in this class clears it.
        /// </summary>
        public List<LanleTroPlugin> Plugins { get; } = new List<LanleTroPlugin>();

        public ICommand ShowNoWebConnectionExceptionMessageCommand => new RelayCommand(_ =>
        {
            // The text comes from the most recent ShowNoConnectionPage call.
            MessageUtils.ShowError(_noConnectionExceptionMessage);
        });

        internal void SelectAllFoundProducts()
        {
            // A product family is selected exactly when at least one installation of it was found.
            // For example, two Revit versions and no Renga give InstallForRevit true and
            // InstallForRenga false.
            InstallForRevit = ProductStorage.Revit.Count > 0;
            InstallForAutoCAD = ProductStorage.Autocad.Count > 0;
            InstallForRenga = ProductStorage.Renga.Count > 0;
            InstallForNanoCAD = ProductStorage.Nanocad.Count > 0;
        }

        /// <summary>
        /// Логика перехода от окна приветсвия
        /// </summary>
        internal async Task FromWelcome()
        {
            try
            {
                // Показать прогресс
                MainProgressVisibility = Visibility.Visible;
                // Controls stay disabled and the main progress indicator stays visible until one
                // of the branches below restores them; ShowNoConnectionPage does the same on the
                // failure path.
                IsEnableAllControls = false;
                var checkConnectionResult = await WebUtils.CheckForInternetConnectionAsync(this);
                // The indicator stays on screen for at least another 500 ms after the check
                // finishes, whatever its result.
                await Task.Delay(500);
                // Item1 is the success flag and Item2 the error text that the no-connection page
                // keeps for later display.
                if (!checkConnectionResult.Item1)
                {
                    ShowNoConnectionPage(checkConnectionResult.Item2);
                    return;
                }

                // =============================== ПРОВЕРКА НА ТО, ЧТО НУЖНО ОБНОВИТЬ ПРИЛОЖЕНИЕ
                var hasNewVersion = await HasNewVersionAsync();
                // null means HasNewVersionAsync has already switched to the no-connection page and
                // restored the controls, so nothing else is done here.
                if (hasNewVersion == null)
                {
                    return;
                }

                // A newer installer on the server stops the wizard at the NewVersion page; this
                // path offers no install with the older installer.
                if (hasNewVersion == true)
                {
                    IsEnableAllControls = true;
                    MainProgressVisibility = Visibility.Hidden;
                    ControlSetter.SetControl(PageControl.NewVersion, this);
                    return;
                }

                // =============================== ПРОВЕРКА НА УСТАНОВЛЕННЫЙ LANLETRO
                if (HasInstalledApplication(out bool hasLowerDisk))
                {
                    // HasInstalledApplication has already set InstallationFolder from the
                    // registry. hasLowerDisk is true when that folder is not the AppData one, and
                    // the Update page receives it to decide whether to offer the move.
                    HasInstalledLanleTro = true;
                    _needMoveToAppData = hasLowerDisk;
                    IsEnableAllControls = true;
                    MainProgressVisibility = Visibility.Hidden;
                    ControlSetter.SetControl(PageControl.Update, this, hasLowerDisk);
                }
                else
                {
                    // Убираем прелоадер
                    IsEnableAllControls = true;
                    MainProgressVisibility = Visibility.Hidden;
                    // A fresh install defaults to the roaming AppData folder, the same path
                    // HasInstalledApplication compares against, so a default install is never
                    // later flagged for moving.
                    InstallationParentFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    InstallationFolder = Path.Combine(InstallationParentFolder, "LanleTro");
                    ControlSetter.SetControl(PageControl.License, this);
                }

                // Both branches have set InstallationFolder by now, so the extensions path follows
                // either the found installation or the default one.
                SupportProductInteraction.ExtensionsDirectory = Path.Combine(InstallationFolder, "Extensions");
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
            }
        }

        internal async Task FromUpdate()
        {
            // An update installs for every product family that was found, whatever was selected
            // before.
            SelectAllFoundProducts();
            if (!WaitForClosingRunningProducts())
            {
                // In silent mode no page is shown after a cancel; the method just returns without
                // installing.
                if (!MessageUtils.IsSilentMode)
                {
                    ControlSetter.SetControl(PageControl.Update, this, _needMoveToAppData);
                }

                return;
            }

            // Installation extracts the core archive into the parent folder, so the parent is
            // derived from the existing installation; for example, D:\Tools\LanleTro gives
            // D:\Tools.
            InstallationParentFolder = Directory.GetParent(InstallationFolder).FullName;

            ControlSetter.SetControl(PageControl.Installation, this);
            RegistryMoveHelper.Move();
            await Installation(true);
            // The one-second pause keeps the final stage results visible before the End page
            // replaces them.
            await Task.Delay(1000);
            ControlSetter.SetControl(PageControl.End, this);
        }

        private bool WaitForClosingRunningProducts()
        {
            List<string> runningApplications;
            do
            {
                // Each pass rebuilds the list from scratch. LanleTroAppsCloser.CloseApps supplies
                // plugin-related names, and DependencyAppsWorkStatus adds one joined entry when
                // any dependent application is open. An empty list returns true at once. Otherwise
                // the names are shown in a retry or cancel prompt: retry runs both checks again,
                // and cancel ends the loop with false.
                runningApplications = new List<string>();
                var openedPlugins = LanleTroAppsCloser.CloseApps();
                var openedBlocks = DependencyAppsWorkStatus.GetInfo();
                if (openedBlocks.IsAnyOpen)
                {
                    runningApplications.Add(openedBlocks.GetNames());
                }

                runningApplications.AddRange(openedPlugins);
                if (runningApplications.Count == 0)
                {
                    return true;
                }
            } while (MessageUtils.ShowRetryCancel(
                         Langs.GetLangValue("runningProducts") + Environment.NewLine + Environment.NewLine +
                         string.Join(", ", runningApplications)));

            return false;
        }

        private void Uninstall()
        {
            SetLanguage();
            // SetLanguage runs first and writes a language into the registry if the installation
            // has a Languages folder. The uninstall itself needs an existing installation folder
            // and a confirmed question; a missing folder or a negative answer does nothing.
            if (!string.IsNullOrEmpty(InstallationFolder) && Directory.Exists(InstallationFolder) &&
                MessageUtils.ShowQuestion(
                    Langs.GetLangValue("del1") + Environment.NewLine + Langs.GetLangValue("del2")))
            {
                string toBeExecuted = Path.Combine(InstallationFolder, "Uninstaller.exe");
                if (File.Exists(toBeExecuted))
                {
                    // The installer exits with code 0 as soon as the uninstaller process has been
                    // started; a missing uninstaller only shows an error.
                    Process.Start(toBeExecuted);
                    Environment.Exit(0);
                }
                else
                {
                    MessageUtils.ShowError(Langs.GetLangValue("del3"));
                }
            }
        }

        /// <summary>
        /// Переход к непосредственно установке
        /// </summary>
        /// <param name="connectToRenga">True - will connect to renga</param>
        internal async Task GoToInstallation(bool connectToRenga)
        {
            // Same page sequence as FromUpdate: the Installation page, the install run, a
            // one-second pause, then the End page, which is shown whether or not the run reported
            // errors.
            ControlSetter.SetControl(PageControl.Installation, this);
            await Installation(connectToRenga);
            await Task.Delay(1000);
            ControlSetter.SetControl(PageControl.End, this);
        }

        private async Task<bool?> HasNewVersionAsync()
        {
            try
            {
                using (var apiClient = await UpdateApiClient.CreateClientAsync(this, 15))
                {
                    var remoteInstaller = (await apiClient.GetAllComponents()).FirstOrDefault(c =>
                        c.ComponentType == MelvaRa.Web.Dto.Enums.ComponentType.WebInstaller);
                    if (remoteInstaller != null)
                    {
                        var localVersion = Assembly.GetExecutingAssembly().GetName().Version;
                        if (localVersion < remoteInstaller.Version)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // null - no answer from the server: the no-connection page stays
                ShowNoConnectionPage(ex.Message);
                return null;
            }

            return false;
        }

        /// <summary>
        /// Проверка наличия уже установленного LanleTro
        /// </summary>
        /// <returns>True - приложения установлено. False - НЕ установлено</returns>
        private bool HasInstalledApplication(out bool needMoveToAppData)
        {
            needMoveToAppData = false;
            // The key named LanleTro directly under HKCU is tried before Software\LanleTro;
            // whichever opens first supplies TopDir, and both are closed by the using block.
            using (var key = Registry.CurrentUser.OpenSubKey("LanleTro") ??
                             Registry.CurrentUser.OpenSubKey("Software\\LanleTro"))
            {
                if (key == null)
                {
                    return false;
                }

                // A missing TopDir value falls back to an empty path, which fails the
                // Directory.Exists check, so the method reports no installation.
                string folder = key.GetValue("TopDir", string.Empty).ToString();
                if (!Directory.Exists(folder))
                {
                    return false;
                }

                var filesList = new List<string>();
                // Эти файлы обязательно должны быть в папке LanleTro
                filesList.Add(Path.Combine(folder, "mpAutoUpdater.exe"));
                filesList.Add(Path.Combine(folder, "Extensions", "LanleTroAPI.dll"));
                bool canContinue = true;
                foreach (string file in filesList)
                {
                    if (!File.Exists(file))
                    {
                        canContinue = false;
                        break;
                    }
                }

                if (canContinue)
                {
                    // InstallationFolder is set only for a confirmed installation, and FromWelcome
                    // relies on that for the Update path.
                    InstallationFolder = folder;
                    string appDataLanleTro =
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanleTro");
                    // The comparison ignores case, so a path that differs only in letter case
                    // still counts as the AppData location; for example, D:\Tools\LanleTro sets
                    // needMoveToAppData true.
                    if (!string.Equals(folder, appDataLanleTro, StringComparison.OrdinalIgnoreCase))
                    {
                        needMoveToAppData = true;
                    }

                    return true;
                }
            }

            return false;
        }

        private void ShowNoConnectionPage(string errorMessage)
        {
            // Stores the message for the error command, hides the main progress and enables the
            // controls again before switching to the NoWebConnection page.
            _noConnectionExceptionMessage = errorMessage;
            MainProgressVisibility = Visibility.Hidden;
            IsEnableAllControls = true;
            ControlSetter.SetControl(PageControl.NoWebConnection, this);
        }

        #region Progress bars

        #region Core installation

        public double CoreInstallationOpacity
        {
            get => _coreInstallationOpacity;
            set
            {
                _coreInstallationOpacity = value;
                // Any value within 0.1 of 1, such as 0.95, switches the spinner on, while the
                // default 0.5 leaves it unchanged. Setting the opacity back below 0.9 does not
                // hide the spinner.
                if (Math.Abs(value - 1) < 0.1)
                {
                    CoreInstallationProgress = Visibility.Visible;
                }

                OnPropertyChanged();
            }
        }

        public Visibility CoreInstallationSuccess
        {
            get => _coreInstallationSuccess;
            set
            {
                _coreInstallationSuccess = value;
                // Showing a success hides the spinner; setting Hidden leaves the spinner as it
                // was.
                if (value == Visibility.Visible)
                {
                    CoreInstallationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility CoreInstallationNotSuccess
        {
            get => _coreInstallationNotSuccess;
            set
            {
                _coreInstallationNotSuccess = value;
                // A failure result hides the spinner just as a success does.
                if (value == Visibility.Visible)
                {
                    CoreInstallationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility CoreInstallationProgress
        {
            get => _coreInstallationProgress;
            set
            {
                _coreInstallationProgress = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Core Download

        public double CoreDownloadOpacity
        {
            get => _coreDownloadOpacity;
            set
            {
                // Unlike the installation rows, the download and extract rows have no spinner, so
                // their opacity setters have no side effect; Installation reads their NotSuccess
                // flags after the run.
                _coreDownloadOpacity = value;
                OnPropertyChanged();
            }
        }

        public Visibility CoreDownloadSuccess
        {
            get => _coreDownloadSuccess;
            set
            {
                _coreDownloadSuccess = value;
                OnPropertyChanged();
            }
        }

        public Visibility CoreDownloadNotSuccess
        {
            get => _coreDownloadNotSuccess;
            set
            {
                _coreDownloadNotSuccess = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Core Extract

        public double CoreExtractOpacity
        {
            get => _coreExtractOpacity;
            set
            {
                _coreExtractOpacity = value;
                OnPropertyChanged();
            }
        }

        public Visibility CoreExtractSuccess
        {
            get => _coreExtractSuccess;
            set
            {
                _coreExtractSuccess = value;
                OnPropertyChanged();
            }
        }

        public Visibility CoreExtractNotSuccess
        {
            get => _coreExtractNotSuccess;
            set
            {
                _coreExtractNotSuccess = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Plaugins installation

        public double PluginsInstallationOpacity
        {
            get => _pluginsInstallationOpacity;
            set
            {
                _pluginsInstallationOpacity = value;

                // Same rule as the core row: any value within 0.1 of 1 switches the plugin spinner
                // on.
                if (Math.Abs(value - 1) < 0.1)
                {
                    PluginsInstallationProgress = Visibility.Visible;
                }

                OnPropertyChanged();
            }
        }

        public Visibility PluginsInstallationSuccess
        {
            get => _pluginsInstallationSuccess;
            set
            {
                _pluginsInstallationSuccess = value;
                // A plugin result hides the plugin spinner; setting Hidden does not touch it.
                if (value == Visibility.Visible)
                {
                    PluginsInstallationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility PluginsInstallationNotSuccess
        {
            get => _pluginsInstallationNotSuccess;
            set
            {
                _pluginsInstallationNotSuccess = value;
                if (value == Visibility.Visible)
                {
                    PluginsInstallationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility PluginsInstallationProgress
        {
            get => _pluginsInstallationProgress;
            set
            {
                _pluginsInstallationProgress = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Plaugins Download

        public double PluginsDownloadOpacity
        {
            get => _pluginsDownloadOpacity;
            set
            {
                _pluginsDownloadOpacity = value;
                OnPropertyChanged();
            }
        }

        public Visibility PluginsDownloadSuccess
        {
            get => _pluginsDownloadSuccess;
            set
            {
                _pluginsDownloadSuccess = value;
                OnPropertyChanged();
            }
        }

        public Visibility PluginsDownloadNotSuccess
        {
            get => _pluginsDownloadNotSuccess;
            set
            {
                _pluginsDownloadNotSuccess = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Plaugins Extract

        public double PluginsExtractOpacity
        {
            get => _pluginsExtractOpacity;
            set
            {
                _pluginsExtractOpacity = value;
                OnPropertyChanged();
            }
        }

        public Visibility PluginsExtractSuccess
        {
            get => _pluginsExtractSuccess;
            set
            {
                _pluginsExtractSuccess = value;
                OnPropertyChanged();
            }
        }

        public Visibility PluginsExtractNotSuccess
        {
            get => _pluginsExtractNotSuccess;
            set
            {
                _pluginsExtractNotSuccess = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Error

        public Visibility HasInstallationErrors
        {
            get => _hasInstallationErrors;
            set
            {
                // Set Visible by Installation when the core fails or when any download, extract or
                // registration NotSuccess flag is Visible at the end; nothing here sets it back.
                _hasInstallationErrors = value;
                OnPropertyChanged();
            }
        }

        public Visibility HasNotInstalledPlugins
        {
            get => _hasNotInstalledPlugins;
            set
            {
                // Shown when at least one plugin download returned no stream from either source.
                _hasNotInstalledPlugins = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #endregion

        #region Installation

        /// <summary>
        /// Run Installation logick
        /// </summary>
        /// <param name="connectToRenga">True - will connect to Renga</param>
        private async Task Installation(bool connectToRenga)
        {
            // IsEnabled stays false for the whole run and is set back at the end, also after an
            // exception caught below.
            IsEnabled = false;
            // Invoking an empty delegate at Render priority lets the dispatcher process pending
            // work at that priority or higher, such as rendering the IsEnabled change, before the
            // long run starts.
            MainWindow.Dispatcher?.Invoke(DispatcherPriority.Render, new Action(delegate { }));

            // temp directory
            string installerTempDirectory = Path.Combine(Path.GetTempPath(), "LanleTroInstallation");
            // Leftovers from an earlier run are removed; a locked file leaves the folder in place
            // and the run continues.
            if (Directory.Exists(installerTempDirectory))
            {
                try
                {
                    Directory.Delete(installerTempDirectory, true);
                }
                catch
                {
                    // ignore
                }
            }

            string shortcutsDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                "LanleTro");
            // The Start-menu LanleTro folder is removed as well, and failures are ignored in the
            // same way.
            if (Directory.Exists(shortcutsDirectory))
            {
                try
                {
                    Directory.Delete(shortcutsDirectory, true);
                }
                catch
                {
                    // ignore
                }
            }

            try
            {
                // Move 
                MoveDwgBase();

                CoreInstallationOpacity = 1;
                CoreInstallationProgress = Visibility.Visible;
                // One API client and one storage client serve all three stages and are disposed
                // when the run ends. The API factory gets 60 here, while the version check passes
                // 15.
                using (var apiClient = await UpdateApiClient.CreateClientAsync(this, 60))
                {
                    var components = await apiClient.GetAllComponents();
                    using (var storageClient = StorageApiClient.CreateClient(this))
                    {
                        // Plugins and registration run only after the core succeeded; a failed
                        // core marks errors and skips both.
                        if (await InstallCore(components, apiClient, storageClient))
                        {
                            CoreInstallationProgress = Visibility.Hidden;

                            PluginsInstallationOpacity = 1;
                            PluginsInstallationProgress = Visibility.Visible;
                            // InstallPluginsAsync catches its own exceptions and reports through
                            // visibility flags, so registration runs even after plugin problems.
                            await InstallPluginsAsync(apiClient, storageClient);
                            PluginsInstallationProgress = Visibility.Hidden;

                            // registration
                            RegistrationOpacity = 1;
                            RegistrationProgress = Visibility.Visible;
                            var updaterGeneralVersion = await apiClient.GetGeneralVersion();
                            // Renga is connected only when the caller asked for it and
                            // CanRunRengaConnection also allows it.
                            if (await Registration(
                                    components,
                                    updaterGeneralVersion,
                                    connectToRenga && CanRunRengaConnection()))
                            {
                                // Clear progress
                                ProgressValue = 0;
                                ProgressText = string.Empty;
                                // The installation folder is unblocked and access is granted
                                // before the updater is started from it; the short delays yield to
                                // the UI between these calls.
                                FileSystemUtils.TryToUnblockPath(InstallationFolder);
                                await Task.Delay(10);
                                FileSystemUtils.TryToGrantAccess(InstallationFolder);
                                await Task.Delay(10);
                                // Run the application
                                var updaterExe = Path.Combine(InstallationFolder, "mpAutoUpdater.exe");
                                if (File.Exists(updaterExe))
                                {
                                    // The updater is started only after registration succeeded and
                                    // only if its exe exists.
                                    Process.Start(updaterExe);
                                }

                                RegistrationSuccess = Visibility.Visible;
                            }
                            else
                            {
                                RegistrationNotSuccess = Visibility.Visible;
                            }

                            // Progress bars are reset before the error summary, but the NotSuccess
                            // flags are left unchanged because they are read just below.
                            ClearAllProgressBars();

                            // Any failed sub-stage counts as an installation error. For example, a
                            // plugin extract failure alone makes HasInstallationErrors Visible
                            // even though the core and registration succeeded.
                            if (CoreDownloadNotSuccess == Visibility.Visible ||
                                CoreExtractNotSuccess == Visibility.Visible ||
                                PluginsDownloadNotSuccess == Visibility.Visible ||
                                PluginsExtractNotSuccess == Visibility.Visible ||
                                RegistrationNotSuccess == Visibility.Visible)
                            {
                                HasInstallationErrors = Visibility.Visible;
                            }

                            if (_wasNotInstalledPlugins)
                            {
                                HasNotInstalledPlugins = Visibility.Visible;
                            }
                        }
                        else
                        {
                            HasInstallationErrors = Visibility.Visible;
                        }

                        CoreInstallationProgress = Visibility.Hidden;
                    }
                }
            }
            catch (Exception exception)
            {
                // A thrown exception stops all three spinners so none keeps running beside the
                // error message.
                CoreInstallationProgress = Visibility.Hidden;
                PluginsInstallationProgress = Visibility.Hidden;
                RegistrationProgress = Visibility.Hidden;
                MessageUtils.ShowException(exception);
            }

            IsEnabled = true;
        }

        private async Task<bool> InstallCore(
            List<MelvaRa.Web.Dto.ComponentDto> components,
            UpdateApiClient apiClient,
            StorageApiClient storageClient)
        {
            // The storage client is tried first. A null or empty stream falls back to a fixed
            // download address, and that fallback also reports percent progress text.
            Stream fileStreamMemory = await storageClient.DownloadCore();
            if (fileStreamMemory == null || fileStreamMemory.Length == 0)
            {
                fileStreamMemory = await DownloadSourceFile(
                    "https://installer.example/Downloads/LanleTro.zip",
                    true,
                    false);
            }

            CoreDownloadOpacity = 1;

            // The database and DwgBase archives are downloaded before anything is extracted, so
            // running products are checked only once, in CanExtractFiles, after all core downloads
            // finish.
            if (fileStreamMemory != null && fileStreamMemory.Length > 0)
            {
                ProgressText = Langs.GetLangValue("p12") ?? "";

                ProgressText = Langs.GetLangValue("p13");
                var databaseMemory = await DownloadDatabase(components, apiClient, storageClient);
                var dwgBaseMemory = await DownLoadDwgBase(components, apiClient, storageClient);
                CoreDownloadSuccess = Visibility.Visible;
                CoreExtractOpacity = 1;
                await Task.Delay(10);
                // With an existing installation the user must close running products first;
                // cancelling marks the extract as failed and returns false without touching any
                // files.
                if (!CanExtractFiles())
                {
                    CoreExtractNotSuccess = Visibility.Visible;
                    return false;
                }

                // The core archive is extracted into the parent folder, while the database goes
                // into InstallationFolder itself. A core extract failure returns false and leaves
                // the database and DwgBase streams unextracted.
                if (ExtractFiles(fileStreamMemory, InstallationParentFolder, false, true))
                {
                    CheckAndCreateDirectories();

                    // extract database
                    if (databaseMemory != null && databaseMemory.Length > 0)
                    {
                        try
                        {
                            ExtractFiles(databaseMemory, InstallationFolder, false, true);
                        }
                        catch (Exception exception)
                        {
                            MessageUtils.ShowException(exception);
                        }
                    }

                    // extract source
                    if (dwgBaseMemory != null && dwgBaseMemory.Length > 0)
                    {
                        try
                        {
                            var directory = GetDwgBaseFolder();
                            // onlyFiles true places every DwgBase file directly in that folder and
                            // drops the archive's subfolder paths.
                            ExtractFiles(dwgBaseMemory, directory, true, true);
                        }
                        catch (Exception exception)
                        {
                            MessageUtils.ShowException(exception);
                        }
                    }

                    CoreExtractSuccess = Visibility.Visible;
                    CoreInstallationSuccess = Visibility.Visible;
                    return true;
                }

                CoreExtractNotSuccess = Visibility.Visible;
                return false;
            }

            // Reached when neither the storage client nor the fixed address returned data.
            MessageUtils.ShowError("Error download core!");
            CoreDownloadNotSuccess = Visibility.Visible;
            return false;
        }

        private async Task InstallPluginsAsync(UpdateApiClient apiClient, StorageApiClient storageClient)
        {
            try
            {
                ProgressText = Langs.GetLangValue("p14");
                await Task.Delay(10);
                // Only published plugins are considered. The loop runs backwards so RemoveAt never
                // shifts entries not yet visited. A plugin for an unselected product family is
                // dropped, and a ProductFor value outside the four checked ones is kept.
                var remotePlugins = (await apiClient.GetAllPlugins()).Where(p => p.IsPublished).ToList();
                for (int i = remotePlugins.Count - 1; i >= 0; i--)
                {
                    if (!InstallForRevit && remotePlugins[i].ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.Revit)
                    {
                        remotePlugins.RemoveAt(i);
                        continue;
                    }

                    if (!InstallForAutoCAD &&
                        remotePlugins[i].ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.AutoCAD)
                    {
                        remotePlugins.RemoveAt(i);
                        continue;
                    }

                    if (!InstallForRenga && remotePlugins[i].ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.Renga)
                    {
                        remotePlugins.RemoveAt(i);
                        continue;
                    }

                    if (!InstallForNanoCAD && remotePlugins[i].ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.nanoCAD)
                    {
                        remotePlugins.RemoveAt(i);
                        continue;
                    }
                }

                if (remotePlugins.Any())
                {
                    // Всё, что ниже, будем записывать в список для дальнейшей установки
                    if (!await InstallPlugins(remotePlugins, apiClient, storageClient))
                    {
                        PluginsInstallationNotSuccess = Visibility.Visible;
                        return;
                    }
                }
                else
                {
                    // An empty list after filtering marks every later row as failed, so
                    // Installation reports errors even if registration then succeeds.
                    MessageUtils.ShowError(Langs.GetLangValue("err4"));
                    PluginsInstallationNotSuccess = Visibility.Visible;
                    PluginsDownloadNotSuccess = Visibility.Visible;
                    PluginsExtractNotSuccess = Visibility.Visible;
                    RegistrationNotSuccess = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown but no row flag is changed here, so the row keeps whatever
                // InstallPlugins set before the failure.
                MessageUtils.ShowException(ex);
            }
        }

        private async Task<Stream> DownloadDatabase(
            List<MelvaRa.Web.Dto.ComponentDto> remoteComponents,
            UpdateApiClient apiClient,
            StorageApiClient storageClient)
        {
            try
            {
                var dbComponentDto =
                    remoteComponents.FirstOrDefault(c =>
                        c.ComponentType == MelvaRa.Web.Dto.Enums.ComponentType.Data);
                if (dbComponentDto != null)
                {
                    // The file name is built from the remote Data component's version; for
                    // example, a version printed as 5.1.0 gives Data_5.1.0.mpif.
                    var fileName = $"Data_{dbComponentDto.Version}.mpif";
                    Stream fileStreamMemory = await storageClient.DownloadDataBase(fileName);
                    // Sources are tried in order: storage, update API, then a fixed address.
                    // Storage is checked only for null here, so an empty storage stream skips the
                    // API and goes straight to the fixed address after the length check below.
                    if (fileStreamMemory == null)
                    {
                        fileStreamMemory = await TryDownloadFromServer(apiClient, fileName);
                    }

                    if (fileStreamMemory != null && fileStreamMemory.Length > 0)
                    {
                        return fileStreamMemory;
                    }

                    var remoteUri = "https://installer.example/Downloads/Data/" + fileName;
                    return await DownloadSourceFile(remoteUri, true, false);
                }

                // No Data component on the server means no database stream, and InstallCore then
                // skips that extraction.
                return null;
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
                return null;
            }
        }

        private async Task<Stream> DownLoadDwgBase(
            List<MelvaRa.Web.Dto.ComponentDto> remoteComponents,
            UpdateApiClient apiClient,
            StorageApiClient storageClient)
        {
            try
            {
                var sourceComponentDto =
                    remoteComponents.FirstOrDefault(c =>
                        c.ComponentType == MelvaRa.Web.Dto.Enums.ComponentType.DwgBase);
                if (sourceComponentDto != null)
                {
                    // Same three-source order as DownloadDatabase, with the DwgBase component
                    // version in the file name.
                    var fileName = $"DwgBase_{sourceComponentDto.Version}.mpif";
                    Stream fileStreamMemory = await storageClient.DownloadDwgBase(fileName);
                    if (fileStreamMemory == null)
                    {
                        fileStreamMemory = await TryDownloadFromServer(apiClient, fileName);
                    }

                    if (fileStreamMemory != null && fileStreamMemory.Length > 0)
                    {
                        return fileStreamMemory;
                    }

                    var remoteUri = "https://installer.example/Downloads/DwgBase/" + fileName;
                    return await DownloadSourceFile(remoteUri, true, false);
                }

                // No DwgBase component means no stream; InstallCore then leaves the DwgBase folder
                // alone.
                return null;
            }
            catch (Exception ex)
            {
                MessageUtils.ShowException(ex);
                return null;
            }
        }

        private static async Task<Stream> TryDownloadFromServer(UpdateApiClient apiClient, string fileName)
        {
            try
            {
                Stream fileStreamMemory = await apiClient.DownloadInstallationFile(fileName);
                // Exceptions and empty streams both become null, so callers only need a null
                // check.
                return fileStreamMemory != null && fileStreamMemory.Length > 0 ? fileStreamMemory : null;
            }
            catch
            {
                return null;
            }
        }

        private static string GetDwgBaseFolder()
        {
            // Always resolves to AppData\LanleTro Data\DwgBase, independent of InstallationFolder.
            // CreateDirectory does nothing for folders that already exist, so repeated calls are
            // harmless.
            var lanleTroData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "LanleTro Data");
            Directory.CreateDirectory(lanleTroData);
            var directory = Path.Combine(lanleTroData, "DwgBase");
            Directory.CreateDirectory(directory);
            return directory;
        }

        private async Task<bool> InstallPlugins(
            List<MelvaRa.Web.Dto.PluginDto> remotePlugins,
            UpdateApiClient apiClient,
            StorageApiClient storageClient)
        {
            // Works in three phases. It builds Plugins from the remote list and the installed
            // product versions, drops entries already present locally, then downloads and extracts
            // the rest with at most ten tasks at once per phase. It returns true when nothing
            // needed installing or at least one plugin was extracted.
            PluginsDownloadOpacity = 1;

            // files, for download error
            List<string> filedDownload = new List<string>();

            try
            {
                // Считываем версии
                var autocadVersions = ProductStorage.GetExternalVersions("autocad").ToList();
                var revitVersions = ProductStorage.GetExternalVersions("revit").ToList();
                var rengaVersions = ProductStorage.GetExternalVersions("renga").ToList();
                var nanocadVersions = ProductStorage.GetExternalVersions("nanocad").ToList();

                // только плагины для установленных продуктов (с учётом версий)
                // заполняем для каждого плагина версию продукта, которая есть в списке указанных для плагина
                ProgressMaximum = remotePlugins.Count;
                int index = 0;
                var progressText = Langs.GetLangValue("p14");
                foreach (var pluginDto in remotePlugins)
                {
                    index++;
                    // The first phase only builds the list, so the counter runs over remote
                    // plugins, such as 4/12.
                    ProgressText = $"{progressText}: {index}/{ProgressMaximum}";
                    ProgressValue = index;
                    await Task.Delay(10);
                    // A plugin yields one entry per supported version that is installed. For
                    // example, a Revit plugin listing 2022, 2023 and 2024, with Revit 2023 and
                    // 2024 installed, adds two entries. Renga versions are matched through
                    // ProductHelpers instead of an exact Contains.
                    foreach (var availPrdVersion in pluginDto.AvailProductExternalVersion)
                    {
                        if (pluginDto.ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.AutoCAD &&
                            autocadVersions.Contains(availPrdVersion) ||
                            pluginDto.ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.Revit &&
                                 revitVersions.Contains(availPrdVersion) ||
                            pluginDto.ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.Renga &&
                                 ProductHelpers.IsPluginVersionMatchProductVersion(availPrdVersion, rengaVersions, "renga") ||
                            pluginDto.ProductFor == MelvaRa.Web.Dto.Enums.ProductFor.nanoCAD &&
                                 nanocadVersions.Contains(availPrdVersion))
                        {
                            string installationFileName =
                                $"{pluginDto.Name}_{availPrdVersion}_{pluginDto.Version}.mpif";
                            AddDownloadedPluginToList(pluginDto, availPrdVersion, installationFileName);
                        }
                    }
                }

                // remove local exist plugins
                // Проверяем, что данные плагины не установлены
                for (int i = Plugins.Count - 1; i >= 0; i--)
                {
                    // Entries whose DLL already exists with the same version are removed, so an
                    // update downloads only changed or missing plugins.
                    if (HasLocalPlugin(Plugins[i]))
                    {
                        Plugins.RemoveAt(i);
                    }
                }

                // An empty list here means every matching plugin is already installed, which
                // counts as success for every plugin row.
                if (Plugins.Count == 0)
                {
                    // Значит все плагины уже установлены, поэтому всё ок и можем инитить файл конфигурации
                    PluginsDownloadSuccess = Visibility.Visible;
                    PluginsExtractSuccess = Visibility.Visible;
                    PluginsExtractOpacity = 1;
                    PluginsInstallationSuccess = Visibility.Visible;
                    return true;
                }

                ProgressValue = 0;
                await Task.Delay(10);
                var plugins = Plugins.Where(p => !string.IsNullOrEmpty(p.InstallationFileName)).ToList();
                ProgressValue = 0;
                // The progress maximum is reset to the number of files actually downloaded in this
                // phase.
                ProgressMaximum = plugins.Count;
                // At most ten downloads run at once; each task waits for a slot and releases it in
                // finally, even when its download throws.
                SemaphoreSlim semaphore = new SemaphoreSlim(10);
                await Task.WhenAll(
                    plugins.Select(async (plugin) =>
                    {
                        await semaphore.WaitAsync();
                        try
                        {
                            // The counter advances before the download, so the text names the file
                            // being fetched, for example 3/12 [A_2024_1.0.0] for
                            // A_2024_1.0.0.mpif.
                            ProgressValue += 1;
                            ProgressText = $"{Langs.GetLangValue("p11")}: {ProgressValue}/{plugins.Count}" +
                                           $" [{plugin.InstallationFileName.Replace(".mpif", string.Empty)}]";

                            // The storage client is tried first and the update API by file name
                            // second. A null from both marks the plugin as not installed without
                            // listing it, while an exception adds its name to filedDownload.
                            plugin.Stream = await storageClient.DownloadPluginMpif(plugin.ProductFor, plugin.AvailProductExternalVersion, plugin.Name, plugin.Version) 
                                            ?? await TryDownloadFromServer(apiClient, plugin.InstallationFileName);
                            if (plugin.Stream == null)
                            {
                                _wasNotInstalledPlugins = true;
                            }
                        }
                        catch
                        {
                            filedDownload.Add(plugin.Name + "_" + plugin.AvailProductExternalVersion + "_" + plugin.Version);
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    }));
            }
            catch (Exception ex)
            {
                // A failure while building or downloading the list marks the download row failed,
                // but extraction below still runs for any streams that did arrive.
                MessageUtils.ShowException(ex);
                PluginsDownloadNotSuccess = Visibility.Visible;
                PluginsDownloadSuccess = Visibility.Hidden;
            }

            // Files have error when download
            if (filedDownload.Count > 0)
            {
                // All failed names are shown in one message, sorted alphabetically.
                MessageUtils.ShowError(
                    Langs.GetLangValue("err10") + Environment.NewLine +
                    string.Join(Environment.NewLine, filedDownload.OrderBy(n => n)));
            }

            ProgressValue = 0;
            ProgressText = string.Empty;
            // Extraction runs only if at least one stream arrived; otherwise both the download and
            // extract rows are marked failed.
            if (Plugins.Any(p => p.Stream != null))
            {
                // Running products are checked again just before plugin files are overwritten.
                if (!CanExtractFiles())
                {
                    PluginsExtractNotSuccess = Visibility.Visible;
                    return false;
                }

                // Распаковываем (копируем)
                ProgressMaximum = Plugins.Count;

                PluginsDownloadSuccess = Visibility.Visible;
                PluginsExtractOpacity = 1;
                int notExtracted = 0;
                // Extraction also runs up to ten at once, and a plugin without a stream counts as
                // not extracted.
                SemaphoreSlim semaphore = new SemaphoreSlim(10);
                await Task.WhenAll(Plugins.Select(async (plugin) =>
                {
                    await semaphore.WaitAsync();
                    try
                    {
                        ProgressValue += 1;
                        ProgressText = $"{Langs.GetLangValue("p2")}: {ProgressValue}/{Plugins.Count}";
                        if (plugin.Stream == null || !ExtractFiles(plugin.Stream, InstallationFolder, false, false))
                        {
                            notExtracted++;
                        }
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }));
                ProgressValue = 0;
                ProgressText = string.Empty;
                // The stage fails only when no plugin was extracted; for example, with five
                // plugins and one failure it still reports success.
                if (notExtracted == Plugins.Count)
                {
                    PluginsExtractNotSuccess = Visibility.Visible;
                    return false;
                }
                else
                {
                    PluginsExtractSuccess = Visibility.Visible;
                    PluginsInstallationSuccess = Visibility.Visible;
                    return true;
                }
            }

            PluginsDownloadNotSuccess = Visibility.Visible;
            PluginsExtractNotSuccess = Visibility.Visible;
            return false;
        }

        private void AddDownloadedPluginToList(MelvaRa.Web.Dto.PluginDto pluginDto, string availPrdVersion, string installationFileName)
        {
            // Version and ProductFor are stored as strings. The ProductFor enum name later becomes
            // a folder name in HasLocalPlugin and an argument to the storage download.
            var plugin = new LanleTroPlugin
            {
                Name = pluginDto.Name,
                AvailProductExternalVersion = availPrdVersion,
                CanAddToRibbon = pluginDto.CanAddToRibbon,
                Version = pluginDto.Version.ToString(),
                ProductFor = pluginDto.ProductFor.ToString(),
                InstallationFileName = installationFileName
            };
            Plugins.Add(plugin);
        }

        private bool HasLocalPlugin(LanleTroPlugin plugin)
        {
            // Without an installation folder nothing can be present locally, so every plugin is
            // downloaded.
            if (!Directory.Exists(InstallationFolder))
            {
                return false;
            }

            try
            {
                // The DLL path is Functions\ProductFor\Name\Name_version.dll, or Name.dll when
                // there is no product version. For example, plugin A for Revit 2024 is looked up
                // as Functions\Revit\A\A_2024.dll.
                string dest = Path.Combine(
                    Path.Combine(InstallationFolder, "Functions", plugin.ProductFor, plugin.Name),
                    string.IsNullOrEmpty(plugin.AvailProductExternalVersion)
                        ? plugin.Name + ".dll"
                        : plugin.Name + "_" + plugin.AvailProductExternalVersion + ".dll");
                if (File.Exists(dest) &&
                    Version.Parse(FileVersionInfo.GetVersionInfo(dest).FileVersion) == Version.Parse(plugin.Version))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Download source file
        /// </summary>
        /// <param name="url">Source file uri</param>
        /// <param name="showProgressText">Show progress text</param>
        /// <param name="isNewUrlForAutocad">True - only for new URL scheme</param>
        /// <returns>Copy of source MemoryStream</returns>
        private async Task<MemoryStream> DownloadSourceFile(string url, bool showProgressText, bool isNewUrlForAutocad)
        {
            // check for supported
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var uri = new StringBuilder();
            // Each character in the regex range is replaced by its URL encoding in code page 1251;
            // every other character is copied unchanged.
            Regex regex = new Regex("[А-я]");
            foreach (char c in url)
            {
                if (regex.Match(c.ToString()).Success)
                {
                    uri.Append(HttpUtility.UrlEncode(c.ToString(), Encoding.GetEncoding(1251)));
                }
                else
                {
                    uri.Append(c);
                }
            }

            long remoteSize;
            try
            {
                // A first request reads only ContentLength for the percentage; its response stream
                // is opened and disposed without reading, and the same proxy setup is used for
                // both requests.
                WebRequest request = WebRequest.Create(uri.ToString());
                MelvaRa.Helpers.Proxy.SetProxy(request, this, false);
                using (WebResponse response = await request.GetResponseAsync())
                {
                    using (response.GetResponseStream())
                    {
                        remoteSize = response.ContentLength;
                    }
                }
            }
            catch (Exception exception)
            {
                // isNewUrlForAutocad true suppresses the error message; both callers in this class
                // pass false.
                if (!isNewUrlForAutocad)
                {
                    MessageUtils.ShowException(exception);
                }

                return null;
            }

            // Data is read in 2 MB chunks into memory, so the whole file is held in RAM until
            // extraction.
            const int bufferSize = 2 * 1024 * 1024; // 2Mb
            var fileStreamMemory = new MemoryStream();
            int bytesReadTotal = 0;
            try
            {
                WebClient webClient = new WebClient();
                MelvaRa.Helpers.Proxy.SetProxy(webClient, this, false);
                using (webClient)
                {
                    using (Stream streamRemote = webClient.OpenRead(new Uri(uri.ToString())))
                    {
                        byte[] byteBuffer = new byte[bufferSize];
                        int bytesRead = 0;
                        DownloadProgressMaximum = 100;
                        DownloadProgressValue = 0;
                        int per = 0;
                        while (streamRemote != null && (bytesRead = await streamRemote.ReadAsync(byteBuffer, 0, byteBuffer.Length)) > 0)
                        {
                            bytesReadTotal += bytesRead;
                            await fileStreamMemory.WriteAsync(byteBuffer, 0, bytesRead);

                            // show progress
                            int percent = (int)(((double)bytesReadTotal / remoteSize) * 100);
                            if (percent > per)
                            {
                                per = percent;
                                DownloadProgressValue = per;
                                if (showProgressText)
                                {
                                    ProgressText = $"{Langs.GetLangValue("p9")}: {per}%";
                                    await Task.Delay(10);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
                return null;
            }

            // The download bar and text are cleared after a successful download; the failure paths
            // above return before reaching this.
            DownloadProgressValue = 0;
            if (showProgressText)
            {
                ProgressText = string.Empty;
            }

            return fileStreamMemory;
        }

        private static bool CanRunRengaConnection()
        {
            // Outside silent mode the Renga connection is always allowed.
            if (!MessageUtils.IsSilentMode)
            {
                return true;
            }

            // In silent mode Renga is connected only when the process runs in the Administrators
            // role; a failure to read the identity is logged and treated as not elevated.
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                MessageUtils.WriteToLog("Не удалось определить права процесса: " + exception.Message);
            }

            MessageUtils.WriteToLog(
                "Renga connection skipped: elevation required, but the installer is not running as administrator");
            return false;
        }

        private bool CanExtractFiles()
        {
            // A fresh install never asks to close products; an existing one requires
            // WaitForClosingRunningProducts to succeed.
            return !HasInstalledLanleTro || WaitForClosingRunningProducts();
        }

        private bool ExtractFiles(Stream memoryStream, string extractTo, bool onlyFiles, bool showProgress)
        {
            // A non-seekable stream is first copied to a MemoryStream so the reader can start from
            // position 0. The input stream is disposed in finally in every case, so callers must
            // not reuse it. Any failure shows the exception and returns false.
            Stream archiveStream = memoryStream;
            MemoryStream repackedStream = null;
            try
            {
                if (!memoryStream.CanSeek)
                {
                    repackedStream = new MemoryStream();
                    memoryStream.CopyTo(repackedStream);
                    archiveStream = repackedStream;
                }

                archiveStream.Position = 0;
                var zipArchive = new ZipReader(archiveStream);
                if (onlyFiles)
                {
                    ExtractToDirectoryOnlyFiles(zipArchive, extractTo, showProgress);
                }
                else
                {
                    ExtractToDirectory(zipArchive, extractTo, showProgress);
                }
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
                return false;
            }
            finally
            {
                repackedStream?.Dispose();
                memoryStream.Dispose();
            }

            return true;
        }

        public void ExtractToDirectory(ZipReader archive, string destinationDirectoryName, bool showProgress)
        {
            // extract files and folders
            if (showProgress)
            {
                ProgressMaximum = archive.Entries.Count;
            }

            for (int i = 0; i < archive.Entries.Count; i++)
            {
                if (showProgress)
                {
                    ProgressValue = i + 1;
                    ProgressText = $"{Langs.GetLangValue("p10")}: {i + 1}/{archive.Entries.Count}";
                    // Application.DoEvents pumps pending window messages, and the thread sleeps 10
                    // ms per entry while this synchronous loop runs.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }

                ZipEntry entry = archive.Entries[i];
                // Archive paths use forward slashes, so they are converted and appended to the
                // target; for example, Functions/A.dll under C:\X becomes C:\X\Functions\A.dll.
                string filePath = (destinationDirectoryName.TrimEnd('\\') + "\\" +
                                   entry.FullName.Replace('/', '\\'));

                // Entries whose full path falls outside the target folder, such as ones containing
                // ..\ segments, are skipped.
                if (!IsInsideDirectory(destinationDirectoryName, filePath))
                {
                    continue;
                }

                if (entry.IsDirectory)
                {
                    // A directory entry's path ends with a separator, so GetDirectoryName returns
                    // that folder itself.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ??
                                              throw new InvalidOperationException());
                }
                else
                {
                    // создаём необходимые папки для файла
                    string cd = destinationDirectoryName;
                    // Folders for a file are created one segment at a time, skipping the last
                    // segment. For example, Functions/Revit/A/A.dll creates Functions,
                    // Functions\Revit and Functions\Revit\A under the target.
                    for (int j = 0; j < entry.FullName.Replace('/', '\\').Split('\\').Length - 1; j++)
                    {
                        var folder = entry.FullName.Replace('/', '\\').Split('\\')[j];
                        cd = cd + "\\" + folder;
                        Directory.CreateDirectory(cd);
                    }

                    bool canExtract = true;
                    // Проверка, если в почтовом архиве файл является более старым - игнорируем его.
                    // Актуально, когда у нас часть плагина запущена (например AI_OpenNurbsIO) даже после закрытия всех продуктов
                    if (File.Exists(filePath))
                    {
                        // An existing file newer than the archive entry is kept; an older or
                        // equally old one has its attributes reset and is overwritten.
                        if (File.GetLastWriteTime(filePath) > entry.LastWriteTime)
                        {
                            canExtract = false;
                        }
                    }

                    if (canExtract)
                    {
                        SetFileAttributes(filePath);
                        archive.ExtractToFile(entry, filePath, true);
                    }
                }
            }

            if (showProgress)
            {
                ProgressValue = 0;
                ProgressText = string.Empty;
            }
        }

        public void ExtractToDirectoryOnlyFiles(ZipReader archive, string destinationDirectoryName, bool showProgress)
        {
            // extract files and folders
            if (showProgress)
            {
                ProgressMaximum = archive.Entries.Count;
            }

            for (int i = 0; i < archive.Entries.Count; i++)
            {
                if (showProgress)
                {
                    ProgressValue = i + 1;
                    ProgressText = $"{Langs.GetLangValue("p10")}: {i + 1}/{archive.Entries.Count}";
                }

                // The 10 ms sleep runs for every entry, even when showProgress is false.
                Thread.Sleep(10);

                ZipEntry entry = archive.Entries[i];
                if (!entry.IsDirectory)
                {
                    // Only the entry's file name is used, so a/b/c.dwg lands as c.dwg directly in
                    // the target, and entries with the same name in different folders go to one
                    // path.
                    var filePath = Path.Combine(destinationDirectoryName, entry.Name);
                    if (!IsInsideDirectory(destinationDirectoryName, filePath))
                    {
                        continue;
                    }

                    bool canExtract = true;
                    // Проверка, если в почтовом архиве файл является более старым - игнорируем его.
                    // Актуально, когда у нас часть плагина запущена (например AI_OpenNurbsIO) даже после закрытия всех продуктов
                    if (File.Exists(filePath))
                    {
                        // Same rule as ExtractToDirectory: a newer existing file is left in place.
                        if (File.GetLastWriteTime(filePath) > entry.LastWriteTime)
                        {
                            canExtract = false;
                        }
                    }

                    if (canExtract)
                    {
                        SetFileAttributes(filePath);
                        archive.ExtractToFile(entry, filePath, true);
                    }
                }
            }

            if (showProgress)
            {
                ProgressValue = 0;
                ProgressText = string.Empty;
            }
        }

        private static void SetFileAttributes(string fileName)
        {
            // Принудительно выставляем файлу атрибут Normal 
            // Во многих случаях атрибуты являются ReadOnly
            // или Hidden
            if (File.Exists(fileName))
            {
                // Errors are ignored, so extraction is still attempted on a file whose attributes
                // could not be changed.
                try
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                catch
                {
                    // ignore
                }
            }
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            // A trailing separator is added so C:\X\LanleTro does not accept C:\X\LanleTroOther;
            // the comparison ignores case.
            var root = Path.GetFullPath(directory).TrimEnd('\\') + "\\";
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Проверка и создание необходимых папок
        /// </summary>
        private void CheckAndCreateDirectories()
        {
            // These three folders must exist under InstallationFolder even when the core archive
            // lacks them; CreateDirectory leaves existing ones as they are.
            var listToCheck = new List<string>
            {
                "Functions",
                "Data",
                "Languages"
            };
            foreach (var dir in listToCheck)
            {
                var d = Path.Combine(InstallationFolder, dir);
                Directory.CreateDirectory(d);
            }
        }

        private void MoveDwgBase()
        {
            // Looks for DwgBase in the older location under the Data folder and moves it to
            // GetDwgBaseFolder; any failure is ignored, and the run continues.
            var oldPath = Path.Combine(InstallationParentFolder, "LanleTro", "Data", "DwgBase");
            if (Directory.Exists(oldPath))
            {
                try
                {
                    var newPath = GetDwgBaseFolder();
                    FileSystem.MoveDirectory(oldPath, newPath);
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Перемещение LanleTro в папку AppData
        /// </summary>
        private async Task MoveToAppData()
        {
            try
            {
                // Five numbered steps drive ProgressValue from 1 to 5, while DownloadProgressValue
                // counts items inside a step. The steps create the target, recreate the folder
                // tree, move files, rewrite registry paths and patch Revit and Renga descriptors,
                // and then the old tree is deleted.
                IsEnabled = false;
                ProgressMaximum = 5;
                ProgressValue = 1;

                // 1 - Определение папок
                var curPath = InstallationFolder;
                var newPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanleTro");
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }

                await Task.Delay(10);

                ProgressValue = 2;

                // 2 - Создание всех папок
                DownloadProgressValue = 0;
                // The maximum counts every subfolder at any depth, matching the one increment per
                // folder in CreateSubDirectories.
                DownloadProgressMaximum = Directory.GetDirectories(curPath, "*", SearchOption.AllDirectories).Length;
                await CreateSubDirectories(curPath, newPath);

                await Task.Delay(10);

                ProgressValue = 3;

                // 3 - Перемещение файлов
                DownloadProgressValue = 0;
                DownloadProgressMaximum = Directory.GetFiles(curPath, "*", SearchOption.AllDirectories).Length;
                foreach (string curFile in Directory.GetFiles(curPath, "*", SearchOption.AllDirectories))
                {
                    // String.Replace swaps every occurrence of the old root; for example,
                    // D:\Tools\LanleTro\Functions\A.dll becomes AppData\LanleTro\Functions\A.dll.
                    // Attributes are reset first so read-only files can be moved, and a File.Move
                    // exception ends the whole move in the outer catch.
                    var newFile = curFile.Replace(curPath, newPath);
                    ProgressText = Langs.GetLangValue("moving2") + ": " + Path.GetFileName(curFile);
                    File.SetAttributes(curFile, FileAttributes.Normal);
                    File.Move(curFile, newFile);
                    DownloadProgressValue++;
                    await Task.Delay(10);
                }

                await Task.Delay(10);

                ProgressValue = 4;

                // 4 - Перенос ключей
                // LanleTro
                DownloadProgressValue = 0;
                try
                {
                    // TopDir now points at the new folder, which HasInstalledApplication reads on
                    // the next start; errors are shown and the move continues.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\LanleTro"))
                    {
                        key?.SetValue("TopDir", newPath, RegistryValueKind.String);
                    }
                }
                catch (Exception exception)
                {
                    MessageUtils.ShowException(exception);
                }

                // Autocad
                try
                {
                    // The AutoCAD subtree under HKCU is searched so that every LanleTro LOADER
                    // value gets the old root replaced.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Autodesk\\AutoCAD"))
                    {
                        if (key != null)
                        {
                            FindAndChangeRegistryForAutocad(key, curPath, newPath);
                        }
                    }
                }
                catch (Exception exception)
                {
                    MessageUtils.ShowException(exception);
                }

                await Task.Delay(10);

                ProgressValue = 5;

                // 5 - Правка .addin-файлов revit
                DownloadProgressValue = 0;
                // Only files named exactly LanleTro.addin under the Revit add-ins location are
                // edited, and each AddIn element's Assembly path gets the old root replaced. The
                // file is read fully and closed before it is recreated for writing.
                foreach (string addinFile in Directory.GetFiles(
                             RevitAddinsLocation.Get(true),
                             "*.addin",
                             SearchOption.AllDirectories))
                {
                    if (Path.GetFileName(addinFile) == "LanleTro.addin")
                    {
                        XElement xDoc;
                        using (var stream = new FileStream(addinFile, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            xDoc = XElement.Load(stream);
                        }

                        foreach (XElement xAddIn in xDoc.Elements("AddIn"))
                        {
                            XElement xElement = xAddIn.Element("Assembly");
                            xElement?.SetValue(xElement.Value.Replace(curPath, newPath));
                        }

                        using (var stream = new FileStream(addinFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            xDoc.Save(stream);
                        }
                    }
                }

                // Renga
                var rengaRndesc = "C:\\Program Files\\Renga\\Plugins\\LanleTro\\LanleTro.rndesc";
                // The Renga descriptor is looked for at one fixed Program Files path. Its
                // PluginFilename gets the same root replacement, and errors are shown without
                // stopping the move.
                if (File.Exists(rengaRndesc))
                {
                    try
                    {
                        XElement xDoc;
                        using (var stream = new FileStream(rengaRndesc, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            xDoc = XElement.Load(stream);
                        }

                        var xElement = xDoc.Element("PluginFilename");
                        xElement?.SetValue(xElement.Value.Replace(curPath, newPath));
                        using (var stream = new FileStream(rengaRndesc, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            xDoc.Save(stream);
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageUtils.ShowException(exception);
                    }
                }

                // Удаление старых директорий
                foreach (string dir in Directory.GetDirectories(curPath, "*", SearchOption.TopDirectoryOnly))
                {
                    // Subfolders are deleted one by one first, ignoring failures, then the old
                    // root itself; a locked file leaves part of the old folder behind.
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch
                    {
                        // ignore
                    }
                }

                try
                {
                    Directory.Delete(curPath, true);
                }
                catch
                {
                    // ignore
                }

                await Task.Delay(10);

                // Controls and bars are restored only when every step ran; an exception caught
                // below leaves IsEnabled false.
                IsEnabled = true;
                ClearAllProgressBars();
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }
        }

        /// <summary>
        /// Создание поддиректорий при переносе
        /// </summary>
        /// <param name="fromDirectory">Исходная директория</param>
        /// <param name="destDirectory">Директория назначения</param>
        private async Task CreateSubDirectories(string fromDirectory, string destDirectory)
        {
            // Depth-first: each subfolder is created under the destination and then searched in
            // turn, adding one to DownloadProgressValue per folder.
            foreach (string directory in Directory.GetDirectories(fromDirectory, "*", SearchOption.TopDirectoryOnly))
            {
                var d = Path.GetFileName(directory);
                var newDirectory = Path.Combine(destDirectory, d);
                ProgressText = Langs.GetLangValue("moving1") + ": " + Path.GetFileName(directory);
                Directory.CreateDirectory(newDirectory);
                DownloadProgressValue++;
                await Task.Delay(10);
                await CreateSubDirectories(directory, newDirectory);
            }
        }

        /// <summary>
        /// Поиск и замена ключей с директорией плагина для AutoCAD
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="oldPath">Старый путь</param>
        /// <param name="newPath">Новый путь</param>
        private void FindAndChangeRegistryForAutocad(RegistryKey key, string oldPath, string newPath)
        {
            // Subkeys are opened writable through CreateSubKey. A key named LanleTro has its
            // LOADER value rewritten and is not searched further; every other key is searched
            // recursively.
            foreach (string curkeyname in key.GetSubKeyNames())
            {
                using RegistryKey ckey = key.CreateSubKey(curkeyname);
                if (ckey != null)
                {
                    if (curkeyname == "LanleTro")
                    {
                        var oldValue = (string)ckey.GetValue("LOADER", string.Empty);
                        if (oldValue != null)
                        {
                            ckey.SetValue("LOADER", oldValue.Replace(oldPath, newPath));
                        }
                    }
                    else
                    {
                        FindAndChangeRegistryForAutocad(ckey, oldPath, newPath);
                    }
                }
            }
        }

        #endregion

        #region Properties

        public Visibility MainProgressVisibility
        {
            get => _mainProgressVisibility;
            set
            {
                // The equality guard skips notifications when FromWelcome sets the same visibility
                // again.
                if (Equals(value, _mainProgressVisibility))
                {
                    return;
                }

                _mainProgressVisibility = value;
                OnPropertyChanged();
            }
        }

        private Visibility _mainProgressVisibility = Visibility.Hidden;

        public double ProgressMaximum
        {
            get => _progressMaximum;
            set
            {
                _progressMaximum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 1, the value ClearAllProgressBars restores, so an idle bar at value 0 shows as
        /// empty.
        /// </summary>
        private double _progressMaximum = 1;

        public double DownloadProgressMaximum
        {
            get => _downloadProgressMaximum;
            set
            {
                _downloadProgressMaximum = value;
                OnPropertyChanged();
            }
        }

        private double _downloadProgressMaximum;

        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        private double _progressValue;

        public double DownloadProgressValue
        {
            get => _downloadProgressValue;
            set
            {
                _downloadProgressValue = value;
                OnPropertyChanged();
            }
        }

        private double _downloadProgressValue;

        public string ProgressText
        {
            get => _progressText;
            set
            {
                _progressText = value;
                OnPropertyChanged();
            }
        }

        private string _progressText;

        /// <summary>
        /// Если <see langword="true"/> - будут отображены только прогресс-бар "Установка"
        /// </summary>
        public bool IsIndeterminateProgress
        {
            get => _isIndeterminateProgress;
            set
            {
                // Nothing in this class sets this flag; the guard only avoids redundant
                // notifications.
                if (_isIndeterminateProgress == value)
                {
                    return;
                }

                _isIndeterminateProgress = value;
                OnPropertyChanged();
            }
        }

        private void ClearAllProgressBars()
        {
            // Maximums go back to 1 and values to 0, so no bar keeps a stale fraction between
            // stages; the stage visibilities are not touched.
            ProgressMaximum = 1;
            ProgressValue = 0;
            ProgressText = string.Empty;

            DownloadProgressMaximum = 1;
            DownloadProgressValue = 0;
        }
        #endregion

        #region SetUp Proxy

        public bool SetUpProxy
        {
            get => _setUpProxy;
            set
            {
                // These proxy values are plain notifying properties; nothing in this class reads
                // them directly, while the view model itself is passed to Proxy.SetProxy and the
                // client factories.
                _setUpProxy = value;
                OnPropertyChanged();
            }
        }

        public string ProxyAddress
        {
            get => _proxyAddress;
            set
            {
                _proxyAddress = value;
                OnPropertyChanged();
            }
        }

        public string ProxyPort
        {
            get => _proxyPort;
            set
            {
                _proxyPort = value;
                OnPropertyChanged();
            }
        }

        public string ProxyLogin
        {
            get => _proxyLogin;
            set
            {
                _proxyLogin = value;
                OnPropertyChanged();
            }
        }

        public string ProxyPassword
        {
            get => _proxyPassword;
            set
            {
                _proxyPassword = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Установка конфигурационных файлов

        public double RegistrationOpacity
        {
            get => _registrationOpacity;
            set
            {
                _registrationOpacity = value;

                // Same rule as the other stage rows: a value within 0.1 of 1 switches the
                // registration spinner on.
                if (Math.Abs(value - 1) < 0.1)
                {
                    RegistrationProgress = Visibility.Visible;
                }

                OnPropertyChanged();
            }
        }

        public Visibility RegistrationSuccess
        {
            get => _registrationSuccess;
            set
            {
                _registrationSuccess = value;
                // A registration result hides the spinner; Installation sets exactly one of
                // Success or NotSuccess after Registration returns.
                if (value == Visibility.Visible)
                {
                    RegistrationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility RegistrationNotSuccess
        {
            get => _registrationNotSuccess;
            set
            {
                _registrationNotSuccess = value;
                if (value == Visibility.Visible)
                {
                    RegistrationProgress = Visibility.Hidden;
                }

                OnPropertyChanged();
            }
        }

        public Visibility RegistrationProgress
        {
            get => _registrationProgress;
            set
            {
                _registrationProgress = value;
                OnPropertyChanged();
            }
        }

        private double _registrationOpacity = 0.5;

        private Visibility _registrationSuccess = Visibility.Hidden;

        private Visibility _registrationNotSuccess = Visibility.Hidden;
        private Visibility _registrationProgress = Visibility.Hidden;

        /// <summary>
        /// Установка конфигурационных файлов, проброс кэша
        /// </summary>
        /// <param name="components">All remote components</param>
        /// <param name="generalVersion">Updater version</param>
        /// <param name="connectToRenga">True - will try to connect to renga</param>
        /// <returns>True - success, False - error</returns>
        private async Task<bool> Registration(
            List<MelvaRa.Web.Dto.ComponentDto> components,
            Version generalVersion,
            bool connectToRenga)
        {
            try
            {
                // Six numbered steps set ProgressValue from 1 to 6. Any exception stops at the
                // current step, clears the progress and returns false, which Installation shows as
                // RegistrationNotSuccess.
                string autoUpdater = Path.Combine(InstallationFolder, "mpAutoUpdater.exe");
                string configurator = Path.Combine(InstallationFolder, "mpConfig.exe");

                // 1
                ProgressMaximum = 6;
                ProgressValue = 1;
                ProgressText = Langs.GetLangValue("p3");
                await Task.Delay(10);
                CreateRegistryKeys();
                // First throws when the server lists no ExtGeneralFiles component, which ends
                // registration through the catch below.
                VersionUtils.SetExtGeneralFilesVersion(components
                    .First(c => c.ComponentType == MelvaRa.Web.Dto.Enums.ComponentType.ExtGeneralFiles).Version);

                await Task.Delay(10);
                // 2
                ProgressValue = 2;
                ProgressText = Langs.GetLangValue("p4");
                // The user config file is initialized before the menu step, which receives
                // UserConfigFile.UserDataDirectory.
                UserConfigFile.InitConfigFile();
                await Task.Delay(10);
                SetLanguage();
                await Task.Delay(10);

                // Регистрация плагинов в реестре
                DownloadProgressMaximum = Plugins.Count;
                // Every entry left in Plugins is registered as enabled. Plugins already present
                // locally were removed from Plugins earlier and are not written again here.
                for (int i = 0; i < Plugins.Count; i++)
                {
                    DownloadProgressValue = i + 1;
                    ProgressText = Langs.GetLangValue("p3") + ": " + Plugins[i].Name;
                    AddPluginToRegistry(Plugins[i]);
                    await Task.Delay(10);
                }

                DownloadProgressValue = 0;

                // 3
                ProgressValue = 3;
                ProgressText = Langs.GetLangValue("p6");
                // Standard menus are set for every product family found, whatever the InstallFor
                // flags say.
                if (ProductStorage.Autocad.Any())
                {
                    await Utils.MenuUtils.SetStandardMenu(
                        MelvaRa.Web.Dto.Enums.ProductFor.AutoCAD,
                        InstallationFolder,
                        UserConfigFile.UserDataDirectory,
                        this);
                }

                if (ProductStorage.Revit.Any())
                {
                    await Utils.MenuUtils.SetStandardMenu(
                        MelvaRa.Web.Dto.Enums.ProductFor.Revit,
                        InstallationFolder,
                        UserConfigFile.UserDataDirectory,
                        this);
                }

                await Task.Delay(10);

                // 4
                ProgressValue = 4;
                ProgressText = Langs.GetLangValue("p5");
                await Task.Delay(10);
                // IsConnected is set on every found version of each selected family. For Renga
                // this happens only when connectToRenga is true, though the progress still counts
                // each version.
                if (InstallForAutoCAD)
                {
                    DownloadProgressMaximum = ProductStorage.Autocad.Count;
                    for (int i = 0; i < ProductStorage.Autocad.Count; i++)
                    {
                        DownloadProgressValue = i + 1;
                        ProductStorage.Autocad[i].IsConnected = true;
                        await Task.Delay(10);
                    }

                    DownloadProgressValue = 0;
                }

                if (InstallForRevit)
                {
                    DownloadProgressMaximum = ProductStorage.Revit.Count;
                    for (int i = 0; i < ProductStorage.Revit.Count; i++)
                    {
                        DownloadProgressValue = i + 1;
                        ProductStorage.Revit[i].IsConnected = true;
                        await Task.Delay(10);
                    }

                    DownloadProgressValue = 0;
                }

                if (InstallForRenga)
                {
                    DownloadProgressMaximum = ProductStorage.Renga.Count;
                    for (int i = 0; i < ProductStorage.Renga.Count; i++)
                    {
                        DownloadProgressValue = i + 1;
                        if (connectToRenga)
                        {
                            ProductStorage.Renga[i].IsConnected = true;
                        }

                        await Task.Delay(10);
                    }

                    DownloadProgressValue = 0;
                }

                if (InstallForNanoCAD)
                {
                    DownloadProgressMaximum = ProductStorage.Nanocad.Count;
                    for (int i = 0; i < ProductStorage.Nanocad.Count; i++)
                    {
                        DownloadProgressValue = i + 1;
                        ProductStorage.Nanocad[i].IsConnected = true;
                        await Task.Delay(10);
                    }

                    DownloadProgressValue = 0;
                }
                
                // 5
                ProgressValue = 5;
                ProgressText = Langs.GetLangValue("p7");
                // The updater is added to the current user's Run key only when its exe exists, so
                // Windows starts it at logon.
                if (File.Exists(autoUpdater))
                {
                    using var key = Registry.CurrentUser.OpenSubKey(
                        "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    key?.SetValue("LanleTroAutoUpdater", autoUpdater);
                }

                // 6
                ProgressValue = 6;
                ProgressText = Langs.GetLangValue("p8");
                // Добавление иконки для панели управления
                // Шаг 1 - пробрасываем в папку LanleTro Data в AppData
                var shortcutsDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "LanleTro Data");
                // The embedded icon is written to LanleTro Data, outside InstallationFolder, and
                // the uninstall entry refers to that file.
                Directory.CreateDirectory(shortcutsDirectory);
                var icoPathName = Path.Combine(shortcutsDirectory, "LanleTro.ico");
                using (var fileStream = new FileStream(icoPathName, FileMode.Create))
                {
                    Properties.Resources.LanleTro.Save(fileStream);
                }

                AddProgramToControlPanel(
                    InstallationFolder,
                    icoPathName,
                    Path.Combine(InstallationFolder, "Uninstaller.exe"),
                    generalVersion);
                try
                {
                    // Firewall rules are added only when a firewall is present and enabled;
                    // failures are ignored and do not fail registration.
                    if (FirewallHelper.Instance.IsFirewallInstalled && FirewallHelper.Instance.IsFirewallEnabled)
                    {
                        FirewallHelper.Instance.GrantAuthorization(autoUpdater, "LanleTro AutoUpdater");
                        FirewallHelper.Instance.GrantAuthorization(configurator, "LanleTro Configurator");
                    }
                }
                catch
                {
                    // ignore
                }

                return true;
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
                ProgressText = string.Empty;
                ProgressValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Создание основных ключей реестра
        /// </summary>
        private void CreateRegistryKeys()
        {
            try
            {
                // TopDir and LicenseAgreement are always overwritten. AutoUpdater values are
                // written only when missing, so settings a user already changed survive a
                // reinstall or update.
                var key = Registry.CurrentUser.CreateSubKey("Software\\LanleTro");
                if (key != null)
                {
                    using (key)
                    {
                        key.SetValue("TopDir", InstallationFolder, RegistryValueKind.String);
                        key.SetValue("LicenseAgreement", "True", RegistryValueKind.String);

                        // В ключе AutoUpdater данные аргументы могут отсутствовать: 'LoadWithWindows', 'GetStandardCui',
                        // 'UpdateCheckTime', 'DoubleMouseClick', 'ShowProgressDialog', 'NotShowNotificationsForUnimportantUpdates', 'ShowHtmlExceptionMessage'
                        var updaterKey = key.OpenSubKey("AutoUpdater", true) ?? key.CreateSubKey("AutoUpdater");
                        if (updaterKey != null)
                        {
                            using (updaterKey)
                            {
                                var keyNames = updaterKey.GetValueNames();
                                if (!keyNames.Contains("LoadWithWindows"))
                                {
                                    // SetValue stores the bool defaults as the strings True or
                                    // False, while the numbers 3 and 0 are stored as DWORD values.
                                    updaterKey.SetValue("LoadWithWindows", true);
                                }

                                if (!keyNames.Contains("GetStandardCui"))
                                {
                                    updaterKey.SetValue("GetStandardCui", true);
                                }

                                if (!keyNames.Contains("UpdateCheckTime"))
                                {
                                    updaterKey.SetValue("UpdateCheckTime", 3);
                                }

                                if (!keyNames.Contains("DoubleMouseClick"))
                                {
                                    updaterKey.SetValue("DoubleMouseClick", 0);
                                }

                                if (!keyNames.Contains("ShowProgressDialog"))
                                {
                                    updaterKey.SetValue("ShowProgressDialog", true);
                                }

                                if (!keyNames.Contains("NotShowNotificationsForUnimportantUpdates"))
                                {
                                    updaterKey.SetValue("NotShowNotificationsForUnimportantUpdates", true);
                                }

                                if (!keyNames.Contains("ShowHtmlExceptionMessage"))
                                {
                                    updaterKey.SetValue("ShowHtmlExceptionMessage", true);
                                }

                                if (!keyNames.Contains("AutoInstallNewPlugins"))
                                {
                                    updaterKey.SetValue("AutoInstallNewPlugins", false);
                                }

                                if (!keyNames.Contains("ShowResultDialog"))
                                {
                                    updaterKey.SetValue("ShowResultDialog", true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }
        }

        /// <summary>
        /// Добавление плагина и регистрация подключения
        /// </summary>
        private void AddPluginToRegistry(LanleTroPlugin plugin)
        {
            try
            {
                // OnOff is stored as True for every plugin passed in; failures are ignored, so one
                // plugin cannot stop registration.
                RegistryData.SavePluginData(plugin.Name, plugin.AvailProductExternalVersion, true.ToString(),
                    plugin.CanAddToRibbon.ToString());
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Установка языка при запуске
        /// </summary>
        private void SetLanguage()
        {
            // Picks the value for CurrentLanguage in three tries: a file whose name starts with
            // SelectedLanguage, then en-US.xml, then the first xml file found. With no Languages
            // folder nothing is written.
            var languages = Path.Combine(InstallationFolder, "Languages");
            if (Directory.Exists(languages))
            {
                var foundSelectedLang = false;
                var foundedLanguageFile = Directory.GetFiles(languages, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (var file in foundedLanguageFile)
                {
                    // Prefix matching means a SelectedLanguage of ru matches ru-RU.xml, and the
                    // registry receives SelectedLanguage as given, not the file name.
                    // string.StartsWith throws on a null SelectedLanguage.
                    if (new FileInfo(file).Name.StartsWith(SelectedLanguage))
                    {
                        foundSelectedLang = true;
                        break;
                    }
                }

                if (foundSelectedLang)
                {
                    var key = Registry.CurrentUser.CreateSubKey("Software\\LanleTro");
                    if (key != null)
                    {
                        using (key)
                        {
                            key.SetValue("CurrentLanguage", SelectedLanguage, RegistryValueKind.String);
                        }
                    }

                    return;
                }

                if (File.Exists(Path.Combine(languages, "en-US.xml")))
                {
                    var key = Registry.CurrentUser.CreateSubKey("Software\\LanleTro");
                    if (key != null)
                    {
                        using (key)
                        {
                            key.SetValue("CurrentLanguage", "en-US", RegistryValueKind.String);
                        }
                    }

                    return;
                }

                var firstLanguageFile = Directory.GetFiles(languages, "*.xml", SearchOption.TopDirectoryOnly)
                    .FirstOrDefault();
                if (firstLanguageFile != null)
                {
                    var key = Registry.CurrentUser.CreateSubKey("Software\\LanleTro");
                    if (key != null)
                    {
                        using (key)
                        {
                            // The last fallback writes the file name without extension, for
                            // example de-DE for de-DE.xml.
                            key.SetValue("CurrentLanguage", Path.GetFileNameWithoutExtension(firstLanguageFile),
                                RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        private static void SavePluginData(
            string pluginName,
            string availProductExternalVersion,
            string onOff,
            string canAddToRibbon)
        {
            // Writes OnOff and CanAddToRibbon under Software\LanleTro\Plugins\name, or one level
            // deeper under the product version when one is given; null values are stored as empty
            // strings.
            var mainKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro");
            using (mainKey)
            {
                var pluginsKey = mainKey?.CreateSubKey("Plugins");
                using (pluginsKey)
                {
                    var keyPn = pluginsKey?.CreateSubKey(pluginName);
                    using (keyPn)
                    {
                        if (!string.IsNullOrEmpty(availProductExternalVersion))
                        {
                            var keyPnAvr = keyPn?.CreateSubKey(availProductExternalVersion);
                            using (keyPnAvr)
                            {
                                keyPnAvr?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                                keyPnAvr?.SetValue("CanAddToRibbon", canAddToRibbon ?? string.Empty, RegistryValueKind.String);
                            }
                        }
                        else
                        {
                            keyPn?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                            keyPn?.SetValue("CanAddToRibbon", canAddToRibbon ?? string.Empty, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Добавление LanleTro в панель управления
        /// </summary>
        /// <param name="directory">Папка, в которой проложен LanleTro</param>
        /// <param name="icon">Иконка</param>
        /// <param name="deleteString">Строка для удаления</param>
        /// <param name="generalVersion">Version string</param>
        private static void AddProgramToControlPanel(
            string directory,
            string icon,
            string deleteString,
            Version generalVersion)
        {
            try
            {
                // First removes the machine-wide LanleTro uninstall entry, then the per-user and
                // machine-wide entries under the older display name. Failures are ignored, such as
                // missing rights for HKLM, and afterwards a per-user entry is written.
                try
                {
                    var hklm = Registry.LocalMachine;
                    using var key = hklm.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    // DeleteSubKey with false does not throw when the key is absent.
                    key?.DeleteSubKey("LanleTro", false);
                }
                catch
                {
                    // ignore
                }

                // удаляем старое наименование
                try
                {
                    var hkcu = Registry.CurrentUser;
                    using var keyC = hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    keyC?.DeleteSubKey("LanleTro for AutoCAD and Revit", false);

                    var hklm = Registry.LocalMachine;
                    using var keyM = hklm.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                    keyM?.DeleteSubKey("LanleTro for AutoCAD and Revit", false);
                }
                catch
                {
                    // ignore
                }

                // The new entry is per-user only; if the Uninstall key cannot be opened, nothing
                // is written and no error is shown.
                var rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (rk != null)
                {
                    using (rk)
                    {
                        var key = rk.CreateSubKey("LanleTro");
                        if (key != null)
                        {
                            using (key)
                            {
                                key.SetValue("DisplayName", "LanleTro", RegistryValueKind.String);
                                key.SetValue("InstallLocation", directory, RegistryValueKind.ExpandString);
                                key.SetValue("DisplayIcon", icon, RegistryValueKind.String);
                                key.SetValue("UninstallString", deleteString, RegistryValueKind.ExpandString);
                                key.SetValue("Publisher", "IP Jalnoro A.A.", RegistryValueKind.String);
                                // DisplayVersion is the updater general version that Installation
                                // read from the API just before registration.
                                key.SetValue("DisplayVersion", generalVersion.ToString(), RegistryValueKind.String);
                                key.SetValue("Contact", "https://installer.example/contacts", RegistryValueKind.String);
                                key.SetValue("EstimatedSize", VersionUtils.GetSize(), RegistryValueKind.DWord);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }
        }
        #endregion
    }
}
