/*
 * Shows a popup with one button per phone number, for two or three numbers, and asks for
 * confirmation before dialing the chosen one through a tel: URI. Settings.IsPopUp is raised when
 * the popup is built and lowered only after it has been popped.
 */
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallMultiPopUp : PopupPage
    {
        string[] Numbers;

        /// <summary>
        /// Needs at least two numbers. Any length other than two also reads a third, and entries
        /// past the third are ignored.
        /// </summary>
        public CallMultiPopUp(string[] numbers)
        {
            InitializeComponent();

            Numbers = numbers;

            Call1Btn.Text = Numbers[0];
            Call2Btn.Text = Numbers[1];

            // With exactly two numbers, the third frame and button are hidden and keep their
            // markup text.
            if (Numbers.Length == 2)
            {
                Fr3.IsVisible = false;
                Call3Btn.IsVisible = false;
            }
            else
            {
                Call3Btn.Text = Numbers[2];
            }

            Settings.IsPopUp = true;


        }

        async void OnCall1(object sender, EventArgs e)
        {
            if ( await DisplayAlert("Call", "Do You Want To Call  '"+ Numbers[0] + "' ? ", "Yes", "No"))
            {
                // The number is appended unencoded to the tel: scheme and handed to the platform
                // to open.
                Device.OpenUri(new Uri("tel:" + Numbers[0]));
            }
        }

        async void OnCall2(object sender, EventArgs e)
        {
            if (await DisplayAlert("Call", "Do You Want To Call  '"+ Numbers[1] + "' ? ", "Yes", "No"))
            {
                Device.OpenUri(new Uri("tel:" + Numbers[1]));
            }
        }

        async void OnCall3(object sender, EventArgs e)
        {
            if (await DisplayAlert("Call", "Do You Want To Call  '"+ Numbers[2] + "' ? ", "Yes", "No"))
            {
                Device.OpenUri(new Uri("tel:" + Numbers[2]));
            }
        }

        void OnCloseButton(object sender, EventArgs e)
        {
            ClosePage();
        }

        private async void ClosePage()
        {

            try
            {
                // If popping throws, the error is swallowed and IsPopUp stays true.
                await Navigation.PopPopupAsync();
                Settings.IsPopUp = false;
            }
            catch (Exception)
            {
            }


        }
    }
}
