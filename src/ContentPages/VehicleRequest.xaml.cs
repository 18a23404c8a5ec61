/*
 * Code-behind for a Xamarin.Forms page titled "Request vehicle", whose click handler only shows a
 * short toast message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TOWNSHIP_APP.Helpers;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleRequest : ContentPage
    {
        public VehicleRequest()
        {
            // Loads the compiled XAML layout, which must happen before the page's controls are
            // used.
            InitializeComponent();

            this.Title = "Request vehicle";
        }

        void BtnPlaceReq_Clicked(System.Object sender, System.EventArgs e)
        {
            XFToast.ShortMessage("Work in progress...");
        }
    }
}
