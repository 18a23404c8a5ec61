/*
 * Page whose OnUpdate handler calls CheckAppVersion.OpenPlaystore to open the store listing; the
 * page holds no state of its own and does nothing else.
 */
using System;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionupdatePopup : ContentPage
    {
        public VersionupdatePopup()
        {
            InitializeComponent();
        }

        void OnUpdate(object sender, EventArgs e)
        {
            CheckAppVersion.OpenPlaystore();
        }
    }
}
