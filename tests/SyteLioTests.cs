using System;
using System.IO;
using SyteLio;
using Xunit;

namespace SyteLio.Tests
{
    public class BluetoothMessageTests
    {
        [Fact]
        public void MessageRoundTripsThroughJson()
        {
            BTMessage msg = new BTMessage { message = "wifi", request = "connect", ssid = "Home", bssid = "00:11:22:33:44:55", password = "secret" };

            string json = JsonSerializer.Serialize(msg, typeof(BTMessage));
            BTMessage back = JsonSerializer.Deserialize<BTMessage>(json);

            // Unset string fields serialize as empty strings, not null.
            Assert.Contains("\"availability\":\"\"", json);
            Assert.Equal(("wifi", "connect", "Home", "00:11:22:33:44:55", "secret", ""),
                (back.message, back.request, back.ssid, back.bssid, back.password, back.result));
        }

        [Fact]
        public void FailuresGiveNullAndAreLogged()
        {
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyteLio", "SyteLio.log");
            long logLength = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;

            Assert.Null(JsonSerializer.Deserialize<BTMessage>("{\"message\":"));
            // A mismatched type makes serialization fail, which returns null instead of throwing.
            Assert.Null(JsonSerializer.Serialize(new BTMessage(), typeof(string)));

            using (FileStream log = File.OpenRead(logPath))
            {
                // Skip what was logged before this test so older entries cannot satisfy the checks
                // below; a missing log starts at 0.
                log.Seek(logLength, SeekOrigin.Begin);
                string logged = new StreamReader(log).ReadToEnd();
                Assert.Contains("Deserialize - Exception", logged);
                Assert.Contains("Serialize - ", logged);
            }
        }
    }

    public class PanelDimmingTests
    {
        [Fact]
        public void DimmingIoctlCodes()
        {
            IOControlHelper helper = new IOControlHelper();

            // Device type fills the high 16 bits and the function is shifted left by 2, so 0x8446
            // with function 0xC gives 0x84460030, and 0xD gives 0x84460034.
            Assert.Equal(0x84460030u, helper.CTL_CODE(0x8446, 0xC, 0, 0));
            Assert.Equal(0x84460034u, helper.CTL_CODE(0x8446, 0xD, 0, 0));
        }
    }

    public class SettingsToastTests
    {
        [Fact]
        public void ToastTextsResolve()
        {
            Assert.All(new[] { Strings.Resources.W10_SYSTEM_AGENT_AMOLED_MSG_TITLE_UK, Strings.Resources.W10_SETTINGS_GUIDE_INSTALLING_DETAIL,
                Strings.Resources.W10_SYSTEM_AGENT_INSTALL, Strings.Resources.W10_SYSTEM_AGENT_CANCEL }, text => Assert.False(string.IsNullOrEmpty(text)));
        }
    }
}
