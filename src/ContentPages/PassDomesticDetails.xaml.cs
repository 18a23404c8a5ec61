/*
 * Shows a popup that fills four text fields from a string array and sets the shared
 * Settings.IsPopUp flag and MasterHome_Page.currentpage while it is open; OnClose restores both
 * values and removes the popup from the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TOWNSHIP_APP.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassDomesticDetails : PopupPage
    {
        public PassDomesticDetails(string[] Data)
        {
            InitializeComponent();

            Title = "Pass Details";
            MasterHome_Page.currentpage = "PASSDETAILS";
            Settings.IsPopUp = true;
            // Data must hold at least four entries in this order; a two-item array fills code and
            // name, then throws, and the message appears as a short toast.
            try
            {              
                edt_scode.Text = Data[0];
                edt_staffname.Text = Data[1];
                edt_staffgender.Text = Data[2];
                edt_mobno.Text = Data[3];  

          }
            catch (Exception e)
            {
                XFToast.ShortMessage(e.Message);
            }
        }

        async void OnClose(object sender, EventArgs e)
        {
            try
            {
                // Flags are reset before popping, so they change even if the pop fails.
                Settings.IsPopUp = false;             
                MasterHome_Page.currentpage = "PASS REQUEST";
                await base.Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
