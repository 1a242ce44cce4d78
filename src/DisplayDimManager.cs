/*
 * Dims the internal display panel after a set time with no user input and no power request, and
 * brightens it again when activity returns. A single System.Timers.Timer is armed as a one-shot
 * for the idle time still to go. Its Elapsed handler compares tick counts against the last input
 * and the last power request. From that it dims, re-arms for the remaining time, or, while dimmed,
 * polls every 200 ms until activity brings the panel back. Start reads the interval and the
 * smart-dimming switch from a per-user registry key, and a registry change notification signalling
 * a named event reloads them whenever the key's values change. With smart dimming on, a
 * front-camera face check runs before dimming, and a detected face restarts the countdown instead.
 * Monitor-off and power-source events from PowerManager undim the panel and stop or restart the
 * timer; Start must run first, since the timer handler and registry callback use the key, event
 * and hook it opens.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Timers;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.ApplicationServices;

using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Microsoft.Win32;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Media.FaceAnalysis;

namespace SyteLio
{
    /// <summary>
    /// One process-wide instance; the dimming flag, interval, smart-dimming switch and timer are
    /// static, so every path below works on the same shared state.
    /// </summary>
    class DisplayDimManager
    {
        /// <summary>
        /// True while this class has told the panel to dim; it decides whether a timer tick undims
        /// or dims, and whether the timer runs as a one-shot countdown or a 200 ms poll.
        /// </summary>
        private static bool bDimming = false;
        /// <summary>
        /// Five minutes in milliseconds: 5 * 60 * 1000 = 300000.
        /// </summary>
        private const int DEFAULT_INTERVAL = ( ( 5 * 60 ) * 1000 );
        private static int DimmingIntervalTime = DEFAULT_INTERVAL;
        /// <summary>
        /// Only the value 1 turns on the face check before dimming; any other value dims without
        /// it.
        /// </summary>
        private static int IsSmartDimEnable = 0;
        private static System.Timers.Timer DimIntervalTimer = null;
        private RegistryKey CurUserKey;
        private RegistryKey DimOptionRegKey;
        /// <summary>
        /// GetTickCount returns milliseconds since boot as a uint; elapsed times are taken by uint
        /// subtraction, which stays correct across a single wrap of the counter.
        /// </summary>
        [DllImport("kernel32.dll")] private static extern uint GetTickCount();
        [DllImport("advapi32.dll", SetLastError = true)] static extern int RegNotifyChangeKeyValue(SafeHandle hKey, bool watchSubtree, int dwNotifyFilter, SafeHandle hEvent, bool fAsynchronous);
        /// <summary>
        /// Static, so only the first front-camera capture in the process gets the extra one-second
        /// wait.
        /// </summary>
        private static bool bCamInitialized = false;

        private static DisplayDimManager _instance = null;
        public static DisplayDimManager Instance
        {
            get
            {
                // Created lazily on first access; the constructor subscribes to PowerManager
                // events, so those handlers are live from then on, even before Start.
                if (_instance == null)
                    _instance = new DisplayDimManager();
                return _instance;
            }
        }


        /// <summary>
        /// Registration of the thread-pool wait on DimOptionEvt; Stop uses it to unregister and
        /// then closes the event.
        /// </summary>
        RegisteredWaitHandle DimOptionEvtHandle = null;
        EventWaitHandle DimOptionEvt = null;
        /// <summary>
        /// Taken only by the monitor on/off handler, so it serialises that handler with itself and
        /// with nothing else.
        /// </summary>
        private object syncLockObj = null;

        /// <summary>
        /// Kept in step with PowerManager's monitor state by the handler below; nothing in this
        /// class reads it.
        /// </summary>
        public bool IsMonitorOn = true;

        private DisplayDimManager()
        {
            // The timer gets no interval here; Start sets the first interval and starts it.
            DimIntervalTimer = new System.Timers.Timer();
            DimIntervalTimer.Elapsed += new ElapsedEventHandler(OnDimmingTimedEvent);
            syncLockObj = new object();
            GC.KeepAlive(syncLockObj);
            // These subscriptions are never removed, Stop included.
            PowerManager.IsMonitorOnChanged += PowerManager_IsMonitorOnChanged;
            PowerManager.PowerSourceChanged += PowerManager_PowerSourceChanged;
        }

        /// <summary>
        /// If dimmed, stops the timer and undims the panel. Because bDimming is already false when
        /// ResetTimer runs, it does not call PanelDimming a second time and only restarts the full
        /// countdown.
        /// </summary>
        void PowerManager_PowerSourceChanged(object sender, System.EventArgs e)
        {
            LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager ********** PowerSourceChanged - " + PowerManager.PowerSource.ToString());

            if (bDimming)
            {
                StopTimer();
                System.Threading.Thread.Sleep(500);

                bDimming = false;
                try
                {
                    SECDisplayExternalDll.PanelDimming(bDimming);
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager PowerSourceChanged - Dimming Off exception : " + ex.Message);
                }
                LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager PowerSourceChanged ---------- Dimming Off");
            }
            
            ResetTimer();

        }

        public void Start()
        {
            try
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Start");

                String UserKeyStr = @"Quavilor\QuavilorSettings\DimmingOption";
                // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows; the
                // code picks the 64-bit registry view in that case and the 32-bit view otherwise.
                bool IsWOW64 = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
                CurUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, IsWOW64 ? RegistryView.Registry64 : RegistryView.Registry32);
                // Opened writable, because defaults are written back below and the key handle is
                // later used for the change notification.
                DimOptionRegKey = CurUserKey.OpenSubKey(UserKeyStr, true);
                if (DimOptionRegKey == null)
                {
                    DimOptionRegKey = CurUserKey.CreateSubKey(UserKeyStr);
                }

                try
                {
                    Object regValue = DimOptionRegKey.GetValue("Interval");
                    if (regValue != null)
                    {
                        // Interval is stored in minutes: 5 gives 300000 ms. A value that is not a
                        // DWORD throws on the int cast and reaches the catch, which sets the
                        // default. Zero or negative minutes also fall back to 5 minutes, as does a
                        // value large enough to wrap int negative, such as 40000 minutes.
                        DimmingIntervalTime = ((int)DimOptionRegKey.GetValue("Interval") * 60 * 1000);
                        if (DimmingIntervalTime <= 0)
                            DimmingIntervalTime = DEFAULT_INTERVAL;
                    }
                    else
                    {
                        DimmingIntervalTime = DEFAULT_INTERVAL;
                        // A missing value is written back as 5 minutes, so the key always holds an
                        // interval after the first start.
                        DimOptionRegKey.SetValue("Interval", 5, RegistryValueKind.DWord);
                    }

                    Object IsSmartRegValue = DimOptionRegKey.GetValue("SmartDimming");
                    if (IsSmartRegValue != null)
                    {
                        IsSmartDimEnable = (int)DimOptionRegKey.GetValue("SmartDimming");
                    }
                    else
                    {
                        // A missing SmartDimming value is treated as enabled and written back as
                        // 1.
                        IsSmartDimEnable = 1; //default value set to 1
                        DimOptionRegKey.SetValue("SmartDimming", 1, RegistryValueKind.DWord);
                    }
                }
                catch (Exception ex)
                {
                    // If the exception comes before SmartDimming is read, IsSmartDimEnable keeps
                    // its earlier value, which is 0 on the first start.
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Get dimming value exception ex.message = " + ex.Message);
                    DimmingIntervalTime = DEFAULT_INTERVAL;
                }

                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager Interval time = " + DimmingIntervalTime + " Smart Dimming = "+ IsSmartDimEnable);

                // Auto-reset, so each signal releases one callback and the event then clears
                // itself.
                DimOptionEvt = new EventWaitHandle(false, EventResetMode.AutoReset, "DimmingOptionEvt");
                // The notification is armed before the wait is registered; a change in between
                // leaves the event signalled, and the wait picks it up as soon as it is
                // registered.
                SetDimOptRegNotify();
                // Timeout -1 waits forever and executeOnlyOnce false keeps the registration
                // active, so the callback runs on every signal and timedOut is never true.
                DimOptionEvtHandle = ThreadPool.RegisterWaitForSingleObject(DimOptionEvt, DimOptRegChangedCallback, "DimOptChanged", -1, false);

                // Idle time already built up at start, treating GetLastInputTime as a tick count.
                uint IdleTime = GetTickCount() - UserActivityMonitor.Instance.GetLastInputTime();
                DimIntervalTimer.AutoReset = true;
                // The first countdown is shortened by that idle time: with a 300000 ms interval
                // and 120000 ms idle, it fires after 180000 ms. int minus uint is computed as
                // long, so an idle time longer than the interval gives a negative value and the
                // full interval is used.
                if ((IdleTime > 0) && ((DimmingIntervalTime - IdleTime) > 0))
                    DimIntervalTimer.Interval = (DimmingIntervalTime - IdleTime);
                else
                    DimIntervalTimer.Interval = DimmingIntervalTime;
                // Whatever AutoReset was set to before, false here makes the timer a one-shot;
                // each tick re-arms it as needed.
                DimIntervalTimer.AutoReset = false;
                DimIntervalTimer.Start();

                // Starts the hook that the timer handler asks for the last input time when more
                // than one monitor is attached.
                WindowsSystemHook.Instance.Start();

                GC.KeepAlive(DimIntervalTimer);
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Start - Exception = "  + ex.Message);
            }
        }

        private void PowerManager_IsMonitorOnChanged(object sender, System.EventArgs e)
        {
            lock (syncLockObj)
            {
                // Runs on whatever thread PowerManager raises the event on, hence the lock around
                // the flag and timer changes.
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager ********** IsMonitorOnChanged - " + PowerManager.IsMonitorOn.ToString());
                
                if (PowerManager.IsMonitorOn)
                {
                    IsMonitorOn = true;
                    // Monitor back on: ResetTimer undims if still dimmed and restarts the full
                    // countdown.
                    ResetTimer();
                }
                else
                {
                    IsMonitorOn = false;
                    // StopTimer clears the flag, so a dimmed panel is restored first; no later
                    // timer event would undim it.
                    if (bDimming)
                    {
                        try
                        {
                            SECDisplayExternalDll.PanelDimming(false);
                        }
                        catch (Exception ex)
                        {
                            LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager IsMonitorOnChanged - Dimming Off exception : " + ex.Message);
                        }
                    }
                    // With the timer stopped nothing dims while the monitor is off; counting
                    // resumes only on the next monitor-on or power-source event, or a change of
                    // interval.
                    StopTimer();
                }
            }
        }

        /// <summary>
        /// Stops the timer and clears bDimming without calling PanelDimming; a caller that leaves
        /// the panel dimmed has to undim it first, as the monitor-off handler does.
        /// </summary>
        public void StopTimer()
        {

            DimIntervalTimer.Stop();
            bDimming = false;
            LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - StopTimer");

        }

        /// <summary>
        /// Undoes Start: timer, hook, registry wait and event, then the keys. The panel and
        /// bDimming are left as they are.
        /// </summary>
        public void Stop()
        {
            try
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Stop");

                if (DimIntervalTimer != null && DimIntervalTimer.Enabled)
                    DimIntervalTimer.Stop();

                WindowsSystemHook.Instance.Stop();

                if (DimOptionEvtHandle != null)
                {
                    // Unregistering before closing the event stops further callbacks from being
                    // queued on it.
                    DimOptionEvtHandle.Unregister(DimOptionEvt);
                    DimOptionEvtHandle = null;
                    DimOptionEvt.Close();
                    DimOptionEvt.Dispose();
                    DimOptionEvt = null;
                }

                if (CurUserKey != null)
                {
                    // The key fields are not set to null; a later Start opens them again.
                    CurUserKey.Close();
                    CurUserKey.Dispose();
                }

                if (DimOptionRegKey != null)
                {
                    DimOptionRegKey.Close();
                    DimOptionRegKey.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Stop Exception" + ex.Message);
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread at each tick. With one monitor it uses the system-wide last
        /// input; with more, it uses the time the hook reports for the internal display.
        /// </summary>
        private void OnDimmingTimedEvent(Object source, ElapsedEventArgs e)
        {
            uint LastInputTime = 0;
            var monitorCnt = DisplayInfo.Instance.GetMonitorCount();

            if (monitorCnt == 1)
            {
                LastInputTime = UserActivityMonitor.Instance.GetLastInputTime();
                if (!bDimming)
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Single monitor");
            }
            else
            {
                LastInputTime = WindowsSystemHook.Instance.GetLastInputTimeOnInternalDisplay();
                if (!bDimming)
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Multi monitor");
            }

            uint CurrentTime = GetTickCount();

            // Counts as idle only if both the last power request and the last input are older than
            // the interval minus 500 ms. With a 300000 ms interval, a tick 299600 ms after the
            // last input passes (299600 > 299500), so a timer firing slightly early still dims.
            if (((CurrentTime - PowerRequiredMonitor.Instance.GetPowerInfo(CurrentTime)) > (DimmingIntervalTime - 500)) &&
                 ((CurrentTime - LastInputTime) > (DimmingIntervalTime - 500)))
            {
                if (!bDimming)
                {
                    // The timer is stopped while the face check runs, which can take up to 10 s,
                    // so no tick overlaps it.
                    if (DimIntervalTimer.Enabled)
                        DimIntervalTimer.Stop();

                    bool FaceDetected = false;
                    //Smart dimming check
                    if (1 == IsSmartDimEnable)
                    {
                        //Check whether face is detected
                        Task.Run(async () =>
                        {
                            FaceDetected = await FaceDetect();
                        }).Wait(10000);
                    }

                    if(FaceDetected)
                    {
                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Face detected, Reset dim timer");
                        //Restart timer if face is detected
                        ResetTimer();
                    }
                    else
                    {
                        bDimming = true;
                        try
                        {
                            SECDisplayExternalDll.PanelDimming(bDimming);
                        }
                        catch (Exception ex)
                        {
                            LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Dimming On exception : " + ex.Message);
                        }

                        // Once dimmed, the timer repeats every 200 ms, so fresh input is seen
                        // within about that long and the undim branch below brightens the panel.
                        DimIntervalTimer.AutoReset = false;
                        DimIntervalTimer.Interval = 200;
                        DimIntervalTimer.AutoReset = true;
                        DimIntervalTimer.Start();
                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager ++++++++++ Screen dimming on");
                    }
                }

                
            }
            else
            {
                // Not idle long enough: undim if dimmed, otherwise re-arm for the time still to
                // go.
                if (bDimming)
                {
                    if (DimIntervalTimer.Enabled)
                        DimIntervalTimer.Stop();

                    bDimming = false;
                    try
                    {
                        SECDisplayExternalDll.PanelDimming(bDimming);
                    }
                    catch (Exception ex)
                    {
                        LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - Dimming Off exception : " + ex.Message);
                    }

                    // After undimming, a fresh one-shot countdown of the full interval.
                    DimIntervalTimer.AutoReset = true;
                    DimIntervalTimer.Interval = DimmingIntervalTime;
                    DimIntervalTimer.AutoReset = false;
                    DimIntervalTimer.Start();
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager ---------- Screen dimming off");
                }
                else //ResetTimer
                {
                    // Time since the last input; the timer is re-armed for the rest of the
                    // interval.
                    uint IdleTime = CurrentTime - LastInputTime;

                    if (DimIntervalTimer.Enabled)
                        DimIntervalTimer.Stop();

                    DimIntervalTimer.AutoReset = true;
                    // IdleTime is a uint, so the first test always holds and the second decides.
                    // With a 300000 ms interval and 250000 ms idle, the next tick comes after
                    // 50000 ms. If input is 310000 ms old but a recent power request blocked
                    // dimming, the difference is negative and the check repeats after 1000 ms.
                    if ((IdleTime >= 0) && ((DimmingIntervalTime - IdleTime) > 0))
                        DimIntervalTimer.Interval = (DimmingIntervalTime - IdleTime);
                    else
                        DimIntervalTimer.Interval = 1000;
                    DimIntervalTimer.AutoReset = false;                    
                    DimIntervalTimer.Start();

                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Interval time changed = " + DimIntervalTimer.Interval);

                }
            }
        }

        /// <summary>
        /// Like StopTimer, this restores a dimmed panel when it clears bDimming.
        /// </summary>
        public void ResetTimer()
        {
            
            // bDimming is cleared before PanelDimming is called, so the class counts as undimmed
            // even if that call throws.
            if (bDimming)
            {
                bDimming = false;
                try
                {
                    SECDisplayExternalDll.PanelDimming(bDimming);
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - ResetTimer - Dimming Off exception : " + ex.Message);
                }
            }

            if(DimIntervalTimer.Enabled)
                DimIntervalTimer.Stop();

            // Ends as a one-shot countdown of the full current interval.
            DimIntervalTimer.AutoReset = true;
            DimIntervalTimer.Interval = DimmingIntervalTime;
            DimIntervalTimer.AutoReset = false;
            DimIntervalTimer.Start();

            LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - ResetTimer - Reset Interval = " + DimmingIntervalTime);
        }

        /// <summary>
        /// Runs on a thread-pool thread at each registry signal. A missing, non-DWORD or
        /// non-positive Interval becomes 60 s here, unlike the 5-minute default in Start. Changing
        /// Interval from 5 to 10 gives 600000 ms, which differs from 300000, so the countdown
        /// restarts.
        /// </summary>
        private void DimOptRegChangedCallback(object state, bool timedOut)
        {
            int DimmingIntervalTimeTemp = 0;

            try
            {
                try
                {
                    DimmingIntervalTimeTemp = ((int)DimOptionRegKey.GetValue("Interval") * 60 * 1000);
                    if (DimmingIntervalTimeTemp <= 0)
                        DimmingIntervalTimeTemp = 60 * 1000;
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Get dimming interval time value exception ex.message = " + ex.Message);
                    DimmingIntervalTimeTemp = 60 * 1000;
                }

                // Only a changed interval touches the timer, and ResetTimer also undims the panel;
                // a SmartDimming change alone takes effect at the next dimming decision.
                if (DimmingIntervalTimeTemp != DimmingIntervalTime)
                {
                    DimmingIntervalTime = DimmingIntervalTimeTemp;
                    ResetTimer();
                }

                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - IntervalTime = " + DimmingIntervalTime);

                try
                {
                    IsSmartDimEnable = (int)DimOptionRegKey.GetValue("SmartDimming");
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - IsSmartDimEnable = " + IsSmartDimEnable);
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Get smart dimming value exception ex.message = " + ex.Message);
                    // A missing or unreadable SmartDimming value turns the face check off here,
                    // whereas Start would write and use 1.
                    IsSmartDimEnable = 0;
                }


                // The registry notification fires once per arming, so it is armed again after
                // every callback; without this, later edits would go unnoticed.
                SetDimOptRegNotify();
            }
            catch (Exception e)
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - DimOptRegChangedCallback Exception = " + e.Message);
            }
        }

        /// <summary>
        /// Filter 4 is REG_NOTIFY_CHANGE_LAST_SET, which reports value changes on this key only,
        /// since watchSubtree is false. Asynchronous mode returns at once and later signals
        /// DimOptionEvt. The return code is not checked, so only a null key or event ends up in the
        /// catch.
        /// </summary>
        void SetDimOptRegNotify()
        {
            try
            {
                RegNotifyChangeKeyValue(DimOptionRegKey.Handle, false, 4, DimOptionEvt.SafeWaitHandle, true);
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Start SetDimOptRegNotify");
            }
            catch(Exception e)
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - SetDimOptRegNotify Excpetion = " + e.Message);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs FrontCameraFaceDetect on the WPF UI thread and hands back its
        /// Task, which is awaited here. Any exception from the camera code, including
        /// InitializeAsync failures passed up by both camera methods, is logged and gives false, so
        /// the caller dims.
        /// </summary>
        async private Task<bool> FaceDetect()
        {
            bool RetVal = false;

            try
            {
                bool bDetected = await Application.Current.Dispatcher.Invoke(FrontCameraFaceDetect);
                return RetVal = bDetected;
            }
            catch (Exception e)
            {
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Dispatcher Invoke FaceDetect Excpetion = " + e.Message);
            }

            return RetVal;
        }

        /// <summary>
        /// Generates a video frame from the preview stream and accesses its SoftwareBitmap member.
        /// </summary>
        async private Task<bool> FrontCameraFaceDetect()
        {
            bool faceDetected = false;

            MediaCapture     frontCam = null;
            DeviceInformationCollection frontDevinfocol = null;
            MediaCaptureWPF.CapturePreview frontCamPreview = null;
            MediaCaptureInitializationSettings frontCamInitSetting = null;
            LowLagPhotoCapture photoCapture = null;
            CapturedPhoto photo = null;

            SoftwareBitmap backBuffer = null;
            FaceDetector faceDetector = null;
            IList<DetectedFace> faces = null;
            IRandomAccessStream stream = null;

            /* Check any of Rear or Cam application is runnig */
            // If the rear camera could not capture, detection is skipped and false is returned, so
            // the screen dims without a front check.
            if (await IsRearCameraRun())
            {
                LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - Rear Camera App Running");
                return false;
            }

            frontCam = new MediaCapture();
            frontCamInitSetting = new MediaCaptureInitializationSettings();

            /* Selecting Front Camera as Capture Source */
            frontDevinfocol = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

            // No video capture device means no face check, and the caller dims.
            if (frontDevinfocol == null || (0 == frontDevinfocol.Count))
            {
                frontCam.Dispose();
                return false;
            }

            // Each device is written in turn, so without a name match the last enumerated device
            // is used; a match stops the loop with that device chosen.
            foreach (DeviceInformation devInfo in frontDevinfocol)
            {
                frontCamInitSetting.VideoDeviceId = devInfo.Id;
                
                if (devInfo.Name.ToLower() == "quavilor camera front")
                {
                    frontCamInitSetting.VideoDeviceId = devInfo.Id;
                    break;
                }
                
            }

            // Photos are taken from the video preview stream, and only video is captured, so no
            // audio device is needed.
            frontCamInitSetting.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
            frontCamInitSetting.StreamingCaptureMode = StreamingCaptureMode.Video;
            frontCamInitSetting.MediaCategory = MediaCategory.Other;
            try
            {
                await frontCam.InitializeAsync(frontCamInitSetting);
            }
            catch (Exception)
            {
                frontCam.Dispose();
                throw;
            }

            LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - FrontCameraFaceDetect - Use Default Resolution");
            frontCam.VideoDeviceController.PrimaryUse = CaptureUse.Photo;

            try
            {
                try
                {
                    ImageEncodingProperties property =
                           ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8);

                    // The low-lag capture is prepared for uncompressed Bgra8 before the preview
                    // starts; the capture further down needs both.
                    photoCapture = await frontCam.PrepareLowLagPhotoCaptureAsync(property);
                    /* Starting the preview stream */
                    frontCamPreview = new MediaCaptureWPF.CapturePreview(frontCam);
                    await frontCamPreview.StartAsync();

                    /* On first use, wait 1 sec more to avoid exception */
                    if (bCamInitialized == false)
                    {
                        await Task.Delay(1000);
                        bCamInitialized = true;
                    }

                    photo = await photoCapture.CaptureAsync();
                    property = null;
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - Front Camera App Running");
                    LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - FrontCameraFaceDetected exception : " + ex.Message);
                    faceDetected = false;
                }
            }
            finally
            {
                // The capture is finished, the preview stopped and MediaCapture disposed before
                // any image work, so the camera is released before face detection runs.
                frontCamInitSetting = null;
                frontDevinfocol = null;

                if (photoCapture != null)
                {
                    // FinishAsync is called only when a photo was actually taken.
                    if(photo != null)
                        await photoCapture.FinishAsync();
                    photoCapture = null;
                }

                if (frontCamPreview != null)
                {
                    await frontCamPreview.StopAsync();
                    frontCamPreview.Dispose();
                    frontCamPreview = null;
                }

                if (frontCam != null)
                {
                    frontCam.Dispose();
                    frontCam = null;
                }

                // faceDetector is always null at this point, so every check creates a new
                // FaceDetector.
                if (faceDetector == null)
                    faceDetector = await FaceDetector.CreateAsync();

                try
                {
                    int displayOrientation = DisplayInfo.Instance.GetInternalDisplayRotation();
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - orientation = " + displayOrientation.ToString());

                    // On a rotated display the frame goes through a temporary JPEG so the
                    // encoder's BitmapTransform can turn it upright; an unrotated frame is used as
                    // it is.
                    if (displayOrientation != 0)
                    {
                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - read from file");
                        string dir = string.Empty;
                        var key = Registry.CurrentUser;
                        // The Local AppData path comes from the per-user Shell Folders key; if the
                        // key is absent, dir stays empty.
                        var subkey = key.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                        if (subkey != null)
                        {
                            dir = subkey.GetValue("Local AppData") as string;
                            subkey.Close();
                        }

                        string folderName = dir + "\\LoopBackService";
                        // The folder is created only when the path contains "AppData"; if it still
                        // does not exist, GetFolderFromPathAsync throws and the catch below
                        // handles it.
                        if (folderName.Contains("AppData"))
                        {
                            if (!Directory.Exists(folderName)) Directory.CreateDirectory(folderName);
                        } 

                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - folder = "+folderName);
                        /* Folder */
                        StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(folderName);
                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - folder - creaeted ");
                        /*create File in the folder*/
                        StorageFile file = await folder.CreateFileAsync("PreviewFrame.jpg", CreationCollisionOption.ReplaceExisting);
                        /* Open the file stream */
                        stream = await file.OpenAsync(FileAccessMode.ReadWrite);
                        /* encode the captured frame to the jpg format in file stream */
                        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);
                        encoder.SetSoftwareBitmap(photo.Frame.SoftwareBitmap);
                        // PhotoRotationLookup supplies the rotation that undoes the display's
                        // rotation.
                        encoder.BitmapTransform.Rotation = PhotoRotationLookup(displayOrientation);
                        await encoder.FlushAsync();
                        await stream.FlushAsync();
                        /*Reset the file position */
                        stream.Seek(0);
                        /* Create the jpg decoder and software bitmap for later use */
                        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(BitmapDecoder.JpegDecoderId, stream);
                        SoftwareBitmap decodedBuffer = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore);

                        // The decoded Bgra8 image is converted to Nv12, so both branches leave
                        // backBuffer in Nv12.
                        backBuffer = SoftwareBitmap.Convert(decodedBuffer, BitmapPixelFormat.Nv12);

                        stream.Dispose();
                        stream = null;
                        // The stream is disposed before the temporary file is deleted.
                        await file.DeleteAsync();

                        dir = null;
                        key = null;
                        subkey = null;
                        folderName = null;
                        folder = null;
                        file = null;
                        stream = null;
                        encoder = null;
                        decoder = null;
                        decodedBuffer = null;
                    }
                    else
                    {
                        LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - read from photo frame");
                        /* Convert the frame to Nv12 format for the face detector */
                        if (photo.Frame.SoftwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Nv12)
                        {
                            backBuffer = SoftwareBitmap.Convert(photo.Frame.SoftwareBitmap, BitmapPixelFormat.Nv12);
                        }

                        else
                        {
                            backBuffer = photo.Frame.SoftwareBitmap;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // On failure the open stream is disposed; backBuffer keeps whatever value it
                    // had reached.
                    LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Orientation - Exception = "+ex.Message);
                    if (stream != null)
                        stream.Dispose();
                }

                /* Find face in the frame */
                faces = await faceDetector.DetectFacesAsync(backBuffer);
                
                LogManagerNameSpace.LogManager.Instance.Log("DisplayDimManager - Front camera face dectected cnt = "+faces.Count);

                // One or more faces counts as someone looking at the screen.
                if (faces.Count > 0)
                    faceDetected = true;
                else
                    faceDetected = false;

                photo = null;
                if (backBuffer != null)
                {
                    backBuffer.Dispose();
                    backBuffer = null;
                }

                faceDetector = null;
                faces = null;

                // Forces a garbage collection after the camera, bitmap and detector references
                // have been dropped.
                System.GC.Collect();
                System.GC.WaitForFullGCComplete();
            }

            return faceDetected;
        }

        /// <summary>
        /// Maps the display rotation to the opposite image rotation: a display at 90 degrees gives
        /// Clockwise270Degrees. Any value other than 0, 90, 180 or 270 gives None.
        /// </summary>
        private static BitmapRotation PhotoRotationLookup(int displayOrientation)
        {
            switch (displayOrientation)
            {
                case 0:
                    return BitmapRotation.None;
                case 90:
                    return BitmapRotation.Clockwise270Degrees;
                case 180:
                    return BitmapRotation.Clockwise180Degrees;
                case 270:
                    return BitmapRotation.Clockwise90Degrees;
            }
            return BitmapRotation.None;
        }

        /// <summary>
        /// Returns true only when preparing or taking a capture throws, which is taken to mean
        /// another application holds the camera. No devices gives false. Exceptions from
        /// InitializeAsync are passed on to the caller.
        /// </summary>
        async private Task<bool> IsRearCameraRun()
        {
            //Check rear or front camera application running
            MediaCapture rearCam = null;
            DeviceInformationCollection rearDevinfocol = null;
            MediaCaptureWPF.CapturePreview rearCamPreview = null;
            MediaCaptureInitializationSettings rearCamInitSetting = null;
            LowLagPhotoCapture photoCapture = null;
            bool cameraRunning = false;
            CapturedPhoto photo = null;

            // Same setup as the front-camera check, but aimed at the rear camera; only whether
            // capture succeeds matters here.
            rearCam = new MediaCapture();
            rearCamInitSetting = new MediaCaptureInitializationSettings();

            /* Selecting Rear Camera as Capture Source */
            rearDevinfocol = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

            if (rearDevinfocol == null || (0 == rearDevinfocol.Count))
            {
                rearCam.Dispose();
                return false;
            }

            // As in the front check, the last enumerated device is used when no name matches.
            foreach (DeviceInformation devInfo in rearDevinfocol)
            {
                rearCamInitSetting.VideoDeviceId = devInfo.Id;

                if (devInfo.Name.ToLower() == "quavilor camera rear")
                {
                    rearCamInitSetting.VideoDeviceId = devInfo.Id;
                    break;
                }

            }

            rearCamInitSetting.PhotoCaptureSource = PhotoCaptureSource.VideoPreview;
            rearCamInitSetting.StreamingCaptureMode = StreamingCaptureMode.Video;
            rearCamInitSetting.MediaCategory = MediaCategory.Other;
            try
            {
                await rearCam.InitializeAsync(rearCamInitSetting);
            }
            catch (Exception)
            {
                rearCam.Dispose();
                throw;
            }


            rearCam.VideoDeviceController.PrimaryUse = CaptureUse.Photo;

            // Any throw from preparing the capture, starting the preview or capturing sets
            // cameraRunning; a capture that succeeds leaves it false.
            try
            {
                try
                {
                    ImageEncodingProperties property =
                           ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8);

                    photoCapture = await rearCam.PrepareLowLagPhotoCaptureAsync(property);
                    /* Starting the preview stream */
                    rearCamPreview = new MediaCaptureWPF.CapturePreview(rearCam);
                    await rearCamPreview.StartAsync();

                    photo = await photoCapture.CaptureAsync();
                    property = null;
                }
                catch (Exception ex)
                {
                    LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - Rear Camera Running");
                    LogManagerNameSpace.LogManager.Instance.Log(" DisplayDimManager - IsRearCameraRun exception : " + ex.Message);
                    cameraRunning = true;
                }
            }
            finally
            {
                rearDevinfocol = null;
                rearCamInitSetting = null;

                // Cleanup runs in the same order as in the front check; the photo only decides
                // whether FinishAsync is called and is never examined.
                if (photoCapture != null)
                {
                    if(photo!=null)
                        await photoCapture.FinishAsync();
                    photoCapture = null;
                }

                if (rearCamPreview != null)
                {
                    await rearCamPreview.StopAsync();
                    rearCamPreview.Dispose();
                    rearCamPreview = null;
                }

                if (rearCam != null)
                {
                    rearCam.Dispose();
                    rearCam = null;
                }

                photo = null;

                System.GC.Collect();
                System.GC.WaitForFullGCComplete();
            }
            return cameraRunning;
        }


    }
}
