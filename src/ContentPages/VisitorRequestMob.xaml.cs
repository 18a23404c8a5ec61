/*
 * Runs a page with a visitor-request form and a list of earlier requests, shown one at a time by
 * two switches. The constructor wires the picker, date and age handlers, empties the shared
 * Helpers.Settings visitor collections when they hold entries, and starts a background fetch of
 * the site code and name. The handlers copy the chosen date, gender and relation into private Vi_*
 * strings. Turning on the view switch posts a SOAP request carrying an encrypted XML packet,
 * decrypts the reply, turns each TABLE row into a VisitorViewRequest_Model and binds the rows to
 * the list view. Both web calls report their outcome through the shared WebCallstat and
 * WebResponse fields, which the UI code reads after awaiting the call.
 */
using System;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml;
using System.IO;
using TOWNSHIP_APP.Helpers;
using TOWNSHIP_APP.DataModel;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorRequestMob : ContentPage
    {
        #region Fields

        private const string Hyphen = "-";
        /// <summary>
        /// Supplies the network check, service link, SOAP namespace and action, string encryption
        /// and decryption, and the element-presence test used by both web calls.
        /// </summary>
        Commons commonCls = new Commons();
        /// <summary>
        /// Status of the last web call: 0 for success, -1, -11, -99 or -999 otherwise.
        /// ViewReq_switch_Toggle reads this field after the await, rather than the returned int, to
        /// choose between binding the rows and showing a toast.
        /// </summary>
        int WebCallstat = -1;
        /// <summary>
        /// Message shown by the toast in ViewReq_switch_Toggle when WebCallstat is not 0; for the
        /// -999 path of CallViewVisitorReq it holds the exception message.
        /// </summary>
        String WebResponse = "";
        /// <summary>
        /// Visit and visitor values kept as strings: Vi_Date is set by VRDatechange, Vi_Gender by
        /// VRGenderChange as "M" or "F", Vi_Relation by VRRelationChange, and Clear empties the
        /// visitor fields from Vi_VName to Vi_VehicleNo.
        /// </summary>
        private String Vi_Date = "";
        private String Vi_Time = "";
        private String Vi_DDays = "";
        private String Vi_Reason = "";
        private String Vi_VName = "";
        private String Vi_VMobile = "";
        private String Vi_Age = "";
        private String Vi_Gender = "";
        private String Vi_Relation = "";
        private String Vi_VehicleNo = "";
        /// <summary>
        /// Filled by GetSiteInfo from the TABLE rows of the reply; an empty value counts as not
        /// read, and GetSiteInfo returns -1 while either one is empty.
        /// </summary>
        private string Sitename_ = "";
        private string Sitecode_ = "";
        List<string> township_Code = new List<string>();
        List<string> township_NameList = new List<string>();
        /// <summary>
        /// Overwritten for every row in CallViewVisitorReq, so after a call it holds the last row's
        /// number or "--".
        /// </summary>
        private string VisitorNo = "";
        /// <summary>
        /// Null until the view switch is first turned on; ViewReq_switch_Toggle then creates a new
        /// list before each fetch, CallViewVisitorReq fills it on a background thread, and it is
        /// copied into an ObservableCollection afterwards.
        /// </summary>
        private List<VisitorViewRequest_Model> visitorviewReq_list;
        /// <summary>
        /// Set to true by VRDatechange once a date has been picked; Clear does not reset it.
        /// </summary>
        private bool dateFormatFlag;
        /// <summary>
        /// These two flags are read by the button handlers in VisitorRequestMob.ButtonsAndDelete.xaml.cs.
        /// </summary>
        private bool AddReqFlag;
        private bool ShowReqFlag;
        /// <summary>
        /// Scratch parts used to rebuild REQUESTDATE as day/month/year; they are overwritten for
        /// every row.
        /// </summary>
        private string year = "";
        private string day;
        private string month;


        #endregion


        #region Constructor

        public VisitorRequestMob()
        {
            InitializeComponent();
            Title = "Visitor Request";

            // DateSelected only fires when the date actually changes, so Vi_Date stays empty until
            // the user picks a date that differs from the current one.
            VR_date.DateSelected += VRDatechange;
            Pick_genderVIR.SelectedIndexChanged += VRGenderChange;
            Pick_relationVIR.SelectedIndexChanged += VRRelationChange;
            Edt_age.TextChanged += AgeTextChange;

            // Helpers.Settings holds shared collections that outlive this page. Clearing them here
            // starts each new page with an empty group of added visitors. The dictionaries are
            // cleared only when AddedVisitorReq_List had entries.
            if (Helpers.Settings.AddedVisitorReq_List.Count > 0)
            {
                Helpers.Settings.AddedVisitorReq_List.Clear();
                Helpers.Settings.AddedVisitorReq_List.Clear();
                Helpers.Settings.Dict_Expdate.Clear();
                Helpers.Settings.Dict_Arrtime.Clear();
                Helpers.Settings.Dict_Dday.Clear();
                Helpers.Settings.Dict_Reason.Clear();
                Helpers.Settings.Dict_VName.Clear();
                Helpers.Settings.Dict_VMob.Clear();
                Helpers.Settings.Dict_Age.Clear();
                Helpers.Settings.Dict_Gender.Clear();
                Helpers.Settings.Dict_Relation.Clear();
                Helpers.Settings.Dict_Vehicleno.Clear();
                Helpers.Settings.Dict_Sitename.Clear();
                Helpers.Settings.Dict_Sitecode.Clear();
            }

            // InitSiteInfo is async void, so the constructor returns before the reply arrives, and
            // Sitecode_ and Sitename_ stay empty until GetSiteInfo finishes.
            InitSiteInfo();
        }
        #endregion

        /// <summary>
        /// Fetches the site for the signed-in employee. The code is uppercased, and when it
        /// contains a hyphen it is replaced by what BforeHyphen returns, but only if that result is
        /// neither null nor empty.
        /// </summary>
        private async void InitSiteInfo()
        {
            try
            {

                if (commonCls.IsNetworkAvailable())
                {
                    string epcode = Helpers.Settings.EMPCODE.ToUpper();
                    if (epcode.Contains("-"))
                    {
                        var txt = commonCls.BforeHyphen(epcode, "-");
                        if (txt != null && !txt.Equals(""))
                        {
                            epcode = txt;
                        }

                    }
                    // Task.Run keeps the HTTP call off the UI thread. The returned status is
                    // discarded, so a failure is recorded only in WebCallstat and WebResponse, and
                    // no toast is shown for it here.
                    await Task.Run(() => GetSiteInfo(commonCls.GetServiceLink(), epcode, "MOB"));


                }

                else
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
                // Checks the network again after the fetch, so a connection lost during the call
                // also produces a toast.
                if (!commonCls.IsNetworkAvailable())
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
            }
            catch (Exception ex)
            {
                // Shows the exception text with "Err" appended.
                XFToast.ShortMessage(ex.Message + "Err");
            }
        }
        /// <summary>
        /// Public entry point to Clear that swallows any exception, so callers in other parts of
        /// this partial class can reset the form safely.
        /// </summary>
        public void ClearVisitorGroup()
        {
            try
            {
                Clear();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resets the per-visitor inputs for the next entry. The visit-level inputs are reset or
        /// locked depending on whether the shared group already holds visitors.
        /// </summary>
        private void Clear()
        {
            try
            {
                ButtunVRAddReq.IsEnabled = true;
                VR_date.IsEnabled = true;
                VR_time.IsEnabled = true;
                Edt_visitdays.IsEnabled = true;
                Edt_Reasonvisit.IsEnabled = true;
                // With an empty group, the date becomes today, the time midnight and the days and
                // reason blank. Otherwise those four controls keep their values and are disabled,
                // so they stay fixed while the group has entries.
                if (Helpers.Settings.AddedVisitorReq_List.Count <= 0)
                {
                    VR_date.Date = DateTime.Now;
                    VR_time.Time = TimeSpan.Parse("00:00");
                    Edt_visitdays.Text = "";
                    Edt_Reasonvisit.Text = "";
                }
                else
                {
                    VR_date.IsEnabled = false;
                    VR_time.IsEnabled = false;
                    Edt_visitdays.IsEnabled = false;
                    Edt_Reasonvisit.IsEnabled = false;
                }
                // Both the backing strings and the controls are cleared. Setting the picker
                // indexes to -1 raises SelectedIndexChanged, but both handlers ignore negative
                // indexes, so Vi_Gender and Vi_Relation stay empty.
                Vi_VName = "";
                Vi_VMobile = "";
                Vi_Age = "";
                Vi_Gender = "";
                Vi_Relation = "";
                Vi_VehicleNo = "";
                Edt_visitname.Text = "";
                Edt_visitmob.Text = "";
                Edt_age.Text = "";
                Pick_genderVIR.SelectedIndex = -1;
                Pick_relationVIR.SelectedIndex = -1;
                Edt_vehicleNo.Text = "";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 0 on success, -1 when no site code or name was read, -11 for an empty reply, -99
        /// for a malformed one and -999 for any exception. Each code except the early cancel is
        /// also stored in WebCallstat.
        /// </summary>
        private async Task<int> GetSiteInfo(string srvcURL, string epcode, string callfrm)
        {
            try
            {
                // The plain packet carries the employee code and the caller tag. It is encrypted
                // by EncryptString before it goes into the SOAP DATA element.
                string packet = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                packet += "<NewDataSet>";
                packet += "<Table>";
                packet += "<EMP_CODE>" + epcode + "</EMP_CODE>";
                packet += "<CALL_FROM>" + callfrm + "</CALL_FROM>";
                packet += "</Table>";
                packet += "</NewDataSet>";

                // The tem prefix is bound to the namespace from GetNamespace. DEVICE_ID is sent as
                // an empty element beside DATA.
                string soapstring = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=" + "\"" + commonCls.GetNamespace() + "\"" + ">" +
                    "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:SITE_MST_STOCK_WISE_MOBILE>"
                    + "<tem:DATA>" + commonCls.EncryptString(packet) + "</tem:DATA>" +
                    "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"
                    + "</tem:SITE_MST_STOCK_WISE_MOBILE>" + "</soapenv:Body>"
                    + "</soapenv:Envelope>";
                using (HttpClient client = new HttpClient())
                {
                    // A timeout or network failure throws from PostAsync, outside the inner try,
                    // so it reaches the outer catch and gives -999.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // SOAPAction is the quoted value of GetSoapAction() followed by the operation
                    // name.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SITE_MST_STOCK_WISE_MOBILE" + "\"");
                    var content = new StringContent(soapstring, System.Text.Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        string data = await responseData.Content.ReadAsStringAsync();
                        string xmlString = "";
                        try
                        {
                            using (var stringReader = new StringReader(data))
                            using (var xmlReader = XmlReader.Create(stringReader))
                            {
                                // Moves to the result element and takes its content. That content
                                // is decrypted and then uppercased, which is why every later
                                // lookup uses uppercase tag names such as NEWDATASET, TABLE and
                                // SITE_CODE, and why the values are uppercase too.
                                xmlReader.ReadToFollowing("SITE_MST_STOCK_WISE_MOBILEResult");
                                string result = xmlReader.ReadInnerXml();
                                xmlString = commonCls.DecryptString(result).ToUpper();

                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other parse or decrypt exception is swallowed, which leaves
                            // xmlString empty and leads to -11 below. The cancel case is detected
                            // only by matching the message text.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                return -1;
                            }
                        }
                        // An empty decrypted reply, or an empty dataset serialised as "<NEWDATASET
                        // />", gives -11 "No Record Found!!".
                        if (xmlString != null && !xmlString.Equals("") && !xmlString.Equals("<NEWDATASET />"))
                        {
                            XmlDocument doc = new XmlDocument();
                            // Load throws on malformed XML, and the outer catch turns that into
                            // -999.
                            doc.Load(XmlReader.Create(new StringReader(xmlString)));
                            XmlNodeList newDataSetnodeList = doc.GetElementsByTagName("NEWDATASET");
                            if (newDataSetnodeList.Count > 0)
                            {
                                foreach (var newDataSetnode in newDataSetnodeList)
                                {
                                    // Every TABLE row overwrites Sitecode_ and Sitename_, so the
                                    // last row carrying each element wins. A row missing one
                                    // element raises an alert and keeps the earlier value.
                                    var tableNodeList = ((XmlElement)newDataSetnode).GetElementsByTagName("TABLE");
                                    if (tableNodeList.Count >= 0)
                                    {
                                        foreach (XmlNode tableNode in tableNodeList)
                                        {

                                            #region SiteCode
                                            if (commonCls.HasElement(tableNode, "SITE_CODE"))
                                            {
                                                Sitecode_ = ((XmlElement)tableNode).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                // This code runs inside Task.Run, so the alert is
                                                // marshalled to the UI thread. Awaiting it holds the
                                                // fetch until the user dismisses the alert.
                                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Alert", "Unable to fetch SiteCode", "OK"));
                                            }
                                            #endregion
                                            #region SiteName
                                            if (commonCls.HasElement(tableNode, "SITE_NAME"))
                                            {
                                                Sitename_ = ((XmlElement)tableNode).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Alert", "Unable to fetch SiteName", "OK"));
                                            }
                                            #endregion
                                        }
                                        // Returns 0 once a site code and name have been read.
                                        // Otherwise it moves to the next dataset node, and after
                                        // the loops the check below gives -1.
                                        if (Sitecode_ == "" || Sitename_ == "")
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            WebCallstat = 0;
                                            return 0;
                                        }

                                    }
                                    else
                                    {
                                        WebResponse = "Invalid format of response from Server.";
                                        WebCallstat = -99;
                                        return -99;
                                    }
                                }
                            }
                            else
                            {
                                WebResponse = "Invalid format of response from Server.";
                                WebCallstat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            WebResponse = "No Record Found!!";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
                // Reached when no dataset node produced a return, that is when no site code or
                // name was read.
                if (Sitecode_ == "" || Sitename_ == "")
                {
                    WebCallstat = -1;
                    return -1;
                }

                WebCallstat = 0;
                return 0;
            }
            catch (Exception err)
            {
                // The exception details are dropped, and WebResponse is left as it was.
                WebCallstat = -999;
                return -999;
            }
        }
        /// <summary>
        /// Only warns and never alters the text. A non-numeric entry such as "12a" makes
        /// Convert.ToInt32 throw, and the exception is swallowed, so no toast appears. "116" or "0"
        /// shows the toast, while "115" passes.
        /// </summary>
        private void AgeTextChange(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null && !e.NewTextValue.Equals(""))
                {
                    int age = Convert.ToInt32(e.NewTextValue);

                    if (age > 115 || age <= 0)
                    {
                        XFToast.ShortMessage("Set Age Between 0 to 115.");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only the exact item text "Male" maps to "M"; any other selected item maps to "F".
        /// </summary>
        private void VRGenderChange(object sender, EventArgs e)
        {
            try
            {
                if (Pick_genderVIR.SelectedIndex >= 0)
                {
                    if (Pick_genderVIR.SelectedItem.ToString().Equals("Male"))
                    {
                        Vi_Gender = "M";
                    }
                    else
                    {
                        Vi_Gender = "F";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the selected item's text unchanged.
        /// </summary>
        private void VRRelationChange(object sender, EventArgs e)
        {
            try
            {
                if (Pick_relationVIR.SelectedIndex >= 0)
                {
                    Vi_Relation = Pick_relationVIR.SelectedItem.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        private void VRTimeChange(object sender, TimePicker timePicker)
        {
        }

        /// <summary>
        /// In a custom format string, "/" is the culture's date separator. In a culture that uses
        /// "-", the output "dd-MM-yyyy" therefore comes out with dashes, and the Replace turns it
        /// into "dd/MM/yyyy".
        /// </summary>
        private void VRDatechange(object sender, DateChangedEventArgs e)
        {
            try
            {
                Vi_Date = e.NewDate.ToString("dd/MM/yyyy");
                Vi_Date = Vi_Date.Replace("-", "/");
                dateFormatFlag = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the two layouts exclusive. Setting the other switch to false raises its Toggled
        /// handler with false, which for the view switch clears visitorviewReq_list and hides its
        /// layout.
        /// </summary>
        private void VisitReq_switch_Toggle(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                VisitorReq_layout.IsVisible = true;
                VisitorViewReq_layout.IsVisible = false;
                if (ViewReq_switch.IsToggled)
                {
                    ViewReq_switch.IsToggled = false;
                }
            }
            else
            {
                // Turning the form off does not show the view layout, so both layouts can end up
                // hidden.
                VisitorReq_layout.IsVisible = false;
            }
        }

        /// <summary>
        /// On turning on, this shows the spinner, fetches the employee's requests in the
        /// background, and then binds them or shows WebResponse as a toast.
        /// </summary>
        private async void ViewReq_switch_Toggle(object sender, ToggledEventArgs e)
        {
            try
            {
                if (e.Value)
                {
                    VisitorViewReq_layout.IsVisible = true;
                    VisitorReq_layout.IsVisible = false;
                    if (VisitReq_switch.IsToggled)
                    {
                        VisitReq_switch.IsToggled = false;
                    }
                    // Unlike InitSiteInfo, the code is not uppercased here, and the BforeHyphen
                    // result is used even when it is empty. Only a null result skips the fetch.
                    string Epcode = Helpers.Settings.EMPCODE;
                    if (Epcode.Contains("-"))
                    {
                        Epcode = commonCls.BforeHyphen(Epcode, "-");
                    }

                    if (Epcode != null)
                    {
                        waitCycleVisitorReq.IsVisible = true;
                        waitCycleVisitorReq.IsRunning = true;
                        VisitorviewReqlistView.IsVisible = false;
                        // A new list is created for each fetch, so rows from an earlier fetch do
                        // not pile up; CallViewVisitorReq adds to this list.
                        visitorviewReq_list = new List<VisitorViewRequest_Model>();
                        // The await resumes on the UI thread, so the controls below can be updated
                        // directly. The outcome is read from WebCallstat, which the call has just
                        // set.
                        await Task.Run(() => CallViewVisitorReq(commonCls.GetServiceLink(), Epcode, "MOB"));
                        if (WebCallstat == 0)
                        {
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                            VisitorviewReqlistView.IsVisible = true;
                            // Copies the rows into an ObservableCollection and sets it as the list
                            // view's BindingContext.
                            ObservableCollection<VisitorViewRequest_Model> displayRequests = new ObservableCollection<VisitorViewRequest_Model>();
                            VisitorViewRequest_Model[] details = visitorviewReq_list.ToArray();
                            for (int i = 0; i < visitorviewReq_list.Count; i++)
                            {
                                displayRequests.Add(details[i]);
                            }
                            VisitorviewReqlistView.BindingContext = displayRequests;
                        }
                        else
                        {
                            // On failure the spinner is hidden but the list view stays hidden, so
                            // only the toast tells the user what happened.
                            XFToast.ShortMessage(WebResponse);
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                        }
                    }
                }

                else
                {
                    // Turning the switch off empties the fetched rows and hides the list layout.
                    if (visitorviewReq_list.Count > 0)
                    {
                        visitorviewReq_list.Clear();
                    }
                    VisitorViewReq_layout.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the employee code and collects every TABLE row of the decrypted reply into
        /// visitorviewReq_list, using "--" for any element a row lacks. It returns 0 when rows were
        /// read, -1 when none were, -11 when no NEWDATASET element exists, -99 on cancellation and
        /// -999 on an exception, and stores each code in WebCallstat.
        /// </summary>
        private async Task<int> CallViewVisitorReq(string srvcURL, string epcode, string callfrm)
        {
            try
            {
                string packet = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                packet += "<NewDataSet>";
                packet += "<Table>";
                packet += "<EMP_CODE>" + epcode + "</EMP_CODE>";
                packet += "<CALL_FROM>" + callfrm + "</CALL_FROM>";
                // Here DEVICE_ID travels inside the encrypted packet rather than as its own SOAP
                // element.
                packet += "<DEVICE_ID>" + "</DEVICE_ID>";
                packet += "</Table>";
                packet += "</NewDataSet>";

                string soapstring = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=" + "\"" + commonCls.GetNamespace() + "\"" + ">" +
               "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE>"
               + "<tem:DATA>" + commonCls.EncryptString(packet) + "</tem:DATA>"
               + "</tem:VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE>" + "</soapenv:Body>"
               + "</soapenv:Envelope>";
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE" + "\"");
                    var content = new StringContent(soapstring, System.Text.Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        string data = await responseData.Content.ReadAsStringAsync();
                        string xmlString = "";
                        try
                        {
                            using (var stringReader = new StringReader(data))
                            using (var xmlReader = XmlReader.Create(stringReader))
                            {
                                xmlReader.ReadToFollowing("VISITOR_REQUEST_STATUS_FILL_GRID_MOBILEResult");
                                string result = xmlReader.ReadInnerXml();
                                xmlString = commonCls.DecryptString(result).ToUpper();
                            }
                        }
                        catch (Exception ex)
                        {
                            // In this method the cancel case is stored as -99 in WebCallstat and
                            // reported as "Server was not connected!!".
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }
                        // An empty reply skips the parsing and falls through to the count check
                        // after the using blocks, which gives -1 "Blank Response" because the list
                        // starts out empty.
                        if (!xmlString.Equals("") && xmlString != null)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new StringReader(xmlString)));
                            XmlNodeList newDataSetnodeList = doc.GetElementsByTagName("NEWDATASET");
                            // Decrypted XML without a NEWDATASET element gives -11.
                            if (newDataSetnodeList.Count > 0)
                            {
                                foreach (var newDataSetnode in newDataSetnodeList)
                                {
                                    var tableNodeList = ((XmlElement)newDataSetnode).GetElementsByTagName("TABLE");
                                    if (tableNodeList.Count >= 0)
                                    {
                                        foreach (XmlNode tableNode in tableNodeList)
                                        {
                                            #region GroupName

                                            string groupName;
                                            if (commonCls.HasElement(tableNode, "GROUPNO"))
                                            {
                                                groupName = ((XmlElement)tableNode).GetElementsByTagName("GROUPNO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                groupName = "--";
                                            }
                                            #endregion
                                            #region ExpectedDate

                                            string ExpectedDate;
                                            if (commonCls.HasElement(tableNode, "EXPECTEDDATE"))
                                            {
                                                ExpectedDate = ((XmlElement)tableNode).GetElementsByTagName("EXPECTEDDATE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ExpectedDate = "--";
                                            }
                                            #endregion
                                            #region Duration

                                            string Duration;
                                            if (commonCls.HasElement(tableNode, "DURATION"))
                                            {
                                                Duration = ((XmlElement)tableNode).GetElementsByTagName("DURATION")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                Duration = "--";
                                            }
                                            #endregion
                                            #region VisitorName

                                            string VisitorName;
                                            if (commonCls.HasElement(tableNode, "VISITORNAME"))
                                            {
                                                VisitorName = ((XmlElement)tableNode).GetElementsByTagName("VISITORNAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                VisitorName = "--";
                                            }
                                            #endregion
                                            #region VisitorNo

                                            if (commonCls.HasElement(tableNode, "VISITORNO"))
                                            {
                                                VisitorNo = ((XmlElement)tableNode).GetElementsByTagName("VISITORNO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                VisitorNo = "--";
                                            }
                                            #endregion
                                            #region Mobile Number

                                            string mobileno;
                                            if (commonCls.HasElement(tableNode, "MOBILENO"))
                                            {
                                                mobileno = ((XmlElement)tableNode).GetElementsByTagName("MOBILENO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                mobileno = "--";
                                            }
                                            #endregion
                                            #region Vehicle Number

                                            string vehicleno;
                                            if (commonCls.HasElement(tableNode, "VEHICLENO"))
                                            {
                                                vehicleno = ((XmlElement)tableNode).GetElementsByTagName("VEHICLENO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vehicleno = "--";
                                            }
                                            #endregion
                                            #region Status

                                            string Status;
                                            if (commonCls.HasElement(tableNode, "STATUS"))
                                            {
                                                Status = ((XmlElement)tableNode).GetElementsByTagName("STATUS")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                Status = "--";
                                            }
                                            #endregion
                                            #region RequestDate

                                            string RequestDate;
                                            if (commonCls.HasElement(tableNode, "REQUESTDATE"))
                                            {
                                                RequestDate = ((XmlElement)tableNode).GetElementsByTagName("REQUESTDATE")[0].InnerText.Trim();
                                                // Expects REQUESTDATE to start with a four-digit
                                                // year, a separator, a two-digit month, a separator
                                                // and a two-digit day, so "YYYY-MM-DD..." becomes
                                                // "DD/MM/YYYY". A value shorter than ten characters
                                                // makes Substring throw, and the outer catch returns
                                                // -999 with the rows read so far left in the list.
                                                day = RequestDate.Substring(8, 2);
                                                month = RequestDate.Substring(5, 2);
                                                year = RequestDate.Substring(0, 4);
                                                RequestDate = day + "/" + month + "/" + year;
                                            }
                                            else
                                            {
                                                RequestDate = "--";
                                            }
                                            #endregion
                                            #region Request Delete

                                            string RequestDelete;
                                            if (commonCls.HasElement(tableNode, "REQUESTDELETE"))
                                            {
                                                RequestDelete = ((XmlElement)tableNode).GetElementsByTagName("REQUESTDELETE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                RequestDelete = "--";
                                            }
                                            #endregion
                                            // Appends to the list the caller created, so the list
                                            // must already be non-null before this method runs.
                                            visitorviewReq_list.Add(new VisitorViewRequest_Model()
                                            {
                                                Visitor_Name = VisitorName,
                                                Visitor_Group = groupName,
                                                Visitor_Duration = Duration,
                                                Visitor_Number = VisitorNo,
                                                Visitor_MobileNo = mobileno,
                                                Visitor_VehicleNo = vehicleno,
                                                Visitor_ExpectedDate = ExpectedDate,
                                                Visitor_RequestedDate = RequestDate,
                                                Visitor_Status = Status,
                                                Visitor_RequestDelete = RequestDelete
                                            });
                                        }
                                        // Moves to the next NEWDATASET node, so rows from every
                                        // dataset collect in one list.
                                        continue;
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid response from Server.";
                                        WebCallstat = -99;
                                        return -99;
                                    }
                                }
                                // After all datasets have been read, the result is 0 when at least
                                // one row was added and -1 "No Record Found" otherwise.
                                if (visitorviewReq_list.Count > 0)
                                {
                                    WebCallstat = 0;
                                    return 0;
                                }
                                else
                                {
                                    WebCallstat = -1;
                                    WebResponse = "No Record Found";
                                    return -1;
                                }
                            }
                            else
                            {

                                WebCallstat = -11;
                                WebResponse = "Invalid response from Server Try Agin!!";
                                return -11;
                            }
                        }
                    }

                    // Reached only when the decrypted reply was empty.
                    if (visitorviewReq_list.Count > 0)
                    {
                        WebCallstat = 0; return 0;
                    }
                    else
                    {
                        WebCallstat = -1;
                        WebResponse = "Blank Response";
                        return -1;
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception message is kept in WebResponse, so the toast in
                // ViewReq_switch_Toggle shows it.
                WebCallstat = -999;
                WebResponse = ex.Message;
                return -999;
            }
        }
    }
}
