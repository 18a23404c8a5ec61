// Test helper: the service stand-in on a free port and the phone stand-in on a storage folder of
// its own, joined as README's start commands join them; commands name elements by their names.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using TOWNSHIP_APP.Helpers;
using TownshipPhone;
using TownshipService;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TOWNSHIP_APP.Tests
{
    public sealed class AppSession : IDisposable
    {
        readonly StringWriter serviceLog = new StringWriter();
        StringWriter phoneOutput;
        int outputRead;

        /// <summary>The service stand-in's data file, as the build copies it beside the tests.</summary>
        public static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "data.json");

        public AppSession(string storeVersion = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Service = new TownshipServer("http://127.0.0.1:" + port + "/", DataFile, TextWriter.Synchronized(serviceLog));
            Service.Start();
            Home = Path.Combine(Path.GetTempPath(), "township-phone-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TOWNSHIP_SERVICE_URL", Service.ServiceUrl);
            Environment.SetEnvironmentVariable("TOWNSHIP_NETWORK_CHECK_URL", Service.Url);
            Environment.SetEnvironmentVariable("TOWNSHIP_PHONE_HOME", Home);
            Environment.SetEnvironmentVariable("TOWNSHIP_STORE_VERSION", storeVersion);
            // A new phone process starts with the app's static lists empty.
            foreach (FieldInfo field in typeof(Settings).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                (field.GetValue(null) as IList)?.Clear();
                (field.GetValue(null) as IDictionary)?.Clear();
            }
        }

        public TownshipServer Service { get; }

        public string Home { get; }

        public Phone Phone { get; private set; }

        public string Screen
        {
            get { return Phone.ScreenText; }
        }

        /// <summary>Starts the phone (again) on this session's storage folder.</summary>
        public void Start(bool tablet = false)
        {
            Phone?.Dispose();
            phoneOutput = new StringWriter();
            outputRead = 0;
            Phone = Phone.Start(tablet, TextWriter.Synchronized(phoneOutput));
        }

        /// <summary>Starts the phone of a resident who signed in on it before.</summary>
        public void StartSignedIn(string mobileNo = "9876543210", bool tablet = false)
        {
            Settings.IsOtpVerifyKeySettings = "TRUE";
            Settings.mobileNoKeySettings = mobileNo;
            Start(tablet);
        }

        /// <summary>What the phone printed since the last call (toasts, opened links, screens).</summary>
        public string NewOutput()
        {
            string all = phoneOutput.ToString();
            string output = all.Substring(outputRead);
            outputRead = all.Length;
            return output;
        }

        public string LastCodeSent(string mobileNo)
        {
            return Regex.Matches(serviceLog.ToString(), "SMS to " + mobileNo + ": Your OTP is (\\d{6})").Last().Groups[1].Value;
        }

        /// <summary>The screen number of the named element (the nth of that name).</summary>
        public int N(string name, int nth = 1)
        {
            var matches = Regex.Matches(Screen, @"^\[(\d+)\] +\w+ " + Regex.Escape(name) + @"\b", RegexOptions.Multiline);
            Assert.True(matches.Count >= nth, name + " is not on the screen:\n" + Screen);
            return int.Parse(matches[nth - 1].Groups[1].Value);
        }

        /// <summary>The screen number of a list's row.</summary>
        public int Row(int row)
        {
            Match match = Regex.Match(Screen, @"^\[(\d+)\] +row " + row + @"\b", RegexOptions.Multiline);
            Assert.True(match.Success, "row " + row + " is not on the screen:\n" + Screen);
            return int.Parse(match.Groups[1].Value);
        }

        public string Do(string command)
        {
            return Phone.Execute(command);
        }

        public string Tap(string name, int nth = 1)
        {
            return Do("tap " + N(name, nth));
        }

        public string Type(string name, string text)
        {
            return Do("type " + N(name) + " " + text);
        }

        public string Pick(string name, int index)
        {
            return Do("pick " + N(name) + " " + index);
        }

        public string Toggle(string name, int nth = 1)
        {
            return Do("toggle " + N(name, nth));
        }

        /// <summary>Opens the menu and chooses its item of that row.</summary>
        public void OpenMenuItem(int row)
        {
            Do("menu");
            Do("tap " + Row(row));
        }

        /// <summary>
        /// Taps an element the layout hides (Home's hidden tiles and stock buttons), as a visible
        /// one would be tapped.
        /// </summary>
        public void TapHidden(string name)
        {
            Element element = Phone.Find(name);
            Phone.Do(() => Phone.Tap(element));
            Do("show");
        }

        /// <summary>Signs in through the sign-in page with the code the service sent.</summary>
        public void SignIn(string mobileNo = "9876543210")
        {
            Start();
            Type("txtMobNo", mobileNo);
            Tap("btnSend");
            Type("txtOTP", LastCodeSent(mobileNo));
            Tap("btnVerify");
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Service.Dispose();
            if (Directory.Exists(Home))
                Directory.Delete(Home, true);
        }
    }
}
