/*
 * Runs a visitor request page that looks up the employee's site and lists the employee's earlier
 * visitor requests. The constructor wires the date, picker and age handlers, empties the pending
 * visitor group held in Settings, and starts the site lookup. Two switches flip between the
 * request form and the request list; turning the list switch on fetches the rows and binds them.
 * Both fetches wrap an EMP_CODE and CALL_FROM dataset, encrypted, in a SOAP envelope, post it,
 * decrypt the result element and read its uppercased TABLE rows on a worker thread. They report
 * through WebCallstat and WebResponse, which callers may read only after awaiting the Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorRequest : ContentPage
    {
        /// <summary>
        /// Rows built by CallViewVisitorReq on a worker thread; the view switch replaces it with a
        /// new list before each fetch and reads it only after the awaited fetch has finished.
        /// </summary>
        List<VisitorViewRequest_Model> visitorviewReq_list = null;

        Commons commonCls = new Commons();
        /// <summary>
        /// Status shared between the network methods and the UI: 0 success, -1 nothing read or
        /// blank reply, -11 empty reply or no dataset element, -99 cancelled or bad format, -999
        /// any exception. Written on the worker thread, read on the UI thread after the await.
        /// </summary>
        int WebCallstat = -1;
        /// <summary>
        /// Message paired with the failure codes; the view handler shows it in a toast when
        /// WebCallstat is not 0.
        /// </summary>
        string WebResponse = "";

        /// <summary>
        /// Vi_Date is set by VRDatechange as dd/MM/yyyy.
        /// </summary>
        string Vi_Date = "", Vi_Time = "";
        string Vi_DDays = "", Vi_Reason = "", Vi_VName = "", Vi_VMobile = "",
            Vi_Age = "", Vi_Gender = "", Vi_Relation = "", Vi_VehicleNo = "";
        /// <summary>
        /// Filled by GetSiteInfo from the response rows; an empty string means the value was not
        /// read, and success requires both to be non-empty.
        /// </summary>
        string Sitename_ = "", Sitecode_ = "";
        /// <summary>
        /// Becomes true once the user picks a date and is never set back.
        /// </summary>
        bool dateFormatFlag = false;
        bool AddReqFlag = false, ShowReqFlag = false;
        List<string> township_Code = new List<string>();
        List<string> township_NameList = new List<string>();
        /// <summary>
        /// Used as scratch values by CallViewVisitorReq for each row, so after the loop they hold
        /// the last row's values.
        /// </summary>
        string VisitorNo = "", day = "", month = "", year = "";

        public VisitorRequest()
        {
            InitializeComponent();

            Title = "Visitor Request";

            
            // DateSelected fires only when the date changes, so Vi_Date stays empty until the user
            // picks a date different from the one shown.
            VR_date.DateSelected += VRDatechange;
            Pick_genderVIR.SelectedIndexChanged += VRGenderChange;
            Pick_relationVIR.SelectedIndexChanged += VRRelationChange;
            Edt_age.TextChanged += AgeTextChange;

            // Empties the Settings list of visitors added to the pending group, along with the
            // per-field dictionaries kept beside it, so each new page starts with no group.
            // Clear() later uses the list's count to decide whether the shared visit details stay
            // editable.
            if (Settings.AddedVisitorReq_List.Count != 0) {
                Settings.AddedVisitorReq_List.Clear();
                Settings.Dict_Expdate.Clear();
                Settings.Dict_Arrtime.Clear();
                Settings.Dict_Dday.Clear();
                Settings.Dict_Reason.Clear();
                Settings.Dict_VName.Clear();
                Settings.Dict_VMob.Clear();
                Settings.Dict_Age.Clear();
                Settings.Dict_Gender.Clear();
                Settings.Dict_Relation.Clear();
                Settings.Dict_Vehicleno.Clear();
                Settings.Dict_Sitename.Clear();
                Settings.Dict_Sitecode.Clear();
            }
            // InitSiteInfo is async void, so the constructor returns before the lookup ends and
            // Sitecode_ and Sitename_ stay empty until GetSiteInfo completes.
            InitSiteInfo();

        }

        /// <summary>
        /// Fetches the site code and name for the logged-in employee when a network is available,
        /// and shows a toast otherwise or on any exception.
        /// </summary>
        private async void InitSiteInfo()
        {
            try {
                if (commonCls.IsNetworkAvailable()) {
                    // The employee code is uppercased, and when it has a hyphen it is replaced by
                    // the helper's result only if that result is non-null and non-empty; otherwise
                    // the full code is sent.
                    string Epcode = Settings.EMPCODE.ToUpper();
                    if (Epcode.Contains("-")) {
                        var epcode = commonCls.BforeHyphen(Epcode, "-");
                        if (epcode != null && !epcode.Equals("")) {
                            Epcode = epcode;
                        }
                }
                    // GetSiteInfo runs on a worker thread and shows its alerts on the main thread,
                    // and it reports its result through WebCallstat and WebResponse rather than
                    // through the returned value.
                    await Task.Run(() => GetSiteInfo(commonCls.GetServiceLink(), Epcode, "MOB"));
                    
                }
                else {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
                if (!commonCls.IsNetworkAvailable()) {
                        XFToast.ShortMessage("No Internet Connection!!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the helpers or from the awaited lookup reach here and are shown
                // with "Err" appended.
                XFToast.ShortMessage(ex.Message +"Err");
            }
        }

        /// <summary>
        /// Public entry point that resets the form for the next visitor and swallows any exception.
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
        /// Prepares the form for another visitor in the same group: the fields for each visitor are
        /// always emptied, and the shared visit details depend on whether a group has been started.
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
                // With an empty group, the date, time, days and reason are reset to today and
                // midnight. Once visitors exist, those controls keep their values and are
                // disabled, so every visitor in the group carries the same visit details.
                if (Settings.AddedVisitorReq_List.Count <= 0)
                {
                    VR_date.Date = System.DateTime.Now;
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
                // The backing fields are cleared along with the controls. Setting SelectedIndex to
                // -1 raises the picker handlers, which ignore negative indexes, so Vi_Gender and
                // Vi_Relation stay empty.
                Vi_VName = "";
                Vi_VMobile = "";
                Vi_Age = "";
                Vi_Gender = "";
                Vi_Relation = "";
                Vi_VehicleNo = "";
                Edt_visitname.Text = "";
                Edt_visitmob.Text = "";
                Edt_age.Text = "";
                Edt_vehicleNo.Text = "";
                Pick_genderVIR.SelectedIndex = -1;
                Pick_relationVIR.SelectedIndex = -1;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the employee code to SITE_MST_STOCK_WISE_MOBILE and stores the site code and name
        /// from the decrypted reply in Sitecode_ and Sitename_. It returns a status and also writes
        /// it to WebCallstat: 0 on success, -11 when the reply is empty, -99 when no NEWDATASET
        /// element is found, -999 on an exception, and -1 otherwise.
        /// </summary>
        private async Task<int> GetSiteInfo(string srvcURL, string epcode,string callfrm)
        {
            try
            {
                string XML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                XML += "<NewDataSet>";
                XML += "<Table>";
                XML += "<EMP_CODE>";
                XML += epcode;
                XML += "</EMP_CODE>";
                XML += "<CALL_FROM>";
                XML += callfrm;
                XML += "</CALL_FROM>";
                XML += "</Table>";
                XML += "</NewDataSet>";

                // The encrypted dataset is placed inside tem:DATA, the tem prefix is bound to the
                // namespace from Commons, and DEVICE_ID is sent empty.
                string soapenvelope = (
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\""
                    + commonCls.GetNamespace() + "\">"
                    + "<soapenv:Header/>"
                    + "<soapenv:Body>"
                    + "<tem:SITE_MST_STOCK_WISE_MOBILE>"
                    + "<tem:DATA>"
                    + commonCls.EncryptString(XML)
                   + "</tem:DATA>"
                   + "<tem:DEVICE_ID>"
                   + ""
                   + "</tem:DEVICE_ID>"
                   + "</tem:SITE_MST_STOCK_WISE_MOBILE>"
                     + "</soapenv:Body>"
                      + "</soapenv:Envelope>");

                // A new client is made for each call, with a 200-second timeout. The SOAPAction
                // header is the action prefix from Commons joined with the operation name, in
                // quotes.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SITE_MST_STOCK_WISE_MOBILE\"");
                    HttpContent content = new StringContent(soapenvelope, Encoding.UTF8, "text/xml");

                    // The body is read whatever the HTTP status is; a reply without the result
                    // element leads to an empty or failed parse below.
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string result = await (responseData.Content.ReadAsStringAsync());
                        string webResult = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // ReadToFollowing moves to the result element and ReadInnerXml
                                // returns its content, the encrypted text. Uppercasing the
                                // decrypted text is why every tag name below is matched in
                                // uppercase.
                                reader.ReadToFollowing("SITE_MST_STOCK_WISE_MOBILEResult");
                                string benefits = reader.ReadInnerXml();
                                webResult = commonCls.DecryptString(benefits).ToUpper();
                            }
                        }
                        catch (Exception ex111) {
                            // Only an exception whose message has this text ends the call here.
                            // Any other parse or decrypt exception is swallowed, webResult stays
                            // "", and the check below returns -11 with "No Record Found!!".
                            if (ex111.Message.Contains("task cancelled")) {
                                WebResponse = "Server was not connected!!";
                                return -1;
                            }
                        }
                        // After uppercasing, "<NEWDATASET />" is an empty dataset, so it is
                        // treated like an empty reply.
                        if (webResult != null && !webResult.Equals("") && !webResult.Equals("<NEWDATASET />"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new System.IO.StringReader(webResult)));
                            XmlNodeList newdatasetNods = doc.GetElementsByTagName("NEWDATASET");
                            if (newdatasetNods.Count > 0)
                            {
                                foreach (XmlNode resultNod in newdatasetNods)
                                {
                                    XmlNodeList tableNods = ((XmlElement)resultNod).GetElementsByTagName("TABLE");
                                    if (tableNods.Count >= 0)
                                    {
                                        // Each TABLE row overwrites Sitecode_ and Sitename_, so
                                        // with several rows the last row that has a value wins,
                                        // and a row without the element leaves the earlier value
                                        // in place.
                                        foreach (XmlNode tableNode in tableNods)
                                        {
                                            if (commonCls.HasElement(tableNode, "SITE_CODE"))
                                            {
                                                Sitecode_ = ((XmlElement)tableNode).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                // The method runs inside Task.Run, so the alert is
                                                // sent to the main thread; awaiting it holds the
                                                // worker until that alert task completes.
                                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Alert", "Unable to fetch SiteCode", "OK"));
                                            }
                                            if (commonCls.HasElement(tableNode, "SITE_NAME"))
                                            {
                                                Sitename_ = ((XmlElement)tableNode).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Alert", "Unable to fetch SiteName", "OK"));
                                            }
                                        }

                                        // Success once a site code and name have been read.
                                        if (Sitecode_ != "" && Sitename_ != "")
                                        {
                                            // This returns after the first NEWDATASET whose rows
                                            // gave both values, so later datasets are not read.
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
                // Reached only when the table loop finished without returning, that is when no
                // site code or name was read.
                if (Sitecode_ != "" && Sitename_ != "") {
                    WebCallstat = 0;
                    return 0;
                }
                WebCallstat = -1;
                return -1;
            }
            catch (Exception) {
                WebCallstat = -999;
                return -999;
            }
        }

        /// <summary>
        /// Checks the age on every text change and only warns; the text is neither rejected nor
        /// cleared. For example "116" gives 116 &gt; 115 and "0" gives 0 &lt;= 0, and both show the
        /// toast, while "abc" makes Convert.ToInt32 throw a FormatException that is swallowed with
        /// no toast.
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
        /// Any selected item other than "Male" is stored as "F"; a cleared picker (index -1) leaves
        /// Vi_Gender unchanged.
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
        private void VRRelationChange(object sender, EventArgs e)
        {
            try
            {
                if (Pick_relationVIR.SelectedIndex >= 0)
                {
                    // The relation is stored as the picker item's text.
                    Vi_Relation = Pick_relationVIR.SelectedItem.ToString();
                }
            }
            catch (Exception)
            {
            }
        }
        private void VRTimeChange(object sender, TimePicker e)
        {
        }

        private void VRDatechange(object sender, DateChangedEventArgs e)
        {
            try
            {
                // In a custom format "/" stands for the culture's date separator, so on a culture
                // that uses "-" the result would be dd-MM-yyyy; the Replace turns it back into
                // slashes.
                Vi_Date = e.NewDate.ToString("dd/MM/yyyy").Replace("-", "/");
                dateFormatFlag = true;
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Keeps the two switches exclusive. Turning the other switch off raises its Toggled
        /// handler with false, which hides the list layout and empties its rows.
        /// </summary>
        private void VisitReq_switch_Toggle(object sender, ToggledEventArgs e)
        {
            if (e.Value) {
                VisitorReq_layout.IsVisible = true;
                VisitorViewReq_layout.IsVisible = false;
                if (ViewReq_switch.IsToggled) {
                    ViewReq_switch.IsToggled = false;
                }
            }
            else {
                VisitorReq_layout.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the request list and fetches the employee's requests on a worker thread, with a
        /// spinner while it waits. Rows are bound only when WebCallstat is 0; otherwise WebResponse
        /// is shown as a toast.
        /// </summary>
        private async void ViewReq_switch_Toggle(object sender, ToggledEventArgs e)
        {
            try {
                if (e.Value)
                {
                    VisitorViewReq_layout.IsVisible = true;
                    VisitorReq_layout.IsVisible = false;
                    if (VisitReq_switch.IsToggled) {
                        VisitReq_switch.IsToggled = false;
                    }
                    // Here the stored code is used as is, without uppercasing, and the helper's
                    // result replaces it whenever there is a hyphen; a null result skips the fetch
                    // entirely.
                    string Epcode = Settings.EMPCODE;
                    if (Epcode.Contains("-")) {
                        Epcode = commonCls.BforeHyphen(Epcode, "-");
                    }

                    if (Epcode != null) {
                        waitCycleVisitorReq.IsVisible = true;
                        waitCycleVisitorReq.IsRunning = true;
                        VisitorviewReqlistView.IsVisible = false;
                        // A new list is made before each fetch so rows from an earlier toggle are
                        // not shown twice.
                        visitorviewReq_list = new List<VisitorViewRequest_Model>();

                        // The handler resumes on the UI thread after the await, which is where the
                        // controls below are updated and WebCallstat is read.
                        await Task.Run(() => CallViewVisitorReq(commonCls.GetServiceLink(), Epcode, "MOB"));
                        if (WebCallstat == 0)
                        {
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                            VisitorviewReqlistView.IsVisible = true;
                            ObservableCollection<VisitorViewRequest_Model> item1 = new ObservableCollection<VisitorViewRequest_Model>();
                            // The rows are copied into an ObservableCollection that becomes the
                            // list view's BindingContext.
                            var copy1 = visitorviewReq_list.ToArray();
                            for (int j = 0; j < visitorviewReq_list.Count; j++)
                            {
                                item1.Add(copy1[j]);
                            }
                            VisitorviewReqlistView.BindingContext = item1;
                        }
                        else
                        {
                            // On failure the spinner is hidden but the list view stays hidden.
                            XFToast.ShortMessage(WebResponse);
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                        }
                    }
                }
                else {
                    // Turning the list off drops the fetched rows; the next turn on fetches them
                    // again.
                    if (visitorviewReq_list.Count != 0) {
                        visitorviewReq_list.Clear();
                    }
                    VisitorViewReq_layout.IsVisible = false;
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Posts the employee code to VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE and turns each TABLE
        /// row of the decrypted reply into a VisitorViewRequest_Model added to visitorviewReq_list.
        /// It returns 0 when at least one row was added, -1 when none was or the reply was blank,
        /// -11 when there is no NEWDATASET element, -99 on cancellation, and -999 with the
        /// exception text on any exception. It mirrors each status in WebCallstat.
        /// </summary>
        private async Task<int> CallViewVisitorReq(string srvcURL, string epcode, string callfrm)
        {
            try
            {

                string XML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                XML += "<NewDataSet>";
                XML += "<Table>";
                XML += "<EMP_CODE>";
                XML += epcode;
                XML += "</EMP_CODE>";
                XML += "<CALL_FROM>";
                XML += callfrm;
                XML += "</CALL_FROM>";
                // Here DEVICE_ID is sent empty inside the encrypted dataset and not as an element
                // of the envelope.
                XML += "<DEVICE_ID>";
                XML = XML + "";
                XML += "</DEVICE_ID>";
                XML += "</Table>";
                XML += "</NewDataSet>";


                string soapenvelope = (
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\""
                    + commonCls.GetNamespace() + "\">"
                    + "<soapenv:Header/>"
                    + "<soapenv:Body>"
                    + "<tem:VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE>"
                    + "<tem:DATA>"
                    + commonCls.EncryptString(XML)
                   + "</tem:DATA>"
                   + "</tem:VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE>"
                     + "</soapenv:Body>"
                      + "</soapenv:Envelope>");

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE\"");
                    HttpContent content = new StringContent(soapenvelope, Encoding.UTF8, "text/xml");

                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string result = await (responseData.Content.ReadAsStringAsync());
                        string webResult = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // As in GetSiteInfo, the result element holds encrypted text, and
                                // it is uppercased after decryption.
                                reader.ReadToFollowing("VISITOR_REQUEST_STATUS_FILL_GRID_MOBILEResult");
                                string benefits = reader.ReadInnerXml();
                                webResult = commonCls.DecryptString(benefits).ToUpper();
                            }
                        }
                        catch (Exception ex111)
                        {
                            // A message with this text gives -99. Any other exception is swallowed
                            // and webResult stays "", so the dataset branch is skipped and the
                            // count check after the using returns -1 with "Blank Response".
                            if (ex111.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }
                        if (!webResult.Equals("") && webResult != null)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new System.IO.StringReader(webResult)));
                            XmlNodeList newdatasetNods = doc.GetElementsByTagName("NEWDATASET");
                            if (newdatasetNods.Count > 0)
                            {
                                foreach (XmlNode resultNod in newdatasetNods)
                                {
                                    XmlNodeList tableNods = ((XmlElement)resultNod).GetElementsByTagName("TABLE");
                                    if (tableNods.Count >= 0)
                                    {
                                        // Each TABLE row becomes one model, and every missing
                                        // element is shown as "--".
                                        foreach (XmlNode tableNode in tableNods)
                                        {
                                            string vi_groupno;
                                            if (commonCls.HasElement(tableNode, "GROUPNO"))
                                            {
                                                vi_groupno = ((XmlElement)tableNode).GetElementsByTagName("GROUPNO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_groupno = "--";
                                            }

                                            string vi_expCheckIndate;
                                            if (commonCls.HasElement(tableNode, "EXPECTEDDATE"))
                                            {
                                                vi_expCheckIndate = ((XmlElement)tableNode).GetElementsByTagName("EXPECTEDDATE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_expCheckIndate = "--";
                                            }

                                            string vi_dueDays;
                                            if (commonCls.HasElement(tableNode, "DURATION"))
                                            {
                                                vi_dueDays = ((XmlElement)tableNode).GetElementsByTagName("DURATION")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_dueDays = "--";
                                            }

                                            string vi_visitorName;
                                            if (commonCls.HasElement(tableNode, "VISITORNAME"))
                                            {
                                                vi_visitorName = ((XmlElement)tableNode).GetElementsByTagName("VISITORNAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_visitorName = "--";
                                            }

                                            // VisitorNo is a field, not a local, so it is
                                            // overwritten for each row.
                                            if (commonCls.HasElement(tableNode, "VISITORNO"))
                                            {
                                                VisitorNo = ((XmlElement)tableNode).GetElementsByTagName("VISITORNO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                VisitorNo = "--";
                                            }

                                            string vi_mobileNo;
                                            if (commonCls.HasElement(tableNode, "MOBILENO"))
                                            {
                                                vi_mobileNo = ((XmlElement)tableNode).GetElementsByTagName("MOBILENO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_mobileNo = "--";
                                            }
                                            if (commonCls.HasElement(tableNode, "MOBILENO"))
                                            {
                                                vi_mobileNo = ((XmlElement)tableNode).GetElementsByTagName("MOBILENO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_mobileNo = "--";
                                            }

                                            string vi_vehicleNo;
                                            if (commonCls.HasElement(tableNode, "VEHICLENO"))
                                            {
                                                vi_vehicleNo = ((XmlElement)tableNode).GetElementsByTagName("VEHICLENO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_vehicleNo = "--";
                                            }

                                            string vi_status;
                                            if (commonCls.HasElement(tableNode, "STATUS"))
                                            {
                                                vi_status = ((XmlElement)tableNode).GetElementsByTagName("STATUS")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                vi_status = "--";
                                            }

                                            string vi_RequestDate;
                                            // REQUESTDATE is read by position as yyyy-MM-dd:
                                            // characters 0–3 are the year, 5–6 the month and 8–9
                                            // the day, rearranged into dd/MM/yyyy. A value shorter
                                            // than ten characters makes Substring throw, which the
                                            // outer catch turns into -999; rows already added stay
                                            // in the list but are not shown because WebCallstat is
                                            // not 0.
                                            if (commonCls.HasElement(tableNode, "REQUESTDATE"))
                                            {
                                                vi_RequestDate = ((XmlElement)tableNode).GetElementsByTagName("REQUESTDATE")[0].InnerText.Trim();
                                                day = vi_RequestDate.Substring(8, 2);
                                                month = vi_RequestDate.Substring(5, 2);
                                                year = vi_RequestDate.Substring(0, 4);
                                                vi_RequestDate = day + "/" + month + "/" + year;
                                            }
                                            else
                                            {
                                                vi_RequestDate = "--";
                                            }

                                            string RequestDelete;
                                            if (commonCls.HasElement(tableNode, "REQUESTDELETE"))
                                            {
                                                RequestDelete = ((XmlElement)tableNode).GetElementsByTagName("REQUESTDELETE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                RequestDelete = "--";
                                            }
                                            // Fields that were read and fields set to "--" both go
                                            // into the model as strings; no value is parsed or
                                            // checked apart from the request date.
                                            visitorviewReq_list.Add(new VisitorViewRequest_Model()
                                            {
                                                Visitor_Name = vi_visitorName,
                                                Visitor_Group = vi_groupno,
                                                Visitor_Duration = vi_dueDays,
                                                Visitor_Number = VisitorNo,
                                                Visitor_MobileNo = vi_mobileNo,
                                                Visitor_VehicleNo = vi_vehicleNo,
                                                Visitor_ExpectedDate = vi_expCheckIndate,
                                                Visitor_RequestedDate = vi_RequestDate,
                                                Visitor_Status = vi_status,
                                                Visitor_RequestDelete = RequestDelete
                                            });
                                        }
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid response from Server.";
                                        WebCallstat = -99;
                                        return -99;
                                    }
                                }
                                // The check runs after every dataset has been read: at least one
                                // row gives 0, and none gives -1 with "No Record Found".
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
                    // Reached only when webResult was empty, so the list normally has no rows here
                    // and the result is -1.
                    if (visitorviewReq_list.Count > 0)
                    {
                        WebCallstat = 0;
                        return 0;
                    }
                    else {
                        WebCallstat = -1;
                        WebResponse = "Blank Response";
                        return -1;
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any exception outside the inner parse, including an error raised by PostAsync,
                // ends here, and its message becomes the toast shown by the view handler.
                WebCallstat = -999;
                WebResponse = ex1.Message;
                return -999;
            }
        }
    }
}
