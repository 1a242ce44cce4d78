using System;
using System.Diagnostics;
using LogManagerNameSpace;
using Microsoft.Toolkit.Uwp.Notifications;

namespace SyteLio
{
    /// <summary>
    /// Shows a toast with an OK and a Cancel button and handles the button the user chose.
    /// </summary>
    class ToastManager
    {
        public enum ToastType
        {
            QUAVILORSETTING
        }

        // The settings package that App looks for.
        private const string QuavilorSettingsFamilyName = "QUAVILORELECTRONICSCoLtd.GalaxySettings_wyx1vj98g3asy";

        private static ToastManager _instance = null;
        public static ToastManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ToastManager();
                return _instance;
            }
        }

        private ToastManager()
        {
            try
            {
                ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ToastManager - OnActivated subscribe exception = " + ex.Message);
            }
        }

        public void ShowToast(string title, string message, string okText, string cancelText, ToastType type, string argument)
        {
            try
            {
                new ToastContentBuilder()
                    .AddText(title)
                    .AddText(message)
                    .AddButton(new ToastButton().SetContent(okText).AddArgument("action", "ok").AddArgument("type", type.ToString()).AddArgument("argument", argument))
                    .AddButton(new ToastButton().SetContent(cancelText).AddArgument("action", "cancel").AddArgument("type", type.ToString()).AddArgument("argument", argument))
                    .Show();
                LogManager.Instance.Log("ToastManager - ShowToast type = " + type);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ToastManager - ShowToast exception = " + ex.Message);
            }
        }

        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            try
            {
                ToastArguments args = ToastArguments.Parse(e.Argument);
                string action, type;
                args.TryGetValue("action", out action);
                args.TryGetValue("type", out type);
                LogManager.Instance.Log("ToastManager - OnActivated action = " + action + ", type = " + type);

                if (action == "ok" && type == ToastType.QUAVILORSETTING.ToString())
                    Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?PFN=" + QuavilorSettingsFamilyName) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("ToastManager - OnActivated exception = " + ex.Message);
            }
        }
    }
}
