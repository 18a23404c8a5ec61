/*
 * Shows a popup listing two or three phone numbers as buttons, and tapping one asks for
 * confirmation before dialing it through a tel: URI. The shared Settings.IsPopUp flag is set when
 * the popup is built and cleared only when the close button removes it.
 */
using System;
using TOWNSHIP_APP.Helpers;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallMultiPopUpMob : Rg.Plugins.Popup.Pages.PopupPage
    {
        string[] Numbers;
        /// <summary>
        /// numbers needs at least two entries. With exactly two, the third frame and button are
        /// hidden, and with more, only the first three are shown.
        /// </summary>
        public CallMultiPopUpMob(string[] numbers)
        {
            InitializeComponent();
            Numbers = numbers;
            Call1Btn.Text = Numbers[0];
            Call2Btn.Text = Numbers[1];
            if(Numbers.Length==2)
            {
                Fr3.IsVisible = false;
                Call3Btn.IsVisible = false;
            }
            else
            {
                Call3Btn.Text = Numbers[2];
            }
            TOWNSHIP_APP.Helpers.Settings.IsPopUp = true;
        }

        async void OnCall1(object sender, EventArgs e)
        {
            // Dialing happens only on "Yes", and "No" leaves the popup open.
            if (await DisplayAlert("Call", "Do You Want To Call  '" + Numbers[0] + "' ? ", "Yes", "No"))
            {
                Device.OpenUri(new Uri("tel:" + Numbers[0]));
            }
        }
        async void OnCall2(object sender, EventArgs e)
        {
            if (await DisplayAlert("Call", "Do You Want To Call  '" + Numbers[1] + "' ? ", "Yes", "No"))
            {
                Device.OpenUri(new Uri("tel:" + Numbers[1]));
            }
        }

        async void OnCall3(object sender, EventArgs e)
        {
            if (await DisplayAlert("Call", "Do You Want To Call  '" + Numbers[2] + "' ? ", "Yes", "No"))
            {
                Device.OpenUri(new Uri("tel:" + Numbers[2]));
            }
        }

        void OnCloseButton(object sender, EventArgs e)
        {
            ClosePage();
        }
        //Remove Popup
        private async void ClosePage()
        {
            try
            {
                // IsPopUp is cleared only after the pop completes, so if popping throws, the
                // exception is swallowed and the flag stays true.
                await Navigation.PopPopupAsync();
                TOWNSHIP_APP.Helpers.Settings.IsPopUp = false;
            }
            catch (Exception)
            {
            }
        }


    }
}
