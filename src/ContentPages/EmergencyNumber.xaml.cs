/*
 * Shows a fixed list of emergency departments and dials the one the user taps. The constructor
 * copies the nested data source's entries into an ObservableCollection and makes it the page's
 * BindingContext, so the XAML list binds to it. On a tap, a contact string holding commas is split
 * into separate numbers and shown in a popup chosen by device idiom. A single number is dialed
 * through a tel: URI after the user confirms.
 */
using System;
using System.Collections.Generic;
using TOWNSHIP_APP.DataModel;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergencyNumber : ContentPage
    {
        public static string Number1;
        public static string Number2;
        public static string Number3;
        public EmergencyNumber()
        {
            InitializeComponent();
            Title = "Emergency Numbers";
            List<EmergencyNoList_Model> contactList = EmeNODatasource.GetLists();
            ObservableCollection<EmergencyNoList_Model> contactCollection = new ObservableCollection<EmergencyNoList_Model>();

            // Copies the entries in their original order, so the list shows departments in the
            // data source's order.
            for (int i = 0; i < contactList.Count; i++)
            {
                contactCollection.Add((EmergencyNoList_Model)contactList.ToArray().GetValue(i));
            }

            BindingContext = contactCollection;
        }

        public static bool isMobile;

        protected async void List_OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            var item = (EmergencyNoList_Model)args.Item;
            string Contact = item.Contactno;
            string Department = item.Department;

            // A comma marks several numbers; for example "50200,50201,9000000002" splits into
            // three entries for the popup.
            if (Contact.Contains(","))
            {
                char commasplit = ',';
                string[] strNoDetails = Contact.Split(commasplit);

                // Only Phone and Tablet are handled, so on any other idiom tapping a multi-number
                // entry does nothing.
                switch (Xamarin.Forms.Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        await PopupNavigation.Instance.PushAsync(new CallMultiPopUpMob(strNoDetails), true);
                        break;
                    case TargetIdiom.Tablet:
                        await PopupNavigation.Instance.PushAsync(new CallMultiPopUp(strNoDetails), true);
                        break;
                }
            }
            else
            {
                // Dials only when the user answers Yes, passing the contact string unchanged into
                // the tel: URI.
                if (await DisplayAlert("Call", "Do You Want To Call  '" + Department + "' ? ", "Yes", "No"))
                    Device.OpenUri(new Uri("tel:" + Contact));
            }

        }
        /// <summary>
        /// Hard-coded department list; an entry's Contactno must not be null, since the tap handler
        /// calls Contains on it.
        /// </summary>
        private class EmeNODatasource
        {
            /// <summary>
            /// Every entry here holds a comma, so each tap takes the popup path.
            /// </summary>
            public static List<EmergencyNoList_Model> GetLists()
            {
                return new List<EmergencyNoList_Model>
                {
                    new EmergencyNoList_Model {  Department = "Security – ISCR", Contactno = "50100,9000000001"},
                    new EmergencyNoList_Model {  Department = "Fire", Contactno = "50200,50201,9000000002"},
                    new EmergencyNoList_Model {  Department = "Medical Shantivan", Contactno = "02800000001,9000000003"},
                    new EmergencyNoList_Model {  Department = "Medical Samudra (Calterio Hospital)", Contactno = "02800000002,9000000004"}
                };
            }
        }

    }
}
