// Part of the phone stand-in: what a phone's platform project registers for the app (toasts, the
// app store's version check, the phone's storage) and its SMS receiver.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using PCLStorage;
using TOWNSHIP_APP;
using TOWNSHIP_APP.Interface;
using Xamarin.Forms;

namespace TownshipPhone
{
    /// <summary>A toast prints "toast: text".</summary>
    sealed class PhoneMessage : IMessage
    {
        readonly Action<string> print;

        public PhoneMessage(Action<string> print)
        {
            this.print = print;
        }

        public void LongAlert(string message)
        {
            print("toast: " + message);
        }

        public void ShortAlert(string message)
        {
            print("toast: " + message);
        }
    }

    /// <summary>
    /// The app store's latest version is TOWNSHIP_STORE_VERSION; unset, or not newer than the app's
    /// own version, means the app is up to date.
    /// </summary>
    sealed class PhoneStoreVersion : Compare
    {
        public bool IsAppUpdated()
        {
            Version appVersion = typeof(App).Assembly.GetName().Version;
            return Version.TryParse(Environment.GetEnvironmentVariable("TOWNSHIP_STORE_VERSION") ?? "", out Version storeVersion) && storeVersion > appVersion;
        }

        public void OpenPlaystore()
        {
            Device.OpenUri(new Uri("market://details?id=" + typeof(App).Assembly.GetName().Name));
        }
    }

    /// <summary>The phone's storage folder; pictures the app saves go to its TOWNSHIP_DOWNLOADS folder.</summary>
    sealed class PhoneFiles : IFiles
    {
        public string RootDirectory()
        {
            return FileSystem.Current.LocalStorage.Path;
        }

        public bool WriteImgefile(string Filename, string Imageval)
        {
            try
            {
                string folder = Path.Combine(RootDirectory(), "TOWNSHIP_DOWNLOADS");
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, Filename), Convert.FromBase64String(Imageval));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>Hands the six-digit code of an incoming SMS to the sign-in page.</summary>
    static class SmsReceiver
    {
        public static void Receive(string text)
        {
            Match code = Regex.Match(text, @"\b\d{6}\b");
            if (code.Success)
                Login_Page.SetOTPStr(code.Value);
        }
    }
}
