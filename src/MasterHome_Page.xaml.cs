using System;
using System.Collections.Generic;
using TOWNSHIP_APP.ContentPages;
using TOWNSHIP_APP.MenuItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterHome_Page : MasterDetailPage
    {
        /// <summary>
        /// Name of the page the user is on, set by the pages that track it.
        /// </summary>
        public static string currentpage = "";

        public MasterHome_Page()
        {
            InitializeComponent();

            // Home and the pages that no tile opens.
            MenuItemsListView.ItemsSource = new List<MasterPageMenuItem>
            {
                new MasterPageMenuItem { Title = "HOME", TargetType = typeof(Home) },
                new MasterPageMenuItem { Title = "Pass Request", TargetType = typeof(PassRequest) },
                new MasterPageMenuItem { Title = "Vehicle Pass Request", TargetType = typeof(VehiclePassRequest) },
                new MasterPageMenuItem { Title = "New Stock Request", TargetType = typeof(NewStockRequest) },
                new MasterPageMenuItem { Title = "Exchange Stock Request", TargetType = typeof(ExchangeStockRequest) },
                new MasterPageMenuItem { Title = "Stock Requests", TargetType = typeof(StockRequestApproval) },
                new MasterPageMenuItem { Title = "Event Feedback", TargetType = typeof(EventFeedBack) },
                new MasterPageMenuItem { Title = "Doctor Appointment", TargetType = typeof(DoctorAppointment) },
            };
        }

        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageMenuItem;
            if (item == null)
                return;

            Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
            IsPresented = false;
            MenuItemsListView.SelectedItem = null;
        }
    }
}
