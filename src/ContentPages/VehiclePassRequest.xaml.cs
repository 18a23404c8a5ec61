/*
 * Lets a user switch between two panels with two check boxes, fill in vehicle details through two
 * pickers and three entries, and on save turn them into a single record that becomes the page's
 * binding context. The check-box handlers keep the panels exclusive by unchecking the other box,
 * and Clear and Close put the fields back on the placeholder items. A separate async path wraps
 * the employee code and a caller tag in an XML data set, encrypts it into a SOAP envelope, posts
 * it to the service link and decrypts the result element, reporting a numeric status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TOWNSHIP_APP.Helpers;
using System.Net.Http;
using System.Xml;
using System.IO;
using TOWNSHIP_APP.DataModel;
using XLabs.Forms;


namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclePassRequest : ContentPage
    {
        /// <summary>
        /// Supplies the network check, service link, namespace, SOAP action prefix and the
        /// encrypt/decrypt pair used by the request code below.
        /// </summary>
        Commons commonCls = new Commons();

        /// <summary>
        /// Replaced with a new list on every save, so it holds only the record just entered.
        /// </summary>
        List<VehicleAddUpdate_Model> VehicleAddUpdate_List;

        public VehiclePassRequest()
        {
            InitializeComponent();
            Title = "Vehicle Pass Request";

            // Subscribed after InitializeComponent because the check boxes exist only once the
            // XAML has loaded.
            Addupdatevehicle_check.CheckedChanged += OnAddUpdateCheck;
            vehiclepassReq_check.CheckedChanged += OnVehiclePassReq;


            // Index 0 of each picker list is a placeholder, and the save check treats index 0 as
            // no choice, so real items must stay at index 1 and up.
            var PickerType = new List<string>
            {
               "Select Vehicle Type",
               "2 Wheeler",
               "4 Wheeler"

            };
            pick_VehicleType.ItemsSource = PickerType;

            var pickerCompny = new List<string>
            {
               "Select Vehicle Company",
               "Bajaj",
               "Honda MotoCrop"

            };
            pick_Vehiclecompny.ItemsSource = pickerCompny;

            XFToast.ShortMessage("No Record Found !");

            try
            {
                // Any exception from the network check is swallowed so the page still finishes
                // constructing.
                commonCls.IsNetworkAvailable();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only a box becoming checked does anything; unchecking the other box fires
        /// OnAddUpdateCheck with false, which returns at once, so the two handlers do not bounce
        /// off each other.
        /// </summary>
        private void OnVehiclePassReq(object sender, XLabs.EventArgs<bool> e)
        {
            if (e.Value)
            {
                edt_vehicleNO.Text = "";
                edt_vehicleModel.Text = "";
                edt_vehicleColor.Text = "";
                pick_VehicleType.SelectedIndex = 0;
                pick_Vehiclecompny.SelectedIndex = 0;

                Addupdate_stackLayout.IsVisible = false;
                VehiclePassR_stackLayout.IsVisible = true;

                if (Addupdatevehicle_check.Checked == true)
                {
                    Addupdatevehicle_check.Checked = false;
                }
            }
        }

        private void OnAddUpdateCheck(object sender, XLabs.EventArgs<bool> e)
        {
            // Mirrors OnVehiclePassReq: showing this panel hides the pass request panel, and
            // unchecking that box re-enters its handler with false, which does nothing.
            if (e.Value)
            {
                Addupdate_stackLayout.IsVisible = true;
                VehiclePassR_stackLayout.IsVisible = false;
                if (vehiclepassReq_check.Checked == true)
                {
                    vehiclepassReq_check.Checked = false;
                }
            }
        }


        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            try
            {
                VehicleAddUpdate_List = new List<VehicleAddUpdate_Model>();

                // A picker never touched (-1) or left on its placeholder (0), or an entry never typed
                // into (null) or cleared, is asked for instead of being saved.
                if (pick_VehicleType.SelectedIndex <= 0 || pick_Vehiclecompny.SelectedIndex <= 0 || string.IsNullOrEmpty(edt_vehicleNO.Text) || string.IsNullOrEmpty(edt_vehicleModel.Text) || string.IsNullOrEmpty(edt_vehicleColor.Text))
                {
                    XFToast.ShortMessage("Please enter all vehicle details !");
                    return;
                }

                // SelectedItem cannot be null here because the check above already required an
                // index of at least 1.
                string VehicleType = pick_VehicleType.SelectedItem.ToString();
                string CompanyName = pick_Vehiclecompny.SelectedItem.ToString();
                string Vehicle_No = edt_vehicleNO.Text;
                string Vehicle_Model = edt_vehicleModel.Text;
                string Vehicle_Colour = edt_vehicleColor.Text;


                // The user code comes from Settings.EMPCODE, the same value the request path sends
                // as EMP_CODE.
                VehicleAddUpdate_List.Add(new VehicleAddUpdate_Model
                {
                    Usercode_V = Settings.EMPCODE,
                    VehicleType_V = VehicleType,
                    VehicleCompany_V = CompanyName,
                    VehicleNo_V = Vehicle_No,
                    VehicleModel_V = Vehicle_Model,
                    VehicleColor_V = Vehicle_Colour
                });


                // Wrapping the single record in an ObservableCollection and making it the page's
                // BindingContext exposes it to the XAML bindings.
                ObservableCollection<VehicleAddUpdate_Model> coll = new ObservableCollection<VehicleAddUpdate_Model>();

                foreach (var item in VehicleAddUpdate_List.ToArray())
                {
                    coll.Add(item);
                }

                BindingContext = coll;

            }

            catch (Exception)
            {

            }
        }


        private void OnClearButtonClick(object sender, EventArgs e)
        {
            try
            {
                // Resets to placeholder index 0 rather than -1; the save check rejects both.
                edt_vehicleNO.Text = "";
                edt_vehicleModel.Text = "";
                edt_vehicleColor.Text = "";
                pick_VehicleType.SelectedIndex = 0;
                pick_Vehiclecompny.SelectedIndex = 0;
            }
            catch (Exception)
            {

            }
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            try
            {
                edt_vehicleNO.Text = "";
                edt_vehicleModel.Text = "";
                edt_vehicleColor.Text = "";
                pick_VehicleType.SelectedIndex = 0;
                pick_Vehiclecompny.SelectedIndex = 0;

                // Hides only the add/update panel and unchecks its box; the pass request panel's
                // visibility is left as it was.
                Addupdate_stackLayout.IsVisible = false;

                if (Addupdatevehicle_check.Checked == true)
                {
                    Addupdatevehicle_check.Checked = false;
                }
            }
            catch (Exception)
            {

            }
        }




        /************************************** API ***************************************/

        private async void Init()
        {
            string empcode = Settings.EMPCODE;
            // Task.Run moves the HTTP call off the UI thread; the status it returns is awaited and
            // discarded here.
            await Task.Run<int>(() => Initpage_VReqAsync(commonCls.GetServiceLink(), empcode, "MOBILECALL"));

        }

        private async Task<int> Initpage_VReqAsync(string srvcURL, string empcode, string Callfrom)
        {
            // Returns 0 once a response has been read, -99 when parsing fails with a message
            // containing "task cancelled", and -999 when building, posting or reading the response
            // throws.
            try
            {
                // The employee code and caller tag are inserted as raw text, so the service
                // receives exactly the characters given.
                string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlStr += "<NewDataSet>";
                xmlStr += "<Table>";
                xmlStr += "<EMP_CODE>" + empcode + "</EMP_CODE>";
                xmlStr += "<CALL_FROM>" + Callfrom + "</CALL_FROM>";
                xmlStr += "</Table>";
                xmlStr += "</NewDataSet>";



                // The whole data set travels encrypted as the text of tem:DATA, and the DEVICE_ID
                // element is sent empty.
                string soapMsgTOWNSHIP = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                                    "<soapenv:Header/>" +
                                    "<soapenv:Body>" +
                                    "<tem:VEHICLE_PASS_REQ_VIEW_MOBILE>" +
                                    "<tem:DATA>" +
                                    commonCls.EncryptString(xmlStr) +
                                    "</tem:DATA>" +
                                    "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                                    "</tem:VEHICLE_PASS_REQ_VIEW_MOBILE>" +
                                    "</soapenv:Body>" +
                                    "</soapenv:Envelope>";


                using (var client = new HttpClient())
                {
                    // The header value is the action prefix from Commons followed by the operation
                    // name, wrapped in double quotes as SOAP 1.1 requires.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VEHICLE_PASS_REQ_VIEW_MOBILE\"");
                    var content = new StringContent(soapMsgTOWNSHIP, Encoding.UTF8, "text/xml");

                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string result = await responseData.Content.ReadAsStringAsync();
                        string strOutput = "";
                        try
                        {
                            // Reads forward to the first element named
                            // VEHICLE_PASS_REQ_VIEW_MOBILEResult; its inner XML is the encrypted
                            // payload handed to DecryptString.
                            using (XmlReader reader = XmlReader.Create(new StringReader(result)))
                            {
                                reader.ReadToFollowing("VEHICLE_PASS_REQ_VIEW_MOBILEResult");
                                string strResult = reader.ReadInnerXml();
                                strOutput = commonCls.DecryptString(strResult);
                            }
                        }
                        catch (Exception e)
                        {
                            // Only a failure whose message contains "task cancelled" gives -99.
                            // Any other parse or decrypt failure leaves strOutput empty and falls
                            // through to return 0.
                            if (e.Message.Contains("task cancelled"))
                            { return -99; }
                        }
                        if (strOutput.EndsWith("") || strOutput.Equals("<NewDataSet />"))
                        { }
                        else
                        {
                            //sucess
                        }
                        // Reaching this point returns 0 whatever the decrypted output contains.
                        return 0;
                    }
                }
            }
            catch (Exception)
            {
                //Failed to connect to service..
                return -999;
            }
        }



    }
}
