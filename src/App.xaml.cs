/*
 * Starts a WPF background agent once the user's profile is ready, then turns on optional monitors
 * and timers chosen by FunctionManager flags, logging diagnostics throughout. Startup reads the
 * Local AppData shell folder, and until it holds a path containing "AppData" a 500 ms timer polls
 * again; only then is StartAgent called. StartAgent may create a repeating timer that waits for
 * Windows setup to finish before starting display dimming, and a one-shot timer that later checks
 * for a settings package and offers to install it. The timer fields are shared by the startup
 * code, the tick handlers that stop them, and OnExit. Global exception and session events are
 * hooked in the constructor and only logged.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Threading;
using LogManagerNameSpace;
using System.Runtime.ExceptionServices;
using System.Net.Sockets;
using System.ServiceModel;
using System.Collections.Generic;
using Windows.Management.Deployment;
using SyteLio.Strings;
using Timer = System.Timers.Timer;

namespace SyteLio
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Polls the profile every 500 ms until Local AppData resolves; it is created only when the
    /// first check fails.
    /// </summary>
    private Timer profileTimer = null;
    /// <summary>
    /// Repeating 10 s timer that waits for setup to finish before display dimming starts; it is
    /// stopped by its own handler or by OnExit.
    /// </summary>
    private Timer Dimtimer = null;
    /// <summary>
    /// One-shot timer for the settings-package check; AutoReset is false, so it fires once.
    /// </summary>
    private Timer QuavilorSettingTimer = null;
    /// <summary>
    /// Counts Dimtimer ticks that did not see a finished setup state; it is reset to 0 whenever
    /// dimming is started.
    /// </summary>
    private int DimCount = 0;

    /// <summary>
    /// Exception hooks are attached before any startup work runs, so failures during OnStartup and
    /// StartAgent are logged too.
    /// </summary>
    public App()
    {
      InitializeComponent();

      AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      this.DispatcherUnhandledException += App_DispatcherUnhandledException;
      this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

      // SystemEvents.SessionSwitch is a static event, so this handler stays attached for the life
      // of the process.
      Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
    }

    void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
    {
      LogManager.Instance.Log("SystemEvents_SessionSwitch - " + e.Reason.ToString());
    }
    /// <summary>
    /// Runs for every thrown exception, even ones caught later, so socket and WCF communication
    /// exceptions (including derived types, since "as" matches subclasses) are skipped to keep
    /// routine network errors out of the log.
    /// </summary>
    private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
      SocketException socketException = e.Exception as SocketException;
      if (socketException != null)
      {
        return;
      }

      CommunicationException communicationException = e.Exception as CommunicationException;

      if (communicationException != null)
      {
        return;
      }

      LogManager.Instance.Log("FirstChanceException - Message = " + e.Exception.Message);
      LogManager.Instance.Log("FirstChanceException - object = " + e.Exception.ToString());
      LogManager.Instance.Log("FirstChanceException - StackTrace = " + e.Exception.StackTrace);
    }
    /// <summary>
    /// Neither dispatcher handler sets e.Handled, so the exception still propagates after logging;
    /// with both attached, one UI-thread exception can be logged by each.
    /// </summary>
    private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      LogManager.Instance.Log("Dispatcher_UnhandledException - Message = " + e.Exception.Message);
      LogManager.Instance.Log("Dispatcher_UnhandledException - object = " + e.Exception.ToString());
      LogManager.Instance.Log("Dispatcher_UnhandledException - StackTrace = " + e.Exception.StackTrace);
    }
    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      LogManager.Instance.Log("DispatcherUnhandledException - Message = " + e.Exception.Message);
      LogManager.Instance.Log("DispatcherUnhandledException - object = " + e.Exception.ToString());
      LogManager.Instance.Log("DispatcherUnhandledException - StackTrace = " + e.Exception.StackTrace);
    }
    /// <summary>
    /// Fires for exceptions on any thread that nothing caught; the log entries are written before
    /// the runtime acts on the failure.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Exception ex = e.ExceptionObject as Exception;
      LogManager.Instance.Log("UnhandledException - Message = " + ex.Message);
      LogManager.Instance.Log("UnhandledException - object = " + ex.ToString());
      LogManager.Instance.Log("UnhandledException - StackTrace = " + ex.StackTrace);
    }

    /// <summary>
    /// Waits for the Bluetooth disconnect to finish before base.OnSessionEnding runs, so the
    /// session does not end first and a subscriber's cancel still takes effect. Wi-Fi is
    /// disconnected after Bluetooth.
    /// </summary>
    protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
    {
      LogManager.Instance.Log("OnSessionEnding - " + e.ReasonSessionEnding.ToString());
      BTConnectionManager.Instance.Disconnect().Wait();
      WifiConnectionManager.Instance.Disconnect();
      base.OnSessionEnding(e);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      // The same profile check runs here and in ProfileTimer_Elapsed; on success StartAgent runs
      // on the UI thread, while in the polled path it runs on a timer thread-pool thread.
      try
      {
        string keyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        string localAppData = string.Empty;
        RegistryKey hkcu = Registry.CurrentUser;
        RegistryKey shellFoldersKey = hkcu.OpenSubKey(keyName);
        if (shellFoldersKey != null)
        {
          localAppData = shellFoldersKey.GetValue("Local AppData") as string;
          shellFoldersKey.Close();
        }

        // An empty value or one without "AppData" is treated as a profile that is not loaded yet.
        if (string.IsNullOrEmpty(localAppData) || !localAppData.Contains("AppData"))
        {
          profileTimer = new Timer(500);
          profileTimer.Elapsed += ProfileTimer_Elapsed;
          profileTimer.Start();
        }
        else
        {
          StartAgent();
        }
      }
      catch (Exception)
      {
        // An unreadable profile key is polled again like a profile that is not ready yet.
        profileTimer = new Timer(500);
        profileTimer.Elapsed += ProfileTimer_Elapsed;
        profileTimer.Start();
      }
      // base.OnStartup runs whether or not the agent has started, so while polling, the
      // application finishes starting before StartAgent does.
      base.OnStartup(e);
    }

    /// <summary>
    /// The timer keeps its default AutoReset, so this repeats every 500 ms until the folder
    /// resolves.
    /// </summary>
    private void ProfileTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        string keyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        string localAppData = string.Empty;
        RegistryKey hkcu = Registry.CurrentUser;
        RegistryKey shellFoldersKey = hkcu.OpenSubKey(keyName);
        if (shellFoldersKey != null)
        {
          localAppData = shellFoldersKey.GetValue("Local AppData") as string;
          shellFoldersKey.Close();
        }

        if (string.IsNullOrEmpty(localAppData) || !localAppData.Contains("AppData"))
        {
          return;
        }
        // The timer is stopped and disposed before StartAgent so a later tick does not start the
        // agent again.
        profileTimer.Stop();
        profileTimer.Close();
        profileTimer.Dispose();
      }
      catch (Exception)
      {
        // The poll timer is still running, so the next tick checks again.
        return;
      }
      // Called outside the try because StartAgent catches and logs its own exceptions.
      StartAgent();
    }

    /// <summary>
    /// Logs process and user details, then starts each feature whose FunctionManager flag is set;
    /// an exception in any step skips every step after it and is only logged.
    /// </summary>
    private void StartAgent()
    {
      try
      {
        LogManager.Instance.Log("========== SyteLio - OnStartup ========== " + Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion);
        LogManager.Instance.Log("Info : Argument = " + (Environment.GetCommandLineArgs().Length > 1 ? Environment.GetCommandLineArgs()[1] : "No Argument"));
        LogManager.Instance.Log("Info : PID = " + Process.GetCurrentProcess().Id);
        // IsInRole checks the token the process runs with, so an unelevated process of an admin
        // user under UAC logs Non-Admin.
        LogManager.Instance.Log(IsAdministrator() ? "Info : IsAdministrator : Admin" : "Info : IsAdministrator : Non-Admin");
        LogManager.Instance.Log("Info : SessionId = " + Process.GetCurrentProcess().SessionId);
        LogManager.Instance.Log("Info : UserDomainName : " + Environment.UserDomainName);
        LogManager.Instance.Log("Info : UserName : " + Environment.UserName);

        if (FunctionManager.Instance.NeedDisplayManager)
        {
          // 10000 ms interval: Dimtimer_Elapsed checks setup state every 10 seconds.
          Dimtimer = new Timer(10000);
          Dimtimer.AutoReset = true;
          Dimtimer.Elapsed += Dimtimer_Elapsed;
          Dimtimer.Start();

          ScreenModeMonitor.Instance.Start();
          PanelManager.Instance.Start();
        }

        if (FunctionManager.Instance.NeedGalaxySettingMonitor)
        {
          // 600000 ms is ten minutes after agent start before the package check runs.
          QuavilorSettingTimer = new Timer(600000);
          QuavilorSettingTimer.AutoReset = false;
          QuavilorSettingTimer.Elapsed += QuavilorSettingTimer_Elapsed;
          QuavilorSettingTimer.Start();
        }

        if (FunctionManager.Instance.NeedTemperatureMonitor)
        TemperatureRegMonitor.Instance.Start();

        if (FunctionManager.Instance.NeedScreenSaverManager)
        ScreenSaverManager.Instance.SetScreenSaverTime();

        if (FunctionManager.Instance.NeedNFCMonitor)
        {
          // NFC start runs on its own thread so that whatever NFCMonitor.Start does cannot hold up
          // StartAgent.
          Thread t = new Thread(() => NFCMonitor.Instance.Start());
          t.Start();
        }
      }
      catch (Exception ex)
      {
        LogManager.Instance.Log("StartAgent Exception = " + ex.Message);
      }

    }

    /// <summary>
    /// Checks two sources, the machine-wide staged-package registry key and the current user's
    /// installed packages; finding the package in either counts as present, and only when both miss
    /// is an install toast shown.
    /// </summary>
    private void QuavilorSettingTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      if (QuavilorSettingTimer != null)
      {
        if (QuavilorSettingTimer.Enabled)
          QuavilorSettingTimer.Stop();
      }

      PackageManager pm = new PackageManager();
      IEnumerable<Windows.ApplicationModel.Package> packages = pm.FindPackagesForUser(System.Security.Principal.WindowsIdentity.GetCurrent().User.Value);

      bool isQuavilorSetting = false;

      RegistryKey hklm = null;
      RegistryKey settingsPkgKey = null;

      string QuavilorSettingsPkg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx\AppxAllUserStore\Staged\QUAVILORELECTRONICSCoLtd.GalaxySettings_wyx1vj98g3asy";

      // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows; then the 64-bit
      // registry view is opened, otherwise the 32-bit view.
      bool isWOW64 = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
      hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, (isWOW64 ? RegistryView.Registry64 : RegistryView.Registry32));
      settingsPkgKey = hklm.OpenSubKey(QuavilorSettingsPkg);

      if (settingsPkgKey != null)
      {
        isQuavilorSetting = true;
        LogManager.Instance.Log("QuavilorSettingTimer_Elapsed - Galaxy Settings Found in Registry");
      }

      foreach (var pkg in packages)
      {
        // Both sides are lowercased, so the family-name comparison ignores case.
        if (pkg.Id.FamilyName.ToLower() == "QUAVILORELECTRONICSCoLtd.GalaxySettings_wyx1vj98g3asy".ToLower())
        {
          isQuavilorSetting = true;
          LogManager.Instance.Log("QuavilorSettingTimer_Elapsed - Galaxy Settings Found in install packages");
          break;
        }
      }

      if (!isQuavilorSetting)
      {
        LogManager.Instance.Log("QuavilorSettingTimer_Elapsed - Galaxy Settings NOT Found ");
        ToastManager.Instance.ShowToast(Strings.Resources.W10_SYSTEM_AGENT_AMOLED_MSG_TITLE_UK,
          Strings.Resources.W10_SETTINGS_GUIDE_INSTALLING_DETAIL,
          Strings.Resources.W10_SYSTEM_AGENT_INSTALL, Strings.Resources.W10_SYSTEM_AGENT_CANCEL, ToastManager.ToastType.QUAVILORSETTING, "");
      }

      if (hklm != null)
      {
        hklm.Close();
        hklm.Dispose();
      }

      if (settingsPkgKey != null)
      {
        settingsPkgKey.Close();
        settingsPkgKey.Dispose();
      }
    }

    /// <summary>
    /// Starts dimming as soon as ImageState reads IMAGE_STATE_COMPLETE, or after twelve ticks
    /// without it; for example, with setup never finishing, ticks at 10, 20 ... 120 s raise
    /// DimCount to 12, which exceeds 11, so dimming starts about two minutes after StartAgent.
    /// </summary>
    private void Dimtimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        LogManager.Instance.Log("StartAgent - Dimtimer_Elapsed");
        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State");

        if (regKey != null)
        {
          object value = regKey.GetValue("ImageState");
          regKey.Close();
          if (value != null)
          {
            string imageStateValue = (string)value;
            LogManager.Instance.Log("StartAgent - Dimtimer_Elapsed - ImageState = " + imageStateValue);
            if (imageStateValue == "IMAGE_STATE_COMPLETE")
            {
              if (Dimtimer != null)
              {
                if (Dimtimer.Enabled)
                  Dimtimer.Stop();
              }
              DimCount = 0;
              // Elapsed fires on a thread-pool thread, so DisplayDimManager is started on the UI
              // dispatcher instead.
              Action act = new Action(() =>
              {
                DisplayDimManager.Instance.Start();
              });
              Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
              // Returning here skips the counter so the fallback branch below cannot start dimming
              // a second time.
              return;
            }
          }
        }

        DimCount++;
        if (DimCount > 11)
        {
          if (Dimtimer != null)
          {
            if (Dimtimer.Enabled)
              Dimtimer.Stop();
          }
          DimCount = 0;
          Action act = new Action(() =>
          {
            DisplayDimManager.Instance.Start();
          });
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }
      }
      catch (Exception ex)
      {
        LogManager.Instance.Log("Dimtimer_Elapsed Exception = " + ex.Message);
      }
    }

    /// <summary>
    /// Stops the dim timer first so a late tick does not restart dimming, then stops each manager;
    /// an exception from one skips the stops after it and is logged.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
      try
      {
        if (Dimtimer != null)
        {
          if (Dimtimer.Enabled)
            Dimtimer.Stop();
        }

        NFCMonitor.Instance.Stop();
        DisplayDimManager.Instance.Stop();
        ScreenModeMonitor.Instance.Stop();
        PanelManager.Instance.Stop();
        LogManager.Instance.Log("============ OnExit =============");
      }
      catch (Exception ex)
      {
        LogManager.Instance.Log("OnExit ex = " + ex.Message);
      }
      base.OnExit(e);
    }
    /// <summary>
    /// Returns false when no Windows identity can be obtained.
    /// </summary>
    public bool IsAdministrator()
    {
      WindowsIdentity current = WindowsIdentity.GetCurrent();
      if (current != null)
      {
        WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
        return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
      }
      else
        return false;
    }
  }
}
