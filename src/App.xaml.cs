/*
 * Picks the app's first page at startup. An update popup is shown when the platform Compare
 * service reports an update. Otherwise a user whose stored OTP flag is "TRUE" and whose mobile
 * number is not blank goes to the home page, and anyone else to the login page.
 */
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using TOWNSHIP_APP.ContentPages;
using TOWNSHIP_APP.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            var appupdate = DependencyService.Get<Compare>();
            // The update check runs first, so when it returns true neither the login nor the home
            // page is shown.
            if (appupdate.IsAppUpdated())
            {
                MainPage = new VersionupdatePopup();
            }
            else
            {
                // After trimming, " TRUE " passes but "true" fails because the comparison is
                // case-sensitive.
                if (Helpers.Settings.IsOtpVerifyKeySettings.Trim() == "TRUE" && Helpers.Settings.mobileNoKeySettings.Trim() != "")
                {
                    MainPage = new MasterHome_Page();
                    // These push notification handlers are attached only on the home-page path.
                    CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
                    {
                    };
                    CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                    {

                    };
                    CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                    {
                        foreach (KeyValuePair<string, object> data in p.Data)
                        {

                        }
                        if (!string.IsNullOrEmpty(p.Identifier))
                        {

                        }
                    };
                }
                else
                {
                    MainPage = new Login_Page();
                }

            }

        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
