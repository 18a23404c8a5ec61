/*
 * Holds a doctor-appointment date and time as text: the constructor reads the time picker once
 * into a 24-hour string, and the date picker's handler stores the chosen date and raises a flag.
 */
using Plugin.Settings;
using PCLStorage;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Plugin.Media;
using XLabs.Forms;


namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DoctorAppointment : ContentPage
    {
        string DADate = "";
        string DATime = "";
        /// <summary>
        /// Stays false, with DADate empty, until the first DateSelected event.
        /// </summary>
        bool datePickedFlag;

        public DoctorAppointment()
        {
            InitializeComponent();

            Title = "Doctor Appointment";

          
            // DA_date exists only after InitializeComponent, so subscribing must follow it.
            DA_date.DateSelected += DADateChanged;

            

            // TimeSpan text such as "14:05:00" parses as today at 14:05, which formats to "14:05".
            DATime = System.DateTime.Parse(DA_time.Time.ToString()).ToString("HH:mm");


        }

        private void DADateChanged(object sender, DateChangedEventArgs e)
        {

            // The "dd/MM/yyyy" pattern's "/" is the culture date separator, so the invariant
            // culture gives slashes whatever separator the device's culture uses.
            DADate = e.NewDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            datePickedFlag = true;
        }
    }
}
