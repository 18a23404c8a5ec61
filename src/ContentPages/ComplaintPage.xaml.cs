/*
 * Lets an employee file complaints or feedback and browse, filter and acknowledge earlier
 * complaints, on one page with an add panel and a view panel that two switches toggle. Every
 * server exchange follows one pattern: a small NewDataSet/Table XML parameter is encrypted through
 * Commons, wrapped in a SOAP envelope and posted with HttpClient, and the named Result element of
 * the reply is decrypted and parsed row by row. The request methods run inside Task.Run and report
 * through the shared WebCallstat and WebResponse fields and through lists they append to, which
 * the UI handlers read after awaiting them. A site lookup starts at construction and stores the
 * static sitecode that every later request sends. Picker indices map to codes through parallel
 * lists: index 0 of the service group and call category pickers counts as no choice, and an "ALL"
 * entry heads the filter name list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.ContentPages;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplaintPage : ContentPage
    {
        /// <summary>
        /// The site lookup started here is not awaited, so the page can show and handle input
        /// before sitecode is set, and requests made in that window send whatever sitecode then
        /// holds.
        /// </summary>
        public ComplaintPage ()
		{
			InitializeComponent ();
            Title = "Complaint";

            // This index is set before the handlers below are attached, so OnCompCategoryChanged
            // does not run for it and complaintCategory keeps its field default "C", which matches
            // index 0.
            Pick_Category.SelectedIndex = 0;

            // Refresh reaches a page only through this static reference, so it acts on the most
            // recently constructed ComplaintPage.
            complaintPageObj = this;

            // InitSiteInfo is async void: the call returns at its first await and the rest of the
            // constructor runs while the lookup is still in progress.
            InitSiteInfo();

            //Event Handler for Event change.....................................
            ServiceGroupPicker.SelectedIndexChanged += OnServiceGroupChanged;
            CallCategoryPicker.SelectedIndexChanged += OnCallCategoryChanged;
            Pick_Category.SelectedIndexChanged += OnCompCategoryChanged;
            // Both filter pickers reload the complaint list when they change, but each handler
            // returns early when its own picker is reset to -1, which is how Clear and
            // OnReload_Tapped reset them without starting a load.
            Pick_CallCategory.SelectedIndexChanged += OnCallCatFilterChanged;
            Pick_Status.SelectedIndexChanged += OnStatusFilterChanged;

            // Puts "ALL" at index 0 of the filter names; ViewComplaint_Switch_Toggle rebuilds the
            // list the same way, and the filter handlers subtract one from the picked index to
            // skip this entry.
            CallCategoryFilterList.Add("ALL");

            // The add panel starts hidden and is shown only after AddComplain_Switch_Toggle has
            // loaded the service groups.
            AddComplain_Layout.IsVisible = false;
        }

        //--------Local Fields------------------------
        public static string sitecode = "";
        /// <summary>
        /// CompNo, Remarks and Ack_Status, like sitecode above, are static, so one copy is shared
        /// by every instance and is reachable by class name; OnAck_Tapped fills them from the
        /// tapped row before opening the acknowledgement popup.
        /// </summary>
        public static string CompNo="";
        public static string Remarks="";
        public static string Ack_Status="";
        // To refresh complaint list from static source
        static ComplaintPage complaintPageObj;
        /// <summary>
        /// Receives the rows parsed by CallViewComplaints, which only appends; every caller assigns
        /// a new list right before the request, and the field stays null until the first load.
        /// </summary>
        List<ComplaintDetails> ComplaintList;
        /// <summary>
        /// ServiceCodeList and ServiceGrpList are parallel: the group shown at picker index i has
        /// its code at ServiceCodeList index i, because PopulateSrvcGrpAsync appends one entry to
        /// each per response row.
        /// </summary>
        List<string> ServiceCodeList = new List<string>();
        List<string> ServiceGrpList = new List<string>();
        /// <summary>
        /// Same pairing as the service lists: the call category shown at index i has its code at
        /// CallCategoryCodeList index i, both filled row by row in GetCallCategory.
        /// </summary>
        List<string> CallCategoryCodeList = new List<string>();
        List<string> CallCategoryList = new List<string>();
        /// <summary>
        /// Unlike the other pairs these are offset by one: the name list starts with "ALL" and the
        /// code list has no entry for it, so name index i pairs with code index i - 1.
        /// </summary>
        List<string> CallCategoryFilterCodeList = new List<string>();
        List<string> CallCategoryFilterList = new List<string>();
        Commons commonCls = new Commons();
        /// <summary>
        /// Blocks a second submission while one is in flight; ButtonAddComplaint_Clicked sets it
        /// before validating and resets it on each validation failure and after the request.
        /// </summary>
        bool AddFlag=false;
        /// <summary>
        /// Result code of the last finished request: 0 for success, -11 for an empty reply, -99 and
        /// -999 for format or transport failures, and -1 from GetSiteInfo when no site code was
        /// found. All requests share it, so a handler reads whatever the latest call wrote;
        /// WebResponse holds the matching message for toasts.
        /// </summary>
        int WebCallstat = -1;
        string WebResponse = "";
        string sitename = "";
        /// <summary>
        /// "C" for complaint and "F" for feedback, set by OnCompCategoryChanged. It is sent as
        /// CATEGORY both when call categories are loaded and when saving, and AddComplaint includes
        /// CTG_CODE only when it is "C".
        /// </summary>
        string complaintCategory = "C";
        /// <summary>
        /// Category code sent as CONDI1 when complaints are loaded; an empty value means no
        /// category filter.
        /// </summary>
        string callCatCodeFilter = "";
        /// <summary>
        /// srvc_code through call_cat_desc are scratch values that the parsers overwrite for each
        /// XML row; only the lists they are appended to keep the data after a request.
        /// </summary>
        string srvc_code = "";
        string srvc_desc = "";
        string call_cat_code = "";
        string call_cat_desc = "";
        /// <summary>
        /// serviceCode and CallCategoryCode hold the codes of the current picker choices and are
        /// what ButtonAddComplaint_Clicked submits.
        /// </summary>
        string serviceCode = "";
        string CallCategoryCode = "";
        /// <summary>
        /// Employee code with any hyphen suffix removed; InitSiteInfo sets it only when a
        /// connection is available, and it is used when saving. The list handlers derive their own
        /// copy from Settings.EMPCODE each time.
        /// </summary>
        string epcode = "";
        string complaintRemarks = "";
        /// <summary>
        /// Set true when a filter handler stops early on a picker reset to -1, and false when it
        /// goes on to load.
        /// </summary>
        Boolean fromReloadFlag = false;
        /// <summary>
        /// Status filter sent as CONDI: either "ALL" or one of the single-letter codes that the
        /// handlers map from Pick_Status indices 1 to 3.
        /// </summary>
        string Status="ALL";

        //----------------------------------------
        private async void InitSiteInfo()
        {
            try
            {
                // Without a connection no request is made, sitecode keeps its current value, and
                // only a toast is shown.
                if (commonCls.IsNetworkAvailable())
                {
                    epcode = Settings.EMPCODE;

                    //To strip the suffix from hyphenated employee codes
                    if (epcode.Contains("-"))
                    {
                        // If BforeHyphen returns null or an empty string, the full code from
                        // Settings is kept.
                        string epCode = commonCls.BforeHyphen(epcode, "-");
                        if (epCode != null && !epCode.Equals(""))
                        {
                            epcode = epCode;
                        }
                    }

                    // Task.Run unwraps the Task<int> returned by the async lambda, so this await
                    // lasts until GetSiteInfo has finished and WebCallstat is final; the returned
                    // value itself is ignored.
                    await Task.Run(() => GetSiteInfo(commonCls.GetServiceLink(), epcode, "MOB"));

                    // Success needs no UI work here: the result lives in the static sitecode that
                    // later requests send.
                    if (WebCallstat == 0)
                    {
                        
                    }
                    else
                    {
                        XFToast.ShortMessage(WebResponse);
                    }
                }
                else
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
                // The connection is checked again after the request, so a toast also appears when
                // the connection dropped while the lookup ran.
                if (!commonCls.IsNetworkAvailable())
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
            }
            catch (Exception ex)
            {
                // Any exception ends as a toast of its message with "Err" appended.
                XFToast.ShortMessage(ex.Message + "Err");
            }
        }

        //----------------------------API Call Implementation for getting siteinfo from EMPCODE--------------------------//
        private async Task<int> GetSiteInfo(string srvcURL, string epcode, string callfrm)
        {
            try
            {
                // The parameter is a NewDataSet holding one Table row with EMP_CODE and CALL_FROM;
                // the whole string, XML declaration included, is encrypted before it is placed in
                // tem:DATA.
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

                ///PARAMETER
                xmlParam += "<NewDataSet>";
                xmlParam += "<Table>";

                xmlParam += "<EMP_CODE>";
                xmlParam += epcode;
                xmlParam += "</EMP_CODE>";
                xmlParam += "<CALL_FROM>";
                xmlParam += callfrm;
                xmlParam += "</CALL_FROM>";

                xmlParam += "</Table>";
                xmlParam += "</NewDataSet>";


                ///REQUEST
                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:SITE_MST_STOCK_WISE_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:SITE_MST_STOCK_WISE_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                // Each request uses a new HttpClient with a 200-second timeout; here a timeout
                // surfaces as an exception from PostAsync, which the outer catch turns into -999.
                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction header is the service's action prefix followed by the
                    // operation name, inside double quotes as SOAP 1.1 expects.
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SITE_MST_STOCK_WISE_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string resultSiteVal = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                // ReadToFollowing moves to the first element with this name, and
                                // ReadInnerXml returns its content as a string, which is the
                                // encrypted payload.
                                reader.ReadToFollowing("SITE_MST_STOCK_WISE_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                // The decrypted text is upper-cased whole, tag names and values
                                // alike, so the parsing below looks for NEWDATASET, TABLE,
                                // SITE_CODE and SITE_NAME, and sitecode and sitename come out in
                                // upper case.
                                resultSiteVal = commonCls.DecryptString(myResp).ToUpper();
                            }
                        }
                        catch (Exception exx)
                        {
                            // Only an exception whose message contains "task cancelled" ends the
                            // method here; any other failure while reading or decrypting leaves
                            // resultSiteVal empty, which the next check reports as "No Record
                            // Found!!" with -11.
                            if (exx.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                return -1;
                            }
                        }

                        // An empty dataset, which reads "<NEWDATASET />" after upper-casing,
                        // counts as no record, the same as an empty string.
                        if (resultSiteVal != null && !resultSiteVal.Equals("") && !resultSiteVal.Equals("<NEWDATASET />"))
                        {
                            XmlDocument results = new XmlDocument();
                            results.Load(XmlReader.Create(new StringReader(resultSiteVal)));

                            XmlNodeList resultList = results.GetElementsByTagName("NEWDATASET");
                            if (resultList.Count > 0)
                            {
                                foreach (XmlElement xfeed in resultList)
                                {
                                    XmlNodeList siteResult = xfeed.GetElementsByTagName("TABLE");
                                    if (siteResult.Count >= 0)
                                    {
                                        // Each TABLE row overwrites sitecode and sitename, so with
                                        // several rows the last one wins, and a row missing an
                                        // element sets that value to an empty string.
                                        foreach (XmlNode xnode in siteResult)
                                        {
                                            if (commonCls.HasElement(xnode, "SITE_CODE"))
                                                sitecode = ((XmlElement)xnode).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
                                            else
                                                sitecode = "";

                                            if (commonCls.HasElement(xnode, "SITE_NAME"))
                                                sitename = ((XmlElement)xnode).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
                                            else
                                                sitename = "";
                                        }
                                        // An empty sitecode after the rows moves on to the next
                                        // NEWDATASET element; the first dataset that leaves a
                                        // non-empty code ends the method with 0.
                                        if (sitecode.Equals(""))
                                            continue;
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


                // Reached once every dataset has been read without yielding a site code; -1 is
                // returned without setting a message.
                if (!sitecode.Equals(""))
                {
                    WebCallstat = 0;
                    return 0;
                }
                else
                {
                    WebCallstat = -1;
                    return -1;
                }
            }
            catch (Exception)
            {
                // Any other exception, a request timeout included, gives -999 without setting a
                // message.
                WebCallstat = -999;
                return -999;
            }
        }

        private void OnCompCategoryChanged(object sender, EventArgs e)
        {
            // Index 0 means complaint and index 1 feedback; only complaints show the call category
            // picker. Resetting the service group to index 0 raises OnServiceGroupChanged when the
            // group actually changes, and its index-0 branch empties the call category picker, so
            // no category loaded for the other type stays selectable.
            if (Pick_Category.SelectedIndex == 0)
            {
                complaintCategory = "C";
                CallCategoryLabel.IsVisible = true;
                CallCategoryPicker.IsVisible = true;
                ServiceGroupPicker.SelectedIndex = 0;
                ComplaintLabel.Text = "Complaint Details*";                
            }
            else if (Pick_Category.SelectedIndex == 1)
            {
                complaintCategory = "F";
                CallCategoryLabel.IsVisible = false;
                CallCategoryPicker.IsVisible = false;
                ServiceGroupPicker.SelectedIndex = 0;
                ComplaintLabel.Text = "Feedback Details*";
            }
        }

        //Function to load service description according to selected service code
        private async void OnServiceGroupChanged(object sender, EventArgs e)
        {
            try
            {
                // Index 0 counts as no group: the call category picker is emptied and no request
                // is made.
                if (ServiceGroupPicker.SelectedIndex > 0)
                {
                    int pickIdx = ServiceGroupPicker.SelectedIndex;
                    // The code sits at the same index in the parallel list; for example, picking
                    // the third group (index 2) takes ServiceCodeList[2].
                    serviceCode = ServiceCodeList.ElementAt(pickIdx);

                    // New lists are created, not cleared ones, so a response that fails partway
                    // never leaves an earlier picker source half changed. The picker is emptied
                    // meanwhile, so a failed load leaves no category of the previous group to send.
                    CallCategoryList = new List<string>();
                    CallCategoryCodeList = new List<string>();
                    CallCategoryPicker.ItemsSource = null;

                    // complaintCategory and the static sitecode are sent along with the group
                    // code, so the categories offered depend on complaint versus feedback and on
                    // the site.
                    await Task.Run(() => GetCallCategory(commonCls.GetServiceLink(), sitecode, complaintCategory, serviceCode, "MOB"));

                    if (WebCallstat == 0)
                    {
                        // The picker is bound only after GetCallCategory has filled the new lists,
                        // and index 0 is selected, which OnCallCategoryChanged and the add
                        // validation treat as no category chosen.
                        CallCategoryPicker.ItemsSource = CallCategoryList;
                        CallCategoryPicker.SelectedIndex = 0;
                    }
                    else
                    {
                        // On failure the picker stays empty from the step above and only the toast
                        // reports it.
                        XFToast.ShortMessage(WebResponse);
                    }
                }
                else
                {
                    CallCategoryPicker.ItemsSource = null;
                    CallCategoryPicker.SelectedIndex = -1;
                }
            }
            catch (Exception)
            {
            }
        }


        private void OnCallCategoryChanged(object sender, EventArgs e)
        {
            try
            {
                // Index 0 and -1 leave CallCategoryCode unchanged; any other index reads the code
                // at the same position in CallCategoryCodeList.
                if (CallCategoryPicker.SelectedIndex > 0)
                {
                    int pickIdx = CallCategoryPicker.SelectedIndex;
                    CallCategoryCode = CallCategoryCodeList.ElementAt(pickIdx);
                }
            }
            catch (Exception)
            {
            }
        }


        private async void OnCallCatFilterChanged(object sender, EventArgs e)
        {
            try
            {
                //To get Complaint Status
                if (Pick_Status.SelectedIndex != -1 && Pick_Status.SelectedIndex != 0)
                {
                    // Status indices map to codes as 1 to "P", 2 to "A" and 3 to "Y", and index 0
                    // or no selection means "ALL". OnStatusFilterChanged and
                    // ViewComplaint_Switch_Toggle repeat this mapping, so the three must change
                    // together.
                    if (Pick_Status.SelectedIndex == 1)
                    {
                        Status = "P";
                    }
                    else if (Pick_Status.SelectedIndex == 2)
                    {
                        Status = "A";
                    }
                    else if (Pick_Status.SelectedIndex == 3)
                    {
                        Status = "Y";
                    }
                }
                else
                {
                    Status = "ALL";
                }

                int pickIdx = Pick_CallCategory.SelectedIndex;
                // A category picker reset to -1 stops here with fromReloadFlag set, so clearing
                // the pickers never starts a load from this handler.
                if (pickIdx != -1)
                {
                    fromReloadFlag = false;
                    if (Pick_CallCategory.SelectedItem.ToString().ToUpper() != "ALL")
                    {
                        // Worked example: with filter names ["ALL", X, Y] and codes [x, y],
                        // picking Y at index 2 reads code index 1, which is y.
                        callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(pickIdx - 1);
                    }
                    else
                    {
                        callCatCodeFilter = "";
                    }
                }
                else
                {
                    fromReloadFlag = true;
                    return;
                }

                // The employee code is re-read from Settings and stripped here instead of taken
                // from the epcode field, so this load does not depend on InitSiteInfo having run
                // with a connection.
                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string epCode = commonCls.BforeHyphen(Epcode, "-");
                    if (epCode != null && !epCode.Equals(""))
                    {
                        Epcode = epCode;
                    }
                }

                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;

                    ViewComplaintListView.IsVisible = false;

                    // CallViewComplaints only appends, so the list is replaced before each load to
                    // avoid mixing in rows from the previous one.
                    ComplaintList = new List<ComplaintDetails>();

                    // The complaint number is sent empty, so filtering by category or status
                    // ignores any number typed in Edt_ComplaintNo.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, "", Status, callCatCodeFilter, sitecode, "MOB"));
                }

                // The list view was hidden before the request and is shown again only on success;
                // on failure it stays hidden and a toast shows WebResponse.
                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;

                    ViewComplaintListView.IsVisible = true;

                    // The rows are copied into a new ObservableCollection that becomes the list
                    // view's binding context, so later changes to ComplaintList do not reach what
                    // is shown.
                    ObservableCollection<ComplaintDetails> myList = new ObservableCollection<ComplaintDetails>();
                    var myData = ComplaintList.ToArray();
                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        myList.Add(myData[i]);
                    }

                    ViewComplaintListView.BindingContext = myList;

                }
                else
                {
                    XFToast.ShortMessage(WebResponse);

                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }

                // fromReloadFlag was set false above once a category was picked, so a filtered
                // load clears the typed complaint number that this load did not use.
                if (!fromReloadFlag)
                {
                    Edt_ComplaintNo.Text = "";
                }
            }
            catch (Exception)
            {
            }

        }

       
        private async void OnStatusFilterChanged(object sender, EventArgs e)
        {
            try
            {
                //To get Complaint Status
                if (Pick_Status.SelectedIndex != -1)
                {
                    // A real status choice clears the flag and goes on to load; index 0 is handled
                    // by its own check, and the chain below covers indices 1 to 3.
                    fromReloadFlag = false;
                    if (Pick_Status.SelectedIndex == 0)
                    {
                        Status = "ALL";
                    }
                    if (Pick_Status.SelectedIndex == 1)
                    {
                        Status = "P";
                    }
                    else if (Pick_Status.SelectedIndex == 2)
                    {
                        Status = "A";
                    }
                    else if (Pick_Status.SelectedIndex == 3)
                    {
                        Status = "Y";
                    }
                }
                else
                {
                    // A status picker reset to -1 returns before any load, leaving the flag set
                    // and the typed complaint number untouched.
                    fromReloadFlag = true;
                    return;
                }


                // Uses the same n - 1 offset between filter names and codes that
                // OnCallCatFilterChanged uses. With -1, no category filter is sent.
                int pickIdx = Pick_CallCategory.SelectedIndex;
                if (pickIdx != -1)
                {
                    if (Pick_CallCategory.SelectedItem.ToString().ToUpper() != "ALL")
                    {
                        callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(pickIdx - 1);
                    }
                    else
                    {
                        callCatCodeFilter = "";
                    }
                }
                else
                {
                    callCatCodeFilter = "";
                }


                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string epCode = commonCls.BforeHyphen(Epcode, "-");
                    if (epCode != null && !epCode.Equals(""))
                    {
                        Epcode = epCode;
                    }
                }

                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;

                    ViewComplaintListView.IsVisible = false;

                    ComplaintList = new List<ComplaintDetails>();

                    // As in the category handler, the complaint number is sent empty along with
                    // the current status and category filters.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, "", Status, callCatCodeFilter, sitecode, "MOB"));
                }

                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;

                    ViewComplaintListView.IsVisible = true;

                    ObservableCollection<ComplaintDetails> myList = new ObservableCollection<ComplaintDetails>();
                    var myData = ComplaintList.ToArray();
                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        myList.Add(myData[i]);
                    }

                    ViewComplaintListView.BindingContext = myList;

                }
                else
                {
                    XFToast.ShortMessage(WebResponse);

                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }
                // After a real status choice the flag is false, so the typed number is cleared
                // because this load did not use it.
                if (!fromReloadFlag)
                {
                    Edt_ComplaintNo.Text = "";
                }
            }
            catch (Exception)
            {
            }
        }

        //----------------------------API Call Implementation for getting Call Category-------------------//
        private async Task<int> GetCallCategory(string srvcURL, string siteCode, string complaintCategory, string serviceCode, string callfrm)
        {
            try
            {
                // Sends SITE_CODE, CATEGORY, SRV_CODE and CALL_FROM in one Table row, encrypted
                // the same way as the other requests.
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

                ///PARAMETER
                xmlParam += "<NewDataSet>";
                xmlParam += "<Table>";

                xmlParam += "<SITE_CODE>";
                xmlParam += siteCode;
                xmlParam += "</SITE_CODE>";

                xmlParam += "<CATEGORY>";
                xmlParam += complaintCategory;
                xmlParam += "</CATEGORY>";

                xmlParam += "<SRV_CODE>";
                xmlParam += serviceCode;
                xmlParam += "</SRV_CODE>";

                xmlParam += "<CALL_FROM>";
                xmlParam += callfrm;
                xmlParam += "</CALL_FROM>";

                xmlParam += "</Table>";
                xmlParam += "</NewDataSet>";


                ///REQUEST
                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:FIND_CALL_CTG_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:FIND_CALL_CTG_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_CALL_CTG_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                reader.ReadToFollowing("FIND_CALL_CTG_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                // Unlike GetSiteInfo, the decrypted text keeps its case, so tags
                                // are matched as NewDataSet, Table, CTG_NAME and CTG_CODE.
                                result = commonCls.DecryptString(myResp);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception while reading or decrypting leaves result empty,
                            // which is reported below as "No Record Found.Pls Try again!!" with
                            // -11.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if (result != null && !result.Equals("") && !result.Equals("<NewDataSet />"))
                        {
                            XmlDocument results = new XmlDocument();
                            results.Load(XmlReader.Create(new StringReader(result)));

                            XmlNodeList resultList = results.GetElementsByTagName("NewDataSet");
                            if (resultList.Count > 0)
                            {
                                foreach (XmlElement xfeed in resultList)
                                {
                                    XmlNodeList netlist = xfeed.GetElementsByTagName("Table");
                                    if (netlist.Count >= 0)
                                    {
                                        foreach (XmlNode xnode in netlist)
                                        {
                                            // Both lists get exactly one entry per Table row, and
                                            // a missing element adds an empty string, so name and
                                            // code positions stay aligned for
                                            // OnCallCategoryChanged.
                                            if (commonCls.HasElement(xnode, "CTG_NAME"))
                                                call_cat_desc = ((XmlElement)xnode).GetElementsByTagName("CTG_NAME")[0].InnerText.Trim();
                                            else
                                                call_cat_desc = "";

                                            if (commonCls.HasElement(xnode, "CTG_CODE"))
                                                call_cat_code = ((XmlElement)xnode).GetElementsByTagName("CTG_CODE")[0].InnerText.Trim();
                                            else
                                                call_cat_code = "";

                                            CallCategoryList.Add(call_cat_desc);
                                            CallCategoryCodeList.Add(call_cat_code);
                                        }
                                        // Rows from every NewDataSet element are collected, and
                                        // success is reported only after all of them have been
                                        // read.
                                        continue;
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid format of response from Server.";
                                        WebCallstat = -999;
                                        return -999;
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
                            WebResponse = "No Record Found.Pls Try again!!";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
                // Reaching this point means the reply parsed into at least one dataset; the lists
                // now hold the rows that the caller binds to the picker.
                WebCallstat = 0;
                return 0;
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient reports a request timeout as TaskCanceledException; a message
                // containing "canceled" is replaced with a fixed connection message before it is
                // toasted.
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                // Other failures, malformed decrypted XML in XmlDocument.Load included, pass their
                // exception message on for the toast.
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }

       
        private async void AddComplain_Switch_Toggle(object sender, ToggledEventArgs e)
        {
            try
            {
                // Clear runs in both directions; it resets the filter pickers to -1, which their
                // handlers treat as a reset, so no list load starts from it.
                Clear();

                if (e.Value)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;

                    ViewComplain_Layout.IsVisible = false;

                    if (ViewComplaint_Switch.IsToggled)
                    {
                        // Turning the other switch off raises its Toggled handler, which clears
                        // the form and hides the view panel, so only one panel is shown at a time.
                        ViewComplaint_Switch.IsToggled = false;
                    }
                                     

                    // The new lists are filled by PopulateSrvcGrpAsync and bound only on success,
                    // so a failed load leaves the picker's earlier source in place.
                    ServiceCodeList = new List<string>();
                    ServiceGrpList = new List<string>();
                    await Task.Run(() => PopulateSrvcGrpAsync(commonCls.GetServiceLink(), sitecode, "MOB"));

                    if (WebCallstat == 0)
                    {
                        ServiceGroupPicker.ItemsSource = ServiceGrpList;

                        // Index 0 is selected, which OnServiceGroupChanged treats as no group, so
                        // no call categories are fetched until the user picks a group.
                        ServiceGroupPicker.SelectedIndex = 0;

                        // The add panel becomes visible only after groups have loaded; on failure
                        // it stays hidden and both a toast and an alert are shown.
                        AddComplain_Layout.IsVisible = true;

                        waitComplaint.IsVisible = false;
                        waitComplaint.IsEnabled = false;
                        waitComplaint.IsRunning = false;
                    }
                    else
                    {
                        XFToast.ShortMessage(WebResponse);
                        await DisplayAlert("Alert", "Error fetching service group", "OK");

                        waitComplaint.IsVisible = false;
                        waitComplaint.IsEnabled = false;
                        waitComplaint.IsRunning = false;
                    }
                }
                else
                {
                    AddComplain_Layout.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void ViewComplaint_Switch_Toggle(object sender, ToggledEventArgs e)
        {
            try
            {
                Clear();

                if (e.Value)
                {
                    ViewComplain_Layout.IsVisible = true;
                    AddComplain_Layout.IsVisible = false;

                    if (AddComplain_Switch.IsToggled)
                    {
                        AddComplain_Switch.IsToggled = false;
                    }

                    //Populate Call Category Dropdown List...................
                    string Epcode = Settings.EMPCODE;
                    if (Epcode.Contains("-"))
                    {
                        string epCode = commonCls.BforeHyphen(Epcode, "-");
                        if (epCode != null && !epCode.Equals(""))
                        {
                            Epcode = epCode;
                        }
                    }
                    if (Epcode != null)
                    {
                        waitComplaint.IsVisible = true;
                        waitComplaint.IsEnabled = true;
                        waitComplaint.IsRunning = true;

                        ViewComplaintListView.IsVisible = false;
                        
                        // Filter names are appended after the "ALL" entry put first in fresh
                        // lists. That entry is the reason for the one-step offset used by the
                        // filter handlers.
                        CallCategoryFilterCodeList = new List<string>();
                        CallCategoryFilterList = new List<string>();
                        CallCategoryFilterList.Add("ALL");
                        await Task.Run(() => GetCallCategoryFilter(commonCls.GetServiceLink(), Epcode, "MOB"));
                        // A failed category load does not stop the complaint load below; the
                        // picker keeps its previous source, and only a toast reports the failure,
                        // using WebResponse when it has text and a fixed message otherwise.
                        if (WebCallstat == 0)
                        {
                           Pick_CallCategory.ItemsSource = CallCategoryFilterList;                           
                        }
                        else if (WebCallstat == -11)
                        {
                            XFToast.ShortMessage(WebResponse);
                        }
                        else if (!WebResponse.Equals(""))
                        {
                             XFToast.ShortMessage(WebResponse); 
                        }
                        else
                        {
                            XFToast.ShortMessage("Error while fetching call categories!");
                        }

                        ///To get Complaint Status
                        if (Pick_Status.SelectedIndex != -1 && Pick_Status.SelectedIndex!=0)
                        {
                            if (Pick_Status.SelectedIndex == 1)
                            {
                                Status = "P";
                            }                          
                            else if (Pick_Status.SelectedIndex == 2)
                            {
                                Status = "A";
                            }
                            else if (Pick_Status.SelectedIndex == 3)
                            {
                                Status = "Y";
                            }
                        }
                        else
                        {
                            Status = "ALL";
                        }
                        // Clear ran at the top, so unless a handler changed these controls during
                        // the await above, these reads give "ALL", no category filter and no
                        // complaint number.
                        int pickIdx = Pick_CallCategory.SelectedIndex;
                        if (pickIdx != -1 && (Pick_CallCategory.SelectedItem.ToString().ToUpper()!="ALL"))
                        {
                            // Same one-step offset as in the filter handlers, because the name
                            // list starts with "ALL" and the code list does not.
                            callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(pickIdx - 1);
                        }
                        else
                        {
                            callCatCodeFilter = "";
                        }
                                            
                        //To check if complaint number is entered......................
                        string compNumber = "";
                        if (Edt_ComplaintNo.Text != null && Edt_ComplaintNo.Text != "")
                        {
                            compNumber = Edt_ComplaintNo.Text;
                        }

                        ComplaintList = new List<ComplaintDetails>();
                        
                        // Unlike the filter handlers, this load also sends the text of the
                        // complaint number box.
                        await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, compNumber, Status, callCatCodeFilter, sitecode, "MOB"));
                        if (WebCallstat == 0)
                        {
                            waitComplaint.IsVisible = false;
                            waitComplaint.IsEnabled = false;
                            waitComplaint.IsRunning = false;

                            ViewComplaintListView.IsVisible = true;

                            ObservableCollection<ComplaintDetails> myList = new ObservableCollection<ComplaintDetails>();
                            var myData = ComplaintList.ToArray();
                            for (int i = 0; i < ComplaintList.Count; i++)
                            {
                                myList.Add(myData[i]);
                            }                          

                            ViewComplaintListView.BindingContext = myList;

                        }
                        else {
                            XFToast.ShortMessage(WebResponse);

                            waitComplaint.IsVisible = false;
                            waitComplaint.IsEnabled = false;
                            waitComplaint.IsRunning = false;
                        }
                    }
                }
                else
                {
                    // Turning the view off empties ComplaintList; the collection bound to the list
                    // view is a separate copy, and hiding the panel is what takes the rows out of
                    // sight.
                    if(ComplaintList.Count > 0)
                    {
                        ComplaintList.Clear();
                    }
                    ViewComplain_Layout.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Refresh()
        {
            // Static entry point that needs a page to have been constructed first:
            // complaintPageObj is null before that, and this call would throw a
            // NullReferenceException.
            complaintPageObj.RefreshComplaintList();
        }

      
        // This function is to call API to get all complaints
        private async void RefreshComplaintList()
        {
            try
            {
                // Clear resets every filter first, which matches the request below: all statuses,
                // no category and no complaint number.
                Clear();

                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string epCode = commonCls.BforeHyphen(Epcode, "-");
                    if (epCode != null && !epCode.Equals(""))
                    {
                        Epcode = epCode;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;
                    ViewComplaintListView.IsVisible = false;

                    ComplaintList = new List<ComplaintDetails>();
                    // The list is replaced just above because CallViewComplaints only appends to
                    // it.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(),Epcode, "", "ALL", "", sitecode, "MOB"));
                    if (WebCallstat == 0)
                    {
                        waitComplaint.IsVisible = false;
                        waitComplaint.IsEnabled = false;
                        waitComplaint.IsRunning = false;

                        ViewComplaintListView.IsVisible = true;

                        ObservableCollection<ComplaintDetails> myList = new ObservableCollection<ComplaintDetails>();
                        var myData = ComplaintList.ToArray();
                        for (int i = 0; i < ComplaintList.Count; i++)
                        {
                            myList.Add(myData[i]);
                        }

                        ViewComplaintListView.BindingContext = myList;
                    }
                    else
                    {
                        XFToast.ShortMessage(WebResponse);

                        waitComplaint.IsVisible = false;
                        waitComplaint.IsEnabled = false;
                        waitComplaint.IsRunning = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        //----------------------------API Call Implementation for View Complaints-------------------//
        private async Task<int> CallViewComplaints(string srvcURL, string EmpCode, string CompNo, string Status, string CallCatCode, string siteCode, string callFrom)
        {
            try
            {
                // The Table row carries the employee code, the complaint number, the status filter
                // as CONDI, the category code as CONDI1, the site and the caller; unused filters
                // are sent as empty strings.
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

                ///PARAMETER
                xmlParam += "<NewDataSet>";
                xmlParam += "<Table>";

                xmlParam += "<EMP_CODE>";
                xmlParam += EmpCode;
                xmlParam += "</EMP_CODE>";

                xmlParam += "<COMP_NO>";
                xmlParam += CompNo;
                xmlParam += "</COMP_NO>";

                xmlParam += "<CONDI>";
                xmlParam += Status;
                xmlParam += "</CONDI>";

                xmlParam += "<CONDI1>";
                xmlParam += CallCatCode;
                xmlParam += "</CONDI1>";

                xmlParam += "<SITE_CODE>";
                xmlParam += siteCode;
                xmlParam += "</SITE_CODE>";

                xmlParam += "<CALL_FROM>";
                xmlParam += callFrom;
                xmlParam += "</CALL_FROM>";

                xmlParam += "</Table>";
                xmlParam += "</NewDataSet>";


                ///REQUEST
                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:COMPLINT_ACK_FILL_GRID_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:COMPLINT_ACK_FILL_GRID_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "COMPLINT_ACK_FILL_GRID_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                reader.ReadToFollowing("COMPLINT_ACK_FILL_GRID_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                // The decrypted text keeps its case here, so the tag names below
                                // must match the server's casing exactly.
                                result = commonCls.DecryptString(myResp);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if (result != null && !result.Equals("") && !result.Equals("<NewDataSet />"))
                        {
                            XmlDocument results = new XmlDocument();
                            results.Load(XmlReader.Create(new StringReader(result)));

                            XmlNodeList resultList = results.GetElementsByTagName("NewDataSet");
                            if (resultList.Count > 0)
                            {
                                foreach (XmlElement xfeed in resultList)
                                {
                                    XmlNodeList netlist = xfeed.GetElementsByTagName("Table");
                                    if (netlist.Count >= 0)
                                    {
                                        foreach (XmlNode xnode in netlist)
                                        {

                                            // A row with an MSG element shows a toast but is still
                                            // added to the list with its other fields.
                                            if (commonCls.HasElement(xnode, "MSG"))
                                            {
                                                XFToast.ShortMessage("Technical Error");
                                            }

                                            string complaintNo;
                                            // Each missing column becomes "--" instead of an empty
                                            // string, so every field shown in the list has some
                                            // text.
                                            if (commonCls.HasElement(xnode, "COMPLAIN_NO"))
                                                complaintNo = ((XmlElement)xnode).GetElementsByTagName("COMPLAIN_NO")[0].InnerText.Trim();
                                            else
                                                complaintNo = "--";

                                            string passNo;
                                            if (commonCls.HasElement(xnode, "PASSNO"))
                                                passNo = ((XmlElement)xnode).GetElementsByTagName("PASSNO")[0].InnerText.Trim();
                                            else
                                                passNo = "--";

                                            string empCode;
                                            if (commonCls.HasElement(xnode, "EMP_CODE"))
                                                empCode = ((XmlElement)xnode).GetElementsByTagName("EMP_CODE")[0].InnerText.Trim();
                                            else
                                                empCode = "--";

                                            string empName;
                                            if (commonCls.HasElement(xnode, "NAME"))
                                                empName = ((XmlElement)xnode).GetElementsByTagName("NAME")[0].InnerText.Trim();
                                            else
                                                empName = "--";

                                            string callCatName;
                                            if (commonCls.HasElement(xnode, "CALL_CATEGORY"))
                                                callCatName = ((XmlElement)xnode).GetElementsByTagName("CALL_CATEGORY")[0].InnerText.Trim();
                                            else
                                                callCatName = "--";

                                            string remarks;
                                            if (commonCls.HasElement(xnode, "REMARKS"))
                                                remarks = ((XmlElement)xnode).GetElementsByTagName("REMARKS")[0].InnerText.Trim();
                                            else
                                                remarks = "--";

                                            string status;
                                            if (commonCls.HasElement(xnode, "STATUS"))
                                                status = ((XmlElement)xnode).GetElementsByTagName("STATUS")[0].InnerText.Trim();
                                            else
                                                status = "--";

                                            // Appends to ComplaintList, which the caller must have
                                            // assigned beforehand; a null list would throw here
                                            // and be reported as -999. Status keeps the server's
                                            // text, which OnAck_Tapped compares with "PENDING" and
                                            // "COMPLETED".
                                            ComplaintList.Add(new ComplaintDetails()
                                            {
                                                Complaint_No = complaintNo,
                                                Pass_No = passNo,
                                                Emp_No = empCode,
                                                Name = empName,
                                                Call_Category = callCatName,
                                                Remarks = remarks,
                                                Status = status
                                            });
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid format of response from Server.";
                                        WebCallstat = -999;
                                        return -999;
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
                            WebResponse = "No Record Found!";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
                // Reaching this point means every dataset was read; ComplaintList may still be
                // empty if the datasets held no Table rows.
                WebCallstat = 0;
                return 0;
            }
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }

        //----------------------------API Call Implementation for getting Call Category-------------------//
        private async Task<int> GetCallCategoryFilter(string srvcURL, string EmpCode, string callFrom)
        {
            try
            {
                // Sends only EMP_CODE and CALL_FROM, so the filter categories depend on the
                // employee and not on the site or service group.
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

                ///PARAMETER
                xmlParam += "<NewDataSet>";
                xmlParam += "<Table>";

                xmlParam += "<EMP_CODE>";
                xmlParam += EmpCode;
                xmlParam += "</EMP_CODE>";
                xmlParam += "<CALL_FROM>";
                xmlParam += callFrom;
                xmlParam += "</CALL_FROM>";

                xmlParam += "</Table>";
                xmlParam += "</NewDataSet>";


                ///REQUEST
                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:FIND_CALL_CTG_ACK_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:FIND_CALL_CTG_ACK_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_CALL_CTG_ACK_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                reader.ReadToFollowing("FIND_CALL_CTG_ACK_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                result = commonCls.DecryptString(myResp);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if (result != null && !result.Equals("") && !result.Equals("<NewDataSet />"))
                        {
                            XmlDocument results = new XmlDocument();
                            results.Load(XmlReader.Create(new StringReader(result)));

                            XmlNodeList resultList = results.GetElementsByTagName("NewDataSet");
                            if (resultList.Count > 0)
                            {
                                foreach (XmlElement xfeed in resultList)
                                {
                                    XmlNodeList netlist = xfeed.GetElementsByTagName("Table");
                                    if (netlist.Count >= 0)
                                    {
                                        foreach (XmlNode xnode in netlist)
                                        {
                                            string Srv_Ctg;
                                            // SRV_CTG supplies the code and CTG_NAME the name
                                            // shown; a missing element adds an empty string so
                                            // that both lists still grow by one per row.
                                            if (commonCls.HasElement(xnode, "SRV_CTG"))
                                                Srv_Ctg = ((XmlElement)xnode).GetElementsByTagName("SRV_CTG")[0].InnerText.Trim();
                                            else
                                                Srv_Ctg = "";

                                            string CtgName;
                                            if (commonCls.HasElement(xnode, "CTG_NAME"))
                                                CtgName = ((XmlElement)xnode).GetElementsByTagName("CTG_NAME")[0].InnerText.Trim();
                                            else
                                                CtgName = "";

                                            // View replaces these lists before each load.
                                            CallCategoryFilterCodeList.Add(Srv_Ctg);
                                            CallCategoryFilterList.Add(CtgName);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid format of response from Server.";
                                        WebCallstat = -999;
                                        return -999;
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
                            // An empty reply gives -11, which ViewComplaint_Switch_Toggle reports
                            // with the message set here.
                            WebResponse = "No Record Found!";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
                WebCallstat = 0;
                return 0;
            }
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }


        //----------------------------API Call Implementation for Populating Service Group-------------------//
        private async Task<int> PopulateSrvcGrpAsync(string srvcURL, string siteCode, string callfrm)
        {
            try
            {
                // Sends SITE_CODE and CALL_FROM, so the service groups offered depend on the site
                // found by GetSiteInfo.
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

                ///PARAMETER
                xmlParam += "<NewDataSet>";
                xmlParam += "<Table>";

                xmlParam += "<SITE_CODE>";
                xmlParam += siteCode;
                xmlParam += "</SITE_CODE>";

                xmlParam += "<CALL_FROM>";
                xmlParam += callfrm;
                xmlParam += "</CALL_FROM>";
                
                xmlParam += "</Table>";
                xmlParam += "</NewDataSet>";


                ///REQUEST
                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:FIND_SRV_GRP_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:FIND_SRV_GRP_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_SRV_GRP_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                reader.ReadToFollowing("FIND_SRV_GRP_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                result = commonCls.DecryptString(myResp);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if (result != null && !result.Equals("") && !result.Equals("<NewDataSet />"))
                        {
                            XmlDocument results = new XmlDocument();
                            results.Load(XmlReader.Create(new StringReader(result)));

                            XmlNodeList resultList = results.GetElementsByTagName("NewDataSet");
                            if (resultList.Count > 0)
                            {
                                foreach (XmlElement xfeed in resultList)
                                {
                                    XmlNodeList netlist = xfeed.GetElementsByTagName("Table");
                                    if (netlist.Count >= 0)
                                    {
                                        foreach (XmlNode xnode in netlist)
                                        {                                   
                                            // SRV_CODE and SERVICE_DESC from each row go into the
                                            // parallel lists, an empty string for a missing
                                            // element, which keeps positions aligned for
                                            // OnServiceGroupChanged.
                                            if (commonCls.HasElement(xnode, "SRV_CODE"))
                                                srvc_code = ((XmlElement)xnode).GetElementsByTagName("SRV_CODE")[0].InnerText.Trim();
                                            else
                                                srvc_code = "";

                                            if (commonCls.HasElement(xnode, "SERVICE_DESC"))
                                                srvc_desc = ((XmlElement)xnode).GetElementsByTagName("SERVICE_DESC")[0].InnerText.Trim();
                                            else
                                                srvc_desc = "";

                                            ServiceCodeList.Add(srvc_code);
                                            ServiceGrpList.Add(srvc_desc);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid format of response from Server.";
                                        WebCallstat = -999;
                                        return -999;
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
                            // An empty reply gives -11; AddComplain_Switch_Toggle shows this
                            // message and an alert.
                            WebResponse = "No Record Found.Pls Try again!!";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
                WebCallstat = 0;
                return 0;
            }
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }


        private void ButtonClearComplaint_Clicked(object sender, EventArgs e)
        {
            Clear();
        }

        //Function to clear edit fields
        private void Clear()
        {
            // Setting these indices raises the pickers' handlers whenever a value actually
            // changes: category 0 restores complaint mode, service group 0 empties the call
            // category picker, and the two filter pickers at -1 return early without loading.
            Pick_Category.SelectedIndex = 0;      
            ServiceGroupPicker.SelectedIndex = 0;
            CallCategoryPicker.SelectedIndex = -1;
            Edt_ComplaintDetails.Text = "";

            Edt_ComplaintNo.Text = "";
            Pick_CallCategory.SelectedIndex = -1;
            Pick_Status.SelectedIndex = -1;
            // Clear also hides the spinner, so callers that run it after a request need no
            // separate reset.
            waitComplaint.IsEnabled = false;
            waitComplaint.IsRunning = false;
            waitComplaint.IsVisible = false;
        }

        //Function to Add complaint of feedback
        private async void ButtonAddComplaint_Clicked(object sender, EventArgs e)
        {
            // A tap while a submission is still running returns at once without a message.
            if (AddFlag)
            {
                return;
            }
            try
            {
                AddFlag = true;
                //To get field values
                if (Pick_Category == null || Pick_Category.SelectedIndex == -1)
                {
                    XFToast.ShortMessage("Please select complaint category!");
                    AddFlag = false;
                    return;
                }
                // Index 0 of the group picker counts as no group, the same rule
                // OnServiceGroupChanged uses.
                if (ServiceGroupPicker.SelectedItem == null || ServiceGroupPicker.SelectedIndex == -1 || ServiceGroupPicker.SelectedIndex == 0)
                {
                    XFToast.ShortMessage("Please select service group!");
                    AddFlag = false;
                    return;
                }
                // Only complaints need a call category. Feedback skips this check.
                if (complaintCategory == "C" && (CallCategoryPicker == null || CallCategoryPicker.SelectedIndex == -1 || CallCategoryPicker.SelectedIndex == 0))
                {
                    XFToast.ShortMessage("Please select call category!");
                    AddFlag = false;
                    return;
                }
                // The details text is the last check; once all checks pass the spinner starts and
                // the request is sent.
                if (Edt_ComplaintDetails == null || Edt_ComplaintDetails.Text == "")
                {
                    XFToast.ShortMessage("Please enter complaint details!");
                    AddFlag = false;
                    return;
                }

                waitComplaint.IsEnabled = true;
                waitComplaint.IsRunning = true;
                waitComplaint.IsVisible = true;

                // The request sends compNo "1", the epcode field set by InitSiteInfo, serviceCode
                // and CallCategoryCode from the picker handlers, and the static sitecode. For
                // feedback, CallCategoryCode is passed but AddComplaint leaves it out of the
                // parameter XML.
                complaintRemarks = Edt_ComplaintDetails.Text;

                //Calling API to add complaint
                await Task.Run(() => AddComplaint(commonCls.GetServiceLink(), "1", epcode, serviceCode, complaintCategory, CallCategoryCode, complaintRemarks, sitecode));

                // Success and failure both end in Clear, so the entered details are discarded
                // either way; only the toast tells the two apart.
                if (WebCallstat == 0)
                {
                    if (complaintCategory == "C")
                    {
                        XFToast.ShortMessage("Complaint Added");
                        Clear();
                    }
                    else
                    {
                        XFToast.ShortMessage("Feedback Added");
                        Clear();
                    }
                }
                else {
                    XFToast.ShortMessage(WebResponse);
                    Clear();
                }

                // The flag is reset only after the request and the UI update, so taps made in
                // between are ignored.
                AddFlag = false;
            }
            catch (Exception)
            {
            }
        }

        // API call for adding complaint or feedback
        private async Task<int> AddComplaint(string srvcURL, string compNo, string employeeCode, string serviceCode, string compCategory, string CallCategoryCode, string compRemarks, string siteCode)
        {
            try
            {
                string xmlParam = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                // The complaint and feedback parameters differ only in CTG_CODE, which is present
                // only for "C".
                if (compCategory.Equals("C"))
                {
                    //To add complaint
                    xmlParam += "<NewDataSet>";
                    xmlParam += "<Table>";
                    xmlParam += "<COMP_NO>";
                    xmlParam += compNo;
                    xmlParam += "</COMP_NO>";

                    xmlParam += "<EMP_CODE>";
                    xmlParam += employeeCode;
                    xmlParam += "</EMP_CODE>";

                    xmlParam += "<SERVICE_CODE>";
                    xmlParam += serviceCode;
                    xmlParam += "</SERVICE_CODE>";

                    xmlParam += "<CATEGORY>";
                    xmlParam += compCategory;
                    xmlParam += "</CATEGORY>";

                    xmlParam += "<CTG_CODE>";
                    xmlParam += CallCategoryCode;
                    xmlParam += "</CTG_CODE>";

                    xmlParam += "<RES_REMARKS>";
                    // SecurityElement.Escape turns &, <, >, quotes and apostrophes into XML
                    // entities, so markup characters in the free-text remarks stay text inside
                    // RES_REMARKS.
                    xmlParam += SecurityElement.Escape(compRemarks);
                    xmlParam += "</RES_REMARKS>";

                    xmlParam += "<SITE_CODE>";
                    xmlParam += siteCode;
                    xmlParam += "</SITE_CODE>";

                    xmlParam += "</Table>";
                    xmlParam += "</NewDataSet>";
                }
                else
                {

                    //To add Feedback
                    xmlParam += "<NewDataSet>";
                    xmlParam += "<Table>";
                    xmlParam += "<COMP_NO>";
                    xmlParam += compNo;
                    xmlParam += "</COMP_NO>";

                    xmlParam += "<EMP_CODE>";
                    xmlParam += employeeCode;
                    xmlParam += "</EMP_CODE>";

                    xmlParam += "<SERVICE_CODE>";
                    xmlParam += serviceCode;
                    xmlParam += "</SERVICE_CODE>";

                    xmlParam += "<CATEGORY>";
                    xmlParam += compCategory;
                    xmlParam += "</CATEGORY>";

                    xmlParam += "<RES_REMARKS>";
                    xmlParam += SecurityElement.Escape(compRemarks);
                    xmlParam += "</RES_REMARKS>";

                    xmlParam += "<SITE_CODE>";
                    xmlParam += siteCode;
                    xmlParam += "</SITE_CODE>";

                    xmlParam += "</Table>";
                    xmlParam += "</NewDataSet>";
                }

                string webReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                                + "<soapenv:Header/>"
                                                + "<soapenv:Body>"

                                                + "<tem:COMPL_SAVE_MOBILE>"

                                                + "<tem:DATA>"
                                                + commonCls.EncryptString(xmlParam)
                                                + "</tem:DATA>"
                                                + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"

                                                + "</tem:COMPL_SAVE_MOBILE>"

                                                + "</soapenv:Body>"
                                                + "</soapenv:Envelope>";


                using (var myHttpClient = new HttpClient())
                {
                    myHttpClient.Timeout = TimeSpan.FromSeconds(200);
                    myHttpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "COMPL_SAVE_MOBILE" + "\"");

                    var stringContent = new StringContent(webReq, Encoding.UTF8, "text/xml");
                    using (var responseData = await myHttpClient.PostAsync(srvcURL, stringContent))
                    {
                        var content = await responseData.Content.ReadAsStringAsync();

                        ///RESPONSE
                        string result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(content)))
                            {
                                reader.ReadToFollowing("COMPL_SAVE_MOBILEResult");
                                var myResp = reader.ReadInnerXml();
                                result = commonCls.DecryptString(myResp);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        // "SUCCESS" in any letter case gives 0, and an empty reply gives -11 with
                        // the message "Error".
                        if (result != null && !result.Equals(""))
                        {
                            if (result.ToUpper().Equals("SUCCESS"))
                            {
                                WebCallstat = 0;
                                return 0;
                            }
                        }
                        else
                        {
                            WebResponse = "Error";
                            WebCallstat = -11;
                            return -11;
                        }
                        // Any non-empty reply other than SUCCESS ends here with -999.
                        WebCallstat = -999;
                        return -999;
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }

        //This function is executed if user clicks on image for acknowledging complaint
        private async void OnAck_Tapped(object sender, EventArgs e)
        {
            // The tapped Image's binding context is cast to ComplaintDetails to get the row it
            // belongs to.
            ComplaintDetails data = (sender as Image).BindingContext as ComplaintDetails;

            // The statics are written before the status checks, so they hold the tapped row even
            // when no popup opens, and they stay readable by class name after this handler
            // returns.
            CompNo = data.Complaint_No;
            Remarks = data.Remarks;
            Ack_Status = data.Status;

            // Both comparisons are exact and case-sensitive on the server's status text; only rows
            // in neither state open the popup.
            if (Ack_Status.Equals("PENDING"))
            {
                XFToast.ShortMessage("Your complaint hasn't been attended yet");
                return;
            }
            if (Ack_Status.Equals("COMPLETED"))
            {
                XFToast.ShortMessage("Complaint is Resolved,Can't Reopen!!");
                return;
            }
            //displaying complaint pop up
            await PopupNavigation.Instance.PushAsync(new ComplaintAckShow());
        }

        //Event handler for reload button - refreshes complaint list
        private async void OnReload_Tapped(object sender, EventArgs e)
        {
            try
            {
                string complaintNo;
                // This search needs a typed complaint number; without one an alert is shown and
                // nothing loads.
                if (Edt_ComplaintNo.Text != null && Edt_ComplaintNo.Text != "")
                {
                    complaintNo = Edt_ComplaintNo.Text;
                }
                else {
                    await DisplayAlert("Alert", "Please enter complaint no.", "OK");
                    return;
                }
                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string epCode = commonCls.BforeHyphen(Epcode, "-");
                    if (epCode != null && !epCode.Equals(""))
                    {
                        Epcode = epCode;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;

                    ViewComplaintListView.IsVisible = false;

                    ComplaintList = new List<ComplaintDetails>();
                    // Searches by number alone, with status "ALL" and no category, whatever the
                    // filter pickers show.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, complaintNo, "ALL","", sitecode, "MOB"));
                }

                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;

                    ViewComplaintListView.IsVisible = true;

                    ObservableCollection<ComplaintDetails> myList = new ObservableCollection<ComplaintDetails>();
                    var myData = ComplaintList.ToArray();
                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        myList.Add(myData[i]);
                    }                   

                    ViewComplaintListView.BindingContext = myList;
                  
                }
                else
                {
                    XFToast.ShortMessage(WebResponse);

                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }
                // Both filter pickers are reset to -1; their handlers return early on -1, so this
                // starts no second load and leaves the typed number in the box.
                Pick_CallCategory.SelectedIndex = -1;
                Pick_Status.SelectedIndex = -1;
            }
            catch (Exception)
            {
            }
        }

       
    }
}
