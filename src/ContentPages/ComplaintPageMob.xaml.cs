/*
 * Runs a page where an employee files a complaint or feedback for their site and browses earlier
 * complaints. Every server exchange is a SOAP call over HttpClient, with the request's XML payload
 * passed through commonCls.EncryptString. The constructor starts a site lookup that fills the
 * static sitecode, and every later request carries that value. Two switches swap between an add
 * form, fed by service-group and call-category lookups, and a list view fed by CallViewComplaints
 * with status, category and complaint-number filters. The web methods run through Task.Run, append
 * into page-level lists and report through the shared WebCallstat and WebResponse fields, which
 * the awaiting handler reads to choose its toast or binding.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplaintPageMob : ContentPage
    {
        #region "VARIABLES"
        /// <summary>
        /// ServiceCodeList and ServiceGrpList are parallel lists. PopulateSrvcGrpAsync appends one
        /// code and one description for each returned row. The descriptions become
        /// ServiceGroupPicker's items, and OnServiceGroupChanged reads the code at the picker's
        /// selected index. Both lists must be replaced together before a new fetch, as
        /// AddComplain_Switch_Toggle does, or their indexes drift apart.
        /// </summary>
        List<string> ServiceCodeList = new List<string>();
        List<string> ServiceGrpList = new List<string>();
        /// <summary>
        /// CallCategoryCodeList and CallCategoryList pair up the same way for CallCategoryPicker.
        /// GetCallCategory fills them and OnCallCategoryChanged reads the code at the picker's
        /// index.
        /// </summary>
        List<string> CallCategoryCodeList = new List<string>();
        List<string> CallCategoryList = new List<string>();
        /// <summary>
        /// The filter pair is offset by one. CallCategoryFilterList carries a leading "ALL" entry
        /// that has no code, so display index i maps to CallCategoryFilterCodeList[i - 1]. For
        /// example, picking the third entry (index 2) sends the code at index 1.
        /// </summary>
        List<string> CallCategoryFilterCodeList = new List<string>();
        List<string> CallCategoryFilterList = new List<string>();
        Commons commonCls = new Commons();
        /// <summary>
        /// Holds the result of the most recent web call. Every fetch method writes it and the
        /// handler that awaited the fetch reads it: 0 means success, -11 an empty reply, and -1,
        /// -99 or -999 other failures. It is a single field for all calls, so its value belongs to
        /// whichever fetch finished last.
        /// </summary>
        int WebCallstat = -1;
        /// <summary>
        /// Holds the message a failed call left for the handler's toast. Some failure paths in
        /// GetSiteInfo do not assign it, so it can still hold an earlier call's text or stay empty.
        /// </summary>
        string WebResponse = "";
        /// <summary>
        /// CallViewComplaints fills this list row by row on a pool thread. It only appends, so each
        /// caller assigns a fresh list just before the fetch. The field stays null until the first
        /// complaint fetch.
        /// </summary>
        List<ComplaintDetails> ComplaintList;
        /// <summary>
        /// Holds the page built most recently, so the static Refresh can reach an instance.
        /// </summary>
        static ComplaintPageMob complaintPageObj;
        /// <summary>
        /// complaintCategory is "C" while Pick_Category is at index 0 and "F" at index 1, and
        /// OnCompCategoryChanged keeps the two in step. It decides whether a call category is
        /// required and which request shape AddComplaint builds.
        /// </summary>
        string sitename = "", complaintCategory = "C";
        /// <summary>
        /// Holds the site code found by GetSiteInfo, which is sent as SITE_CODE in every later
        /// request. Being static, it keeps its value across page instances, and it is empty until a
        /// site lookup has stored a code.
        /// </summary>
        public static string sitecode = "";
        /// <summary>
        /// Holds the category code sent as CONDI1 in complaint queries; an empty value sends no
        /// category filter.
        /// </summary>
        string callCatCodeFilter = "";
        string srvc_code = "", srvc_desc = "", call_cat_code = "", call_cat_desc = "";
        /// <summary>
        /// serviceCode and CallCategoryCode hold the codes picked on the add form. epcode is the
        /// uppercased, hyphen-trimmed employee code set by InitSiteInfo and sent on submission; it
        /// stays empty if the page started without a network connection.
        /// </summary>
        string serviceCode = "", CallCategoryCode = "", epcode = "",complaintRemarks = "";
        /// <summary>
        /// Holds the status filter sent as CONDI: either "ALL" or the letter mapped from
        /// Pick_Status indexes 1 to 3.
        /// </summary>
        string Status = "ALL";
        /// <summary>
        /// Set while a submission is running, so repeated taps on the add button return at once.
        /// </summary>
        bool AddFlag;
        /// <summary>
        /// Records whether the last filter handler stopped because its picker had no selection. The
        /// filter handlers read it after their fetch to decide whether to empty Edt_ComplaintNo, so
        /// resetting the pickers to -1 during that fetch keeps the typed complaint number.
        /// </summary>
        bool fromReloadFlag;
        /// <summary>
        /// Hold the details of the row last tapped in OnAck_Tapped. They are public statics and are
        /// assigned before ComplaintAckShowMob is pushed.
        /// </summary>
        public static string CompNo = "", Remarks = "", Ack_Status = "";
        #endregion

        /// <summary>
        /// Builds the page and starts the site lookup. The picker handlers are attached only after
        /// the initial selections are made.
        /// </summary>
        public ComplaintPageMob()
        {
            InitializeComponent();

            this.Title = "Complaint";
            // Set before OnCompCategoryChanged is attached, so the handler does not run here and
            // complaintCategory keeps its matching default "C".
            Pick_Category.SelectedIndex = 0;

            complaintPageObj = this;

            // InitSiteInfo is async void and is not awaited. The constructor returns, and the user
            // can open either form, while the site lookup is still running; requests made in that
            // window carry whatever sitecode holds at the time.
            InitSiteInfo();

            // These two handlers chain the add form: picking a service group loads its call
            // categories, and picking a call category stores the code that will be submitted.
            ServiceGroupPicker.SelectedIndexChanged += OnServiceGroupChanged;
            CallCategoryPicker.SelectedIndexChanged += OnCallCategoryChanged;

            // Each of these handlers reacts to a filter change, and the two list filters trigger a
            // new complaint query.
            Pick_Category.SelectedIndexChanged += OnCompCategoryChanged;
            Pick_CallCategory.SelectedIndexChanged += OnCallCatFilterChanged;
            Pick_Status.SelectedIndexChanged += OnStatusFilterChanged;

            // Seeds the filter list with its code-less "ALL" entry. ViewComplaint_Switch_Toggle
            // rebuilds the list the same way before each category fetch.
            CallCategoryFilterList.Add("ALL");
        }

        /// <summary>
        /// Looks up the site once per page. It stores the site in the static sitecode and the
        /// trimmed employee code in epcode. Failures are reported only by toast, and nothing
        /// retries the lookup.
        /// </summary>
        private async void InitSiteInfo()
        {
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                     // The code from settings is uppercased here, while the other handlers send
                     // Settings.EMPCODE unchanged. When the code contains a hyphen, BforeHyphen's
                     // result replaces it only if that result is non-null and non-empty; otherwise
                     // the full uppercased code is kept.
                     epcode = Settings.EMPCODE.ToUpper();
                    if (epcode.Contains("-"))
                    {
                        string BfStr = commonCls.BforeHyphen(epcode, "-");
                        if (BfStr != null && !BfStr.Equals(""))
                        {
                            epcode = BfStr;
                        }
                    }

                    // Fetch site info
                    await Task.Run(() => GetSiteInfo(commonCls.GetServiceLink(), epcode, "MOB"));

                    // Task.Run with an async lambda returns a task for the whole of GetSiteInfo,
                    // so by this point the call has finished and WebCallstat holds its outcome.
                    // Any non-zero value shows WebResponse, which after a -1 or -999 result may be
                    // empty or left over from an earlier call.
                    if (WebCallstat != 0)
                    {
                        XFToast.ShortMessage(WebResponse);
                    }
                }
                else
                {
                    // Without a network connection no lookup is made, so sitecode and epcode keep
                    // their earlier values.
                    XFToast.ShortMessage("No Internet Connection!!");
                }


                // The connection is checked again after the lookup, so a connection lost during
                // the call also produces the message. When the page started offline, both checks
                // show it.
                if (!commonCls.IsNetworkAvailable())
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }

            }
            catch (Exception ex)
            {
                // Any exception here is shown with "Err" appended. For example, ToUpper on a null
                // Settings.EMPCODE throws before any request is made.
                XFToast.ShortMessage(ex.Message + "Err");
            }
        }

        /// <summary>
        /// Sends EMP_CODE and CALL_FROM to SITE_MST_STOCK_WISE_MOBILE and keeps the site code and
        /// name from the reply. It returns 0 once a dataset element yields a non-empty SITE_CODE,
        /// -11 for an empty reply and -99 when no dataset element is found. It returns -1 when none
        /// gave a site code or when reading the reply throws a "task cancelled" error, and -999 on
        /// other exceptions.
        /// </summary>
        private async Task<int> GetSiteInfo(string srvcURL, string epcode,string callfrm)
        {
            try
            {
                // The request payload is a one-row dataset built by concatenation. Values are
                // inserted unescaped, so EMP_CODE and CALL_FROM must not contain XML markup
                // characters.
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strCallDetails += "<NewDataSet>";
                strCallDetails += "<Table>";
                strCallDetails += "<EMP_CODE>";
                strCallDetails += epcode;
                strCallDetails += "</EMP_CODE>";
                strCallDetails += "<CALL_FROM>";
                strCallDetails += callfrm;
                strCallDetails += "</CALL_FROM>";
                strCallDetails += "</Table>";
                strCallDetails += "</NewDataSet>";

                string sRequestXML;

                // The payload text passes through commonCls.EncryptString and is placed inside
                // tem:DATA, next to the device id from settings. The tem prefix is bound to the
                // namespace that commonCls.GetNamespace returns.
                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:SITE_MST_STOCK_WISE_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:SITE_MST_STOCK_WISE_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        // Sets a 200-second limit. HttpClient reports a timeout as
                        // TaskCanceledException, which in this method lands in the catch that
                        // returns -999.
                        client.Timeout = TimeSpan.FromSeconds(200);

                        // The SOAPAction header is the prefix from GetSoapAction followed by the
                        // operation name, wrapped in double quotes.
                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SITE_MST_STOCK_WISE_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");


                        // ConfigureAwait(false) lets the rest of the method continue on a pool
                        // thread. From here on the method only writes fields, which the caller
                        // reads after its await.
                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);


                            string resasline = "";
                            try
                            {
                                // ReadToFollowing moves to the first element with the result name,
                                // and ReadInnerXml returns that element's content as text. If no
                                // such element exists, the reader ends at end of file and
                                // ReadInnerXml returns an empty string.
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("SITE_MST_STOCK_WISE_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    // The decrypted reply is uppercased as a whole. The tag names
                                    // searched below are therefore all capitals, and the stored
                                    // site code and name are uppercase too.
                                    resasline = (commonCls.DecryptString(innerXml)).ToUpper();
                                }
                            }
                            catch (Exception exx)
                            {
                                // Only an exception whose message contains "task cancelled"
                                // returns early, with -1 and WebCallstat left at its earlier
                                // value. Any other exception is swallowed, resasline stays empty,
                                // and the method ends in the "No Record Found!!" branch with -11.
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    return -1;
                                }
                            }
                            // "<NEWDATASET />" is the uppercased form of an empty dataset, and it
                            // is treated like an empty reply.
                            if (resasline != null && !resasline.Equals("") && !resasline.Equals("<NEWDATASET />"))
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                // Text that does not parse as XML throws here and lands in a catch
                                // below, which returns -999 without setting WebResponse.
                                xmlDoc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(resasline)));

                                //Retrieving Data from XML Node
                                XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NEWDATASET");

                                if (nodelist.Count > 0)
                                {
                                    foreach (var node in nodelist)
                                    {
                                        XmlNodeList RowList = ((XmlElement)node).GetElementsByTagName("TABLE");
                                        if (RowList.Count >= 0)
                                        {
                                            // Each row overwrites sitecode and sitename, so with
                                            // several rows the last one wins. A row without
                                            // SITE_CODE blanks the code.
                                            foreach (XmlNode rw in RowList)
                                            {
                                                if (commonCls.HasElement(rw, "SITE_CODE"))
                                                    sitecode = ((XmlElement)rw).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
                                                else
                                                    sitecode = "";

                                                if (commonCls.HasElement(rw, "SITE_NAME"))
                                                    sitename = ((XmlElement)rw).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
                                                else
                                                    sitename = "";
                                            }

                                            // An empty site code moves on to the next dataset
                                            // element. The first element whose rows leave a code
                                            // ends the method with success.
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

                    // This point is reached only when every dataset element was scanned without
                    // yielding a site code. sitecode is then empty, and -1 is returned with
                    // WebResponse unchanged.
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
                    WebCallstat = -999;
                    return -999;
                }
            }
            catch (Exception)
            {
                WebCallstat = -999;
                return -999;
            }
        }

        /// <summary>
        /// Refresh Function
        /// </summary>
        public static void Refresh()
        {
            // Runs on the page built most recently. Before any page has been built,
            // complaintPageObj is null and this call throws.
            complaintPageObj.RefreshComplaintList();
        }

        /// <summary>
        /// Reloads the list with no filters. Clear first resets the filter pickers to -1, and their
        /// handlers then stop early without fetching.
        /// </summary>
        private async void RefreshComplaintList()
        {
            try
            {
                Clear();
                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string BfStr = commonCls.BforeHyphen(Epcode, "-");
                    if (BfStr != null && !BfStr.Equals(""))
                    {
                        Epcode = BfStr;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;
                    ViewComplaintListView.IsVisible = false;
                    // CallViewComplaints only appends, so the list is replaced before each fetch
                    // to keep earlier results out.
                    ComplaintList = new List<DataModel.ComplaintDetails>();

                    // Sends an empty COMP_NO, "ALL" as CONDI and an empty CONDI1, regardless of
                    // what the filter pickers show.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, "", "ALL", "", sitecode,"MOB"));

                    if (WebCallstat == 0)
                    {
                        waitComplaint.IsVisible = false;
                        waitComplaint.IsEnabled = false;
                        waitComplaint.IsRunning = false;
                        ViewComplaintListView.IsVisible = true;

                        // The rows are copied into a new ObservableCollection that becomes the
                        // list view's BindingContext. Later changes to ComplaintList therefore do
                        // not alter what is shown.
                        ObservableCollection<ComplaintDetails> CompDetails = new ObservableCollection<ComplaintDetails>();

                        ComplaintDetails[] m = ComplaintList.ToArray();

                        for (int i = 0; i < ComplaintList.Count; i++)
                        {
                            CompDetails.Add(m[i]);
                        }

                        ViewComplaintListView.BindingContext = CompDetails;
                    }
                    else
                    {
                        // On failure the spinner is hidden but the list view stays hidden from the
                        // step above, and the toast shows WebResponse.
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
        #region "Events"
        /// <summary>
        /// Only indexes 0 and 1 are handled; any other index changes nothing. ServiceGroupPicker is
        /// reset to 0 because GetCallCategory sends complaintCategory, so categories loaded under
        /// the old choice no longer fit. Index 0 makes OnServiceGroupChanged empty
        /// CallCategoryPicker until a group is picked again.
        /// </summary>
        private void OnCompCategoryChanged(object sender, EventArgs e)
        {
            if (Pick_Category.SelectedIndex == 0)
            {
                complaintCategory = "C";
                CallCategoryLabel.IsVisible = true;
                CallCategoryPicker.IsVisible = true;
                ServiceGroupPicker.SelectedIndex = 0;
                // The label text is the only visible cue of which kind of entry the form will
                // save.
                ComplaintLabel.Text = "Complaint Details*";
            }
            else if (Pick_Category.SelectedIndex == 1)
            {
                complaintCategory = "F";
                // Feedback hides the call-category controls. ButtonAddComplaint_Clicked then skips
                // the call-category check, and AddComplaint leaves out CTG_CODE.
                CallCategoryLabel.IsVisible = false;
                CallCategoryPicker.IsVisible = false;
                ServiceGroupPicker.SelectedIndex = 0;
                ComplaintLabel.Text = "Feedback Details*";
            }
        }

        /// <summary>
        /// Index 0 counts as no group, the same rule ButtonAddComplaint_Clicked applies. A pick
        /// above 0 stores its code from the parallel ServiceCodeList and loads the call categories
        /// for that group, the current complaintCategory and sitecode.
        /// </summary>
        private async void OnServiceGroupChanged(object sender, EventArgs e)
        {
            try
            {
                if (ServiceGroupPicker.SelectedIndex > 0)
                {
                    int servicegrp_Index = ServiceGroupPicker.SelectedIndex;
                    serviceCode = ServiceCodeList.ElementAt(servicegrp_Index);

                    // The lists are replaced before the fetch because GetCallCategory appends to
                    // them. The picker is emptied meanwhile, so a failed fetch leaves no category
                    // of the previous group to send.
                    CallCategoryList = new List<string>();
                    CallCategoryCodeList = new List<string>();
                    CallCategoryPicker.ItemsSource = null;

                    // Call FIND_CALL_CTG to get call category
                    await Task.Run(() => GetCallCategory(commonCls.GetServiceLink(), sitecode, complaintCategory, serviceCode,"MOB"));


                    // On failure CallCategoryPicker stays empty and no toast is shown.
                    if (WebCallstat == 0)
                    {
                        CallCategoryPicker.ItemsSource = CallCategoryList;
                        // Selecting index 0 fires OnCallCategoryChanged, which ignores it. The
                        // user must pick a later entry before a complaint can be added.
                        CallCategoryPicker.SelectedIndex = 0;
                    }
                }
                else
                {
                    // Dropping to index 0 or -1 empties the categories, so no category from an
                    // earlier group stays selectable.
                    CallCategoryPicker.ItemsSource = null;
                    CallCategoryPicker.SelectedIndex = -1;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only an index above 0 updates CallCategoryCode; a reset to 0 or -1 keeps the previous
        /// code. ButtonAddComplaint_Clicked submits a complaint only after an index above 0 has
        /// been chosen, and that choice rewrites the code first.
        /// </summary>
        private void OnCallCategoryChanged(object sender, EventArgs e)
        {
            try
            {
                if (CallCategoryPicker.SelectedIndex > 0)
                {
                    int callcategory_Index = CallCategoryPicker.SelectedIndex;
                    CallCategoryCode = CallCategoryCodeList.ElementAt(callcategory_Index);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the list when the category filter changes, combined with the current status
        /// selection. A -1 selection, such as the one Clear and OnReload_Tapped produce, sets
        /// fromReloadFlag and returns without fetching.
        /// </summary>
        private async void OnCallCatFilterChanged(object sender, EventArgs e)
        {
            try
            {
                // Status is set from indexes 1 to 3. With "ALL" (index 0) or no selection, no
                // status filter is sent.
                if (Pick_Status.SelectedIndex != -1 && Pick_Status.SelectedIndex != 0)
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

                // For a real selection, the code comes from CallCategoryFilterCodeList at index -
                // 1, which skips "ALL". The test compares the item text in upper case, so any
                // entry whose name reads "all" in any letter case also sends no category filter.
                int filter_Index = Pick_CallCategory.SelectedIndex;
                if (filter_Index != -1)
                {
                    fromReloadFlag = false;
                    if (Pick_CallCategory.SelectedItem.ToString().ToUpper() != "ALL") { callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(filter_Index - 1); }
                    else { callCatCodeFilter = ""; }
                }
                else
                {
                    fromReloadFlag = true;
                    return;
                }


                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string BfStr = commonCls.BforeHyphen(Epcode, "-");
                    if (BfStr != null && !BfStr.Equals(""))
                    {
                        Epcode = BfStr;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;
                    ViewComplaintListView.IsVisible = false;
                    // The list is replaced before the fetch because CallViewComplaints only
                    // appends to it.
                    ComplaintList = new List<DataModel.ComplaintDetails>();
                    // COMP_NO is always empty on this path. The number in Edt_ComplaintNo is
                    // cleared afterwards, so the box matches what was asked for.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, "", Status, callCatCodeFilter, sitecode,"MOB"));

                }
                // Success copies the rows into a fresh ObservableCollection for the list view.
                // Failure shows WebResponse and leaves the list view hidden.
                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                    ViewComplaintListView.IsVisible = true;

                    ObservableCollection<ComplaintDetails> CompDetails = new ObservableCollection<ComplaintDetails>();

                    ComplaintDetails[] m = ComplaintList.ToArray();

                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        CompDetails.Add(m[i]);
                    }

                    ViewComplaintListView.BindingContext = CompDetails;
                }
                else
                {
                    XFToast.ShortMessage(WebResponse);
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }
                // fromReloadFlag was set to false above. It reads true here only if a filter
                // handler saw a -1 selection while this fetch was awaited, for example when
                // OnReload_Tapped resets the pickers, and then the typed complaint number is kept.
                if(!fromReloadFlag)
                    Edt_ComplaintNo.Text = "";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does the same reload as OnCallCatFilterChanged, triggered by Pick_Status. A -1 status
        /// selection sets fromReloadFlag and returns. A -1 category selection does not stop it and
        /// simply sends no category code.
        /// </summary>
        private async void OnStatusFilterChanged(object sender, EventArgs e)
        {
            try
            {
                if (Pick_Status.SelectedIndex != -1)
                {
                    fromReloadFlag = false;
                    // Index 0 is "ALL", and indexes 1, 2 and 3 map to "P", "A" and "Y". An index
                    // above 3 keeps the earlier Status.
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
                    fromReloadFlag = true;
                    return;
                }

                int filter_Index = Pick_CallCategory.SelectedIndex;
                if (filter_Index != -1) {
                    // Uses the same index - 1 mapping past the leading "ALL" entry as
                    // OnCallCatFilterChanged.
                    if (Pick_CallCategory.SelectedItem.ToString().ToUpper() != "ALL") { callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(filter_Index - 1); }
                    else { callCatCodeFilter = ""; }
                }
                else { callCatCodeFilter = ""; }


                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string BfStr = commonCls.BforeHyphen(Epcode, "-");
                    if (BfStr != null && !BfStr.Equals(""))
                    {
                        Epcode = BfStr;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;
                    ViewComplaintListView.IsVisible = false;
                    // The list is replaced for the same reason as in the other handlers: the fetch
                    // only appends.
                    ComplaintList = new List<DataModel.ComplaintDetails>();
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, "", Status, callCatCodeFilter, sitecode,"MOB"));

                }
                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                    ViewComplaintListView.IsVisible = true;

                    ObservableCollection<ComplaintDetails> CompDetails = new ObservableCollection<ComplaintDetails>();

                    ComplaintDetails[] m = ComplaintList.ToArray();

                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        CompDetails.Add(m[i]);
                    }

                    ViewComplaintListView.BindingContext = CompDetails;
                }
                else
                {
                    XFToast.ShortMessage(WebResponse);
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }
                // As in OnCallCatFilterChanged, the number box is kept only if a -1 selection
                // reached a filter handler during the fetch.
                if (!fromReloadFlag)
                    Edt_ComplaintNo.Text = "";
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Loads the call categories for a site, complaint category and service group from
        /// FIND_CALL_CTG_MOBILE. It appends each row's CTG_NAME and CTG_CODE to CallCategoryList
        /// and CallCategoryCodeList, so the caller has to supply fresh lists. It returns 0 on
        /// success, -11 for an empty reply, and -99 or -999 for format errors and exceptions. Every
        /// return sets WebCallstat to match, and every failure sets WebResponse.
        /// </summary>
        private async Task<int> GetCallCategory(string srvcURL, string siteCode, string complaintCategory,string serviceCode,string callfrm)
        {
            try
            {
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strCallDetails += "<NewDataSet>";
                strCallDetails += "<Table>";
                strCallDetails += "<SITE_CODE>";
                strCallDetails += siteCode;
                strCallDetails += "</SITE_CODE>";
                strCallDetails += "<CATEGORY>";
                strCallDetails += complaintCategory;
                strCallDetails += "</CATEGORY>";
                strCallDetails += "<SRV_CODE>";
                strCallDetails += serviceCode;
                strCallDetails += "</SRV_CODE>";
                strCallDetails += "<CALL_FROM>";
                strCallDetails += callfrm;
                strCallDetails += "</CALL_FROM>";
                strCallDetails += "</Table>";
                strCallDetails += "</NewDataSet>";

                string sRequestXML;

                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:FIND_CALL_CTG_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:FIND_CALL_CTG_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(200);

                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_CALL_CTG_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");

                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string resasline = "";
                            try
                            {
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("FIND_CALL_CTG_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    // Unlike in GetSiteInfo, the reply is not uppercased. The tags
                                    // below must match the server's case exactly: NewDataSet,
                                    // Table, CTG_NAME and CTG_CODE.
                                    resasline = (commonCls.DecryptString(innerXml));
                                }
                            }
                            catch (Exception exx)
                            {
                                // Other exceptions while reading are swallowed. resasline stays
                                // empty, and the method reports "No Record Found.Pls Try again!!"
                                // with -11.
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    WebCallstat = -99;
                                    return -99;
                                }
                            }


                            // A reply of exactly "<NewDataSet />" counts as empty and yields -11.
                            if (resasline != null && !resasline.Equals("") && !resasline.Equals("<NewDataSet />"))
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(resasline)));


                                //Retrieving Data from XML Node
                                XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NewDataSet");

                                if (nodelist.Count > 0)
                                {
                                    foreach (var node in nodelist)
                                    {
                                        XmlNodeList RowList = ((XmlElement)node).GetElementsByTagName("Table");
                                        if (RowList.Count >= 0)
                                        {
                                            // Every row is added, even one missing both elements,
                                            // which then appears as an empty entry. call_cat_desc
                                            // and call_cat_code are page fields reused as scratch
                                            // for each row.
                                            foreach (XmlNode rw in RowList)
                                            {
                                                if (commonCls.HasElement(rw, "CTG_NAME"))
                                                    call_cat_desc = ((XmlElement)rw).GetElementsByTagName("CTG_NAME")[0].InnerText.Trim();
                                                else
                                                    call_cat_desc = "";

                                                if (commonCls.HasElement(rw, "CTG_CODE"))
                                                    call_cat_code = ((XmlElement)rw).GetElementsByTagName("CTG_CODE")[0].InnerText.Trim();
                                                else
                                                    call_cat_code = "";

                                                CallCategoryList.Add(call_cat_desc);
                                                CallCategoryCodeList.Add(call_cat_code);

                                            }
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

                    // This point is reached after every dataset element has been read. 0 therefore
                    // also covers a dataset element with no Table rows, which leaves the lists
                    // empty and gives the picker no entries.
                    WebCallstat = 0;
                    return 0;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    // HttpClient reports its 200-second timeout as TaskCanceledException. A
                    // message containing "canceled" is replaced with fixed text for the toast.
                    WebResponse = ex.Message;
                    if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                // The outer catches cover exceptions raised while building the request, such as
                // from EncryptString, with the same results as the inner ones.
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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

        /// <summary>
        /// Opens or closes the add form. Clear runs in both directions, so any typed details are
        /// lost when the switch is flipped.
        /// </summary>
        private async void AddComplain_Switch_Toggle(object sender, ToggledEventArgs e)
        {
            Clear();
            if (e.Value)
            {
                AddComplain_Layout.IsVisible = true;
                ViewComplain_Layout.IsVisible = false;

                if (ViewComplaint_Switch.IsToggled)
                {
                    // Turning the other switch off runs ViewComplaint_Switch_Toggle with false,
                    // which clears the form again and hides the list layout.
                    ViewComplaint_Switch.IsToggled = false;
                }
                // PopulateSrvcGrpAsync appends, so both lists are replaced first to keep codes and
                // descriptions at matching indexes.
                ServiceCodeList = new List<string>();
                ServiceGrpList = new List<string>();
                await Task.Run(() => PopulateSrvcGrpAsync(commonCls.GetServiceLink(), sitecode,"MOB"));

                // On failure the picker's items are not replaced and no message is shown.
                if (WebCallstat == 0)
                {
                    ServiceGroupPicker.ItemsSource = ServiceGrpList;
                    // Selecting index 0 fires OnServiceGroupChanged, which treats it as no group
                    // and empties CallCategoryPicker.
                    ServiceGroupPicker.SelectedIndex = 0;

                }
            }
            else
            {
                AddComplain_Layout.IsVisible = false;

            }
        }

        /// <summary>
        /// Opening the list view loads the category filter entries, then the complaint list using
        /// the filters as they stand. Turning it off empties ComplaintList and hides the layout.
        /// </summary>
        private async void ViewComplaint_Switch_Toggle(object sender, ToggledEventArgs e)
        {
            try
            {
                // Clear resets both filter pickers to -1 and empties Edt_ComplaintNo. Unless the
                // user changes them during the category fetch, the list request below goes out
                // with Status "ALL", no category code and no complaint number.
                Clear();
                if (e.Value)
                {
                    ViewComplain_Layout.IsVisible = true;
                    AddComplain_Layout.IsVisible = false;

                    if (AddComplain_Switch.IsToggled)
                    {
                        AddComplain_Switch.IsToggled = false;
                    }

                    string Epcode = Settings.EMPCODE;
                    if (Epcode.Contains("-"))
                    {
                        string BfStr = commonCls.BforeHyphen(Epcode, "-");
                        if (BfStr != null && !BfStr.Equals(""))
                        {
                            Epcode = BfStr;
                        }
                    }
                    if (Epcode != null)
                    {
                        waitComplaint.IsVisible = true;
                        waitComplaint.IsEnabled = true;
                        waitComplaint.IsRunning = true;
                        ViewComplaintListView.IsVisible = false;

                        // Get Filter Categories
                        CallCategoryFilterCodeList = new List<string>();
                        // Both filter lists are rebuilt and "ALL" is put back first, so the rows
                        // from GetCallCategoryFilter land at display index = code index + 1.
                        CallCategoryFilterList = new List<string>();
                        CallCategoryFilterList.Add("ALL");

                        await Task.Run(() => GetCallCategoryFilter(commonCls.GetServiceLink(), Epcode,"MOB"));

                        // On success the rebuilt list is bound to Pick_CallCategory. A -11 result
                        // shows its "No Record Found!" text. Other failures show WebResponse, or a
                        // generic message if WebResponse is empty.
                        if (WebCallstat == 0)
                        {
                            Pick_CallCategory.ItemsSource = CallCategoryFilterList;
                           
                        }
                        else if(WebCallstat==-11)
                        {
                            XFToast.ShortMessage(WebResponse);
                        }
                        else
                        {
                            if (!WebResponse.Equals(""))
                            {
                                XFToast.ShortMessage(WebResponse);
                            }
                            else
                            {
                                XFToast.ShortMessage("Error while fetching call categories!");
                            }
                        }

                        // Status follows the same index mapping as the two filter handlers.
                        if (Pick_Status.SelectedIndex != -1 && Pick_Status.SelectedIndex != 0)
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

                        // As in the two filter handlers, 1 is subtracted for the leading "ALL"
                        // entry, and "ALL" or no selection sends no category filter.
                        int filter_Index = Pick_CallCategory.SelectedIndex;
                        if (filter_Index != -1)
                        {
                            if (Pick_CallCategory.SelectedItem.ToString().ToUpper() != "ALL")
                                callCatCodeFilter = CallCategoryFilterCodeList.ElementAt(filter_Index - 1);
                            else
                                callCatCodeFilter = "";
                        }
                        else
                            callCatCodeFilter = "";

                        // The complaint number goes out as COMP_NO only when the box holds text;
                        // otherwise an empty value is sent.
                        string compNumber = "";
                        if (Edt_ComplaintNo.Text != null && Edt_ComplaintNo.Text != "")
                            compNumber = Edt_ComplaintNo.Text;

                        // The list is replaced before the fetch because CallViewComplaints only
                        // appends.
                        ComplaintList = new List<DataModel.ComplaintDetails>();
                        await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode,compNumber, Status, callCatCodeFilter, sitecode, "MOB"));

                        if (WebCallstat == 0)
                        {
                            waitComplaint.IsVisible = false;
                            waitComplaint.IsEnabled = false;
                            waitComplaint.IsRunning = false;
                            ViewComplaintListView.IsVisible = true;

                            ObservableCollection<ComplaintDetails> CompDetails = new ObservableCollection<ComplaintDetails>();

                            ComplaintDetails[] m = ComplaintList.ToArray();

                            for (int i = 0; i < ComplaintList.Count; i++)
                            {
                                CompDetails.Add(m[i]);
                            }

                            // The list view gets its own ObservableCollection copy, which is
                            // independent of ComplaintList.
                            ViewComplaintListView.BindingContext = CompDetails;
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
                else
                {
                    // Only ComplaintList is emptied. The ObservableCollection bound to the list
                    // view is a separate copy and keeps its rows.
                    if (ComplaintList.Count > 0)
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

        /// <summary>
        /// Queries COMPLINT_ACK_FILL_GRID_MOBILE with employee, complaint number, status (CONDI),
        /// category code (CONDI1) and site. It appends one ComplaintDetails per returned row to
        /// ComplaintList, which the caller must have set to a fresh list. Inside this method the
        /// parameters CompNo and Status hide the page's static CompNo and its Status field. The
        /// result codes follow GetCallCategory, with WebCallstat and WebResponse set on each
        /// outcome.
        /// </summary>
        private async Task<int> CallViewComplaints(string srvcURL, string EmpCode, string CompNo, string Status, string CallCatCode, string siteCode,string callFrom)
        {
            try
            {
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strCallDetails += "<NewDataSet>";
                strCallDetails += "<Table>";
                strCallDetails += "<EMP_CODE>";
                strCallDetails += EmpCode;
                strCallDetails += "</EMP_CODE>";
                strCallDetails += "<COMP_NO>";
                strCallDetails += CompNo;
                strCallDetails += "</COMP_NO>";
                strCallDetails += "<CONDI>";
                strCallDetails += Status;
                strCallDetails += "</CONDI>";
                strCallDetails += "<CONDI1>";
                strCallDetails += CallCatCode;
                strCallDetails += "</CONDI1>";
                strCallDetails += "<SITE_CODE>";
                strCallDetails += siteCode;
                strCallDetails += "</SITE_CODE>";
                strCallDetails += "<CALL_FROM>";
                strCallDetails += callFrom;
                strCallDetails += "</CALL_FROM>";
                strCallDetails += "</Table>";
                strCallDetails += "</NewDataSet>";

                string sRequestXML;

                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:COMPLINT_ACK_FILL_GRID_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:COMPLINT_ACK_FILL_GRID_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(200);

                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "COMPLINT_ACK_FILL_GRID_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");

                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string resasline = "";
                            try
                            {
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("COMPLINT_ACK_FILL_GRID_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    resasline = (commonCls.DecryptString(innerXml));
                                }
                            }
                            catch (Exception exx)
                            {
                                // Other exceptions while reading are swallowed, and the call ends
                                // as "No Record Found!" with -11.
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    WebCallstat = -99;
                                    return -99;
                                }
                            }

                            // A reply of exactly "<NewDataSet />" counts as no complaints and
                            // yields -11.
                            if (resasline != null && !resasline.Equals("") && !resasline.Equals("<NewDataSet />"))
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(resasline)));


                                //Retrieving Data from XML Node
                                XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NewDataSet");

                                if (nodelist.Count > 0)
                                {
                                    foreach (var node in nodelist)
                                    {
                                        XmlNodeList RowList = ((XmlElement)node).GetElementsByTagName("Table");
                                        if (RowList.Count >= 0)
                                        {
                                            foreach (XmlNode rw in RowList)
                                            {
                                                string complaintNo, pass_no, empcode, name, callcategory, remarks, status;
                                                // A row carrying MSG raises a "Technical Error"
                                                // toast but is still read and added like any other
                                                // row.
                                                if (commonCls.HasElement(rw, "MSG"))
                                                {
                                                    XFToast.ShortMessage("Technical Error");
                                                }


                                                // Any missing element is shown as "--" rather than
                                                // left empty, so every displayed field has text.
                                                if (commonCls.HasElement(rw, "COMPLAIN_NO"))
                                                    complaintNo = ((XmlElement)rw).GetElementsByTagName("COMPLAIN_NO")[0].InnerText.Trim();
                                                else
                                                    complaintNo = "--";

                                                if (commonCls.HasElement(rw, "PASSNO"))
                                                    pass_no = ((XmlElement)rw).GetElementsByTagName("PASSNO")[0].InnerText.Trim();
                                                else
                                                    pass_no = "--";

                                                if (commonCls.HasElement(rw, "EMP_CODE"))
                                                    empcode = ((XmlElement)rw).GetElementsByTagName("EMP_CODE")[0].InnerText.Trim();
                                                else
                                                    empcode = "--";

                                                if (commonCls.HasElement(rw, "NAME"))
                                                    name = ((XmlElement)rw).GetElementsByTagName("NAME")[0].InnerText.Trim();
                                                else
                                                    name = "--";

                                                if (commonCls.HasElement(rw, "CALL_CATEGORY"))
                                                    callcategory = ((XmlElement)rw).GetElementsByTagName("CALL_CATEGORY")[0].InnerText.Trim();
                                                else
                                                    callcategory = "--";

                                                if (commonCls.HasElement(rw, "REMARKS"))
                                                    remarks = ((XmlElement)rw).GetElementsByTagName("REMARKS")[0].InnerText.Trim();
                                                else
                                                    remarks = "--";

                                                if (commonCls.HasElement(rw, "STATUS"))
                                                    status = ((XmlElement)rw).GetElementsByTagName("STATUS")[0].InnerText.Trim();
                                                else
                                                    status = "--";

                                                // The row's fields map one to one onto
                                                // ComplaintDetails. OnAck_Tapped later reads
                                                // Complaint_No, Remarks and Status from the tapped
                                                // row.
                                                ComplaintList.Add(new ComplaintDetails { Complaint_No = complaintNo, Pass_No = pass_no, Emp_No = empcode, Name = name, Call_Category = callcategory, Remarks = remarks, Status = status });
                                            }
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

                    // 0 is returned once all rows are read. Rows that carried MSG are part of this
                    // result.
                    WebCallstat = 0;
                    return 0;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    WebResponse = ex.Message;
                    if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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

        /// <summary>
        /// Fetches the category filter entries for the employee from FIND_CALL_CTG_ACK_MOBILE. It
        /// appends them to the filter lists after the "ALL" entry the caller put in. The result
        /// codes and messages follow the same pattern as GetCallCategory.
        /// </summary>
        private async Task<int> GetCallCategoryFilter(string srvcURL, string EmpCode, string callFrom)
        {
            try
            {
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strCallDetails += "<NewDataSet>";
                strCallDetails += "<Table>";
                strCallDetails += "<EMP_CODE>";
                strCallDetails += EmpCode;
                strCallDetails += "</EMP_CODE>";
                strCallDetails += "<CALL_FROM>";
                strCallDetails += callFrom;
                strCallDetails += "</CALL_FROM>";
                strCallDetails += "</Table>";
                strCallDetails += "</NewDataSet>";

                string sRequestXML;

                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:FIND_CALL_CTG_ACK_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:FIND_CALL_CTG_ACK_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(200);

                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_CALL_CTG_ACK_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");

                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string resasline = "";
                            try
                            {
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("FIND_CALL_CTG_ACK_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    resasline = (commonCls.DecryptString(innerXml));
                                }
                            }
                            catch (Exception exx)
                            {
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    WebCallstat = -99;
                                    return -99;
                                }
                            }


                            if (resasline != null && !resasline.Equals("") && !resasline.Equals("<NewDataSet />"))
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(resasline)));


                                //Retrieving Data from XML Node
                                XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NewDataSet");

                                if (nodelist.Count > 0)
                                {
                                    foreach (var node in nodelist)
                                    {
                                        XmlNodeList RowList = ((XmlElement)node).GetElementsByTagName("Table");
                                        if (RowList.Count >= 0)
                                        {
                                            foreach (XmlNode rw in RowList)
                                            {
                                                // A missing SRV_CTG or CTG_NAME becomes an empty
                                                // string. The row is still added, so the two lists
                                                // stay the same length.
                                                string ctgCode, ctgName;
                                                if (commonCls.HasElement(rw, "SRV_CTG"))
                                                    ctgCode = ((XmlElement)rw).GetElementsByTagName("SRV_CTG")[0].InnerText.Trim();
                                                else
                                                    ctgCode = "";

                                                if (commonCls.HasElement(rw, "CTG_NAME"))
                                                    ctgName = ((XmlElement)rw).GetElementsByTagName("CTG_NAME")[0].InnerText.Trim();
                                                else
                                                    ctgName = "";

                                                // The value read from SRV_CTG goes into the code
                                                // list and the value read from CTG_NAME goes into
                                                // the display list. The codes are what is sent as
                                                // CONDI1.
                                                CallCategoryFilterCodeList.Add(ctgCode);
                                                CallCategoryFilterList.Add(ctgName);
                                            }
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

                    WebCallstat = 0;
                    return 0;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    WebResponse = ex.Message;
                    if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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

        /// <summary>
        /// Loads the service groups for a site from FIND_SRV_GRP_MOBILE. It appends each row's
        /// SRV_CODE and SERVICE_DESC to ServiceCodeList and ServiceGrpList at the same index, so
        /// the caller must replace both lists first. The result codes follow GetCallCategory.
        /// </summary>
        private async Task<int> PopulateSrvcGrpAsync(string srvcURL, string siteCode,string callfrm)
        {
            try
            {
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strCallDetails += "<NewDataSet>";
                strCallDetails += "<Table>";
                strCallDetails += "<SITE_CODE>";
                strCallDetails += siteCode;
                strCallDetails += "</SITE_CODE>";
                strCallDetails += "<CALL_FROM>";
                strCallDetails += callfrm;            //"MOB"
                strCallDetails += "</CALL_FROM>";
                strCallDetails += "</Table>";
                strCallDetails += "</NewDataSet>";

                string sRequestXML;

                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:FIND_SRV_GRP_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:FIND_SRV_GRP_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(200);

                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_SRV_GRP_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");

                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string resasline = "";
                            try
                            {
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("FIND_SRV_GRP_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    resasline = (commonCls.DecryptString(innerXml));
                                }
                            }
                            catch (Exception exx)
                            {
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    WebCallstat = -99;
                                    return -99;
                                }
                            }


                            if (resasline != null && !resasline.Equals("") && !resasline.Equals("<NewDataSet />"))
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(resasline)));


                                //Retrieving Data from XML Node
                                XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NewDataSet");

                                if (nodelist.Count > 0)
                                {
                                    foreach (var node in nodelist)
                                    {
                                        XmlNodeList RowList = ((XmlElement)node).GetElementsByTagName("Table");
                                        if (RowList.Count >= 0)
                                        {
                                            foreach (XmlNode rw in RowList)
                                            {
                                                // srvc_code and srvc_desc are page fields reused for
                                                // each row. Missing elements become empty strings,
                                                // and the row is still added.
                                                if (commonCls.HasElement(rw, "SRV_CODE"))
                                                    srvc_code = ((XmlElement)rw).GetElementsByTagName("SRV_CODE")[0].InnerText.Trim();
                                                else
                                                    srvc_code = "";

                                                if (commonCls.HasElement(rw, "SERVICE_DESC"))
                                                    srvc_desc = ((XmlElement)rw).GetElementsByTagName("SERVICE_DESC")[0].InnerText.Trim();
                                                else
                                                    srvc_desc = "";

                                                ServiceCodeList.Add(srvc_code);
                                                ServiceGrpList.Add(srvc_desc);

                                            }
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

                    WebCallstat = 0;
                    return 0;
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    WebResponse = ex.Message;
                    if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            // The clear button resets the add form and the list filters alike.
            Clear();
        }

        /// <summary>
        /// Resets the form and both filters. Each SelectedIndex change that differs from the
        /// current one fires its handler. Pick_Category at 0 runs OnCompCategoryChanged,
        /// ServiceGroupPicker at 0 empties the call categories, and the -1 filter selections make
        /// the filter handlers set fromReloadFlag and return without a fetch.
        /// </summary>
        private void Clear()
        {
            Pick_Category.SelectedIndex = 0;
            ServiceGroupPicker.SelectedIndex = 0;
            CallCategoryPicker.SelectedIndex = -1;

            Edt_ComplaintDetails.Text = "";
            Edt_ComplaintNo.Text = "";
            Pick_CallCategory.SelectedIndex = -1;
            Pick_Status.SelectedIndex = -1;

            // The spinner is stopped here too, so each caller of Clear starts with it hidden.
            waitComplaint.IsEnabled = false;
            waitComplaint.IsRunning = false;
            waitComplaint.IsVisible = false;

        }

        /// <summary>
        /// Validates the add form and submits it through AddComplaint. AddFlag makes a second tap
        /// return at once while a submission runs, and each validation failure resets the flag
        /// before returning.
        /// </summary>
        private async void ButtonAddComplaint_Clicked(object sender, EventArgs e)
        {

            if (AddFlag)
            {
                return;
            }

            try {
                AddFlag = true;

                if (Pick_Category == null || Pick_Category.SelectedIndex == -1)
                {
                    XFToast.ShortMessage("Please select complaint category!");
                    AddFlag = false;
                    return;
                }

                // Index 0 of the service group picker counts as no selection, matching
                // OnServiceGroupChanged.
                if (ServiceGroupPicker.SelectedItem == null || ServiceGroupPicker.SelectedIndex == -1 || ServiceGroupPicker.SelectedIndex == 0)
                {
                    XFToast.ShortMessage("Please select service group!");
                    AddFlag = false;
                    return;
                }

                // A call category is required only for complaints ("C"). For feedback the picker
                // is hidden and no category is sent.
                if (complaintCategory.Equals("C") && (CallCategoryPicker == null || CallCategoryPicker.SelectedIndex == -1 || CallCategoryPicker.SelectedIndex == 0))
                {
                    XFToast.ShortMessage("Please select call category!");
                    AddFlag = false;
                    return;
                }

                // Text of only whitespace counts as empty, but the untrimmed text is what gets
                // sent.
                if (Edt_ComplaintDetails == null || Edt_ComplaintDetails.Text.Trim() == "")
                {
                    XFToast.ShortMessage("Please enter complaint details!");
                    AddFlag = false;
                    return;
                }

                waitComplaint.IsEnabled = true;
                waitComplaint.IsRunning = true;
                waitComplaint.IsVisible = true;
                complaintRemarks = Edt_ComplaintDetails.Text;

                // compNo is the fixed value "1". epcode is the uppercased, hyphen-trimmed code
                // from InitSiteInfo, and serviceCode and CallCategoryCode come from the picker
                // handlers.
                await Task.Run(() => AddComplaint(commonCls.GetServiceLink(), "1", epcode, serviceCode, complaintCategory, CallCategoryCode, complaintRemarks, sitecode));

                // Clear runs on every outcome, so a failed submission also empties the entered
                // details after showing its message.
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
                else
                {
                    XFToast.ShortMessage(WebResponse);
                    Clear();
                }
                AddFlag = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves a complaint or feedback through COMPL_SAVE_MOBILE. It succeeds only when the
        /// decrypted reply equals "SUCCESS" in any letter case. An empty reply gives -11 and any
        /// other text gives -999, both with "Error" as the message.
        /// </summary>
        private async Task<int> AddComplaint(string srvcURL, string compNo, string employeeCode, string serviceCode, string compCategory, string CallCategoryCode, string compRemarks,string siteCode)
        {
            try
            {
                String strCallDetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                // Only the "C" shape carries CTG_CODE. Any other category sends the same fields
                // without it.
                if (compCategory.Equals("C"))
                {
                    strCallDetails += "<NewDataSet>";
                    strCallDetails += "<Table>";
                    strCallDetails += "<COMP_NO>";
                    strCallDetails += compNo;
                    strCallDetails += "</COMP_NO>";
                    strCallDetails += "<EMP_CODE>";
                    strCallDetails += employeeCode;
                    strCallDetails += "</EMP_CODE>";
                    strCallDetails += "<SERVICE_CODE>";
                    strCallDetails += serviceCode;
                    strCallDetails += "</SERVICE_CODE>";
                    strCallDetails += "<CATEGORY>";
                    strCallDetails += compCategory;
                    strCallDetails += "</CATEGORY>";
                    strCallDetails += "<CTG_CODE>";
                    strCallDetails += CallCategoryCode;
                    strCallDetails += "</CTG_CODE>";
                    strCallDetails += "<RES_REMARKS>";
                    // The remarks are free text typed by the user. SecurityElement.Escape turns <,
                    // >, &, double quotes and apostrophes into entities so the payload stays
                    // well-formed XML; for example, "A & B" goes out as "A &amp; B".
                    strCallDetails += System.Security.SecurityElement.Escape(compRemarks);
                    strCallDetails += "</RES_REMARKS>";
                    strCallDetails += "<SITE_CODE>";
                    strCallDetails += siteCode;
                    strCallDetails += "</SITE_CODE>";                    
                    strCallDetails += "</Table>";
                    strCallDetails += "</NewDataSet>";
                }
                else
                {
                    strCallDetails += "<NewDataSet>";
                    strCallDetails += "<Table>";
                    strCallDetails += "<COMP_NO>";
                    strCallDetails += compNo;
                    strCallDetails += "</COMP_NO>";
                    strCallDetails += "<EMP_CODE>";
                    strCallDetails += employeeCode;
                    strCallDetails += "</EMP_CODE>";
                    strCallDetails += "<SERVICE_CODE>";
                    strCallDetails += serviceCode;
                    strCallDetails += "</SERVICE_CODE>";
                    strCallDetails += "<CATEGORY>";
                    strCallDetails += compCategory;
                    strCallDetails += "</CATEGORY>";                    
                    strCallDetails += "<RES_REMARKS>";
                    strCallDetails += System.Security.SecurityElement.Escape(compRemarks);
                    strCallDetails += "</RES_REMARKS>";
                    strCallDetails += "<SITE_CODE>";
                    strCallDetails += siteCode;
                    strCallDetails += "</SITE_CODE>";                    
                    strCallDetails += "</Table>";
                    strCallDetails += "</NewDataSet>";
                }

                string sRequestXML;

                sRequestXML = ("<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:COMPL_SAVE_MOBILE>" + "<tem:DATA>");
                sRequestXML = (sRequestXML + commonCls.EncryptString(strCallDetails));
                sRequestXML = (sRequestXML + "</tem:DATA>" + "<tem:DEVICE_ID>" + Settings.DEVICE_IM_NO + "</tem:DEVICE_ID>" + "</tem:COMPL_SAVE_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>");

                try
                {
                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(200);

                        client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "COMPL_SAVE_MOBILE\"");
                        var content = new System.Net.Http.StringContent(sRequestXML, System.Text.Encoding.UTF8, "text/xml");

                        using (var responseData = await client.PostAsync(srvcURL, content).ConfigureAwait(false))
                        {
                            var responseBodyAsText = await responseData.Content.ReadAsStringAsync().ConfigureAwait(false);

                            string resasline = "";
                            try
                            {
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(responseBodyAsText)))
                                {
                                    reader.ReadToFollowing("COMPL_SAVE_MOBILEResult");
                                    string innerXml = reader.ReadInnerXml();
                                    resasline = (commonCls.DecryptString(innerXml));
                                }
                            }
                            catch (Exception exx)
                            {
                                // Other exceptions while reading leave resasline empty, and the
                                // method returns -11 with "Error".
                                if (exx.Message.Contains("task cancelled"))
                                {
                                    WebResponse = "Server was not connected!!";
                                    WebCallstat = -99;
                                    return -99;
                                }
                            }

                            if (resasline != null && !resasline.Equals(""))
                            {
                                // For example, a reply of "Success" becomes "SUCCESS" and returns
                                // 0, while "FAILED" falls through to the -999 result below.
                                if (resasline.ToUpper().Equals("SUCCESS"))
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

                            WebResponse = "Error";
                            WebCallstat = -999;
                            return -999;
                        }
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException ex)
                {
                    WebResponse = ex.Message;
                    if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                if (WebResponse.Contains("canceled")) { WebResponse = "Not Connect with Server!!"; }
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
        /// <summary>
        /// Opens the acknowledgement popup for a tapped row after copying its number, remarks and
        /// status into the static fields. The cast expects the sender to be an Image whose
        /// BindingContext is the row's ComplaintDetails.
        /// </summary>
        private async void OnAck_Tapped(object sender, EventArgs e)
        {
            var inf = (sender as Image).BindingContext as DataModel.ComplaintDetails;

            CompNo = inf.Complaint_No;
            Remarks = inf.Remarks;
            Ack_Status = inf.Status;

            // Status is compared exactly and case-sensitively. "PENDING" and "COMPLETED" only show
            // a toast, and any other value, including the "--" used for a missing status, opens
            // ComplaintAckShowMob. The statics are set even when no popup opens.
            if (Ack_Status.Equals("PENDING"))
            {
                XFToast.ShortMessage("Your complaint hasn't been attended yet");

            }
            else if (Ack_Status.Equals("COMPLETED"))
            {
                XFToast.ShortMessage("Complaint is Resolved,Can't Reopen!!");
            }
            else
                await PopupNavigation.Instance.PushAsync(new ComplaintAckShowMob(), true);
        }

        /// <summary>
        /// Looks up one complaint by the number typed in Edt_ComplaintNo, without the current
        /// status and category filters.
        /// </summary>
        private async void OnReload_Tapped(object sender, EventArgs e)
        {
            try
            {
                string complaintNo;
                if (Edt_ComplaintNo.Text != null && Edt_ComplaintNo.Text != "")
                    complaintNo = Edt_ComplaintNo.Text;
                else
                {
                    // An empty box stops here with an alert, and nothing is fetched.
                    await this.DisplayAlert("Alert", "Please enter complaint no.", "OK");
                    return;
                }
                string Epcode = Settings.EMPCODE;
                if (Epcode.Contains("-"))
                {
                    string BfStr = commonCls.BforeHyphen(Epcode, "-");
                    if (BfStr != null && !BfStr.Equals(""))
                    {
                        Epcode = BfStr;
                    }
                }
                if (Epcode != null)
                {
                    waitComplaint.IsVisible = true;
                    waitComplaint.IsEnabled = true;
                    waitComplaint.IsRunning = true;
                    ViewComplaintListView.IsVisible = false;
                    ComplaintList = new List<DataModel.ComplaintDetails>();
                    // Only COMP_NO carries a value from the user. Status is fixed to "ALL" and the
                    // category code is empty.
                    await Task.Run(() => CallViewComplaints(commonCls.GetServiceLink(), Epcode, complaintNo, "ALL", "", sitecode,"MOB"));

                }
                if (WebCallstat == 0)
                {
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                    ViewComplaintListView.IsVisible = true;

                    ObservableCollection<ComplaintDetails> CompDetails = new ObservableCollection<ComplaintDetails>();

                    ComplaintDetails[] m = ComplaintList.ToArray();

                    for (int i = 0; i < ComplaintList.Count; i++)
                    {
                        CompDetails.Add(m[i]);
                    }

                    ViewComplaintListView.BindingContext = CompDetails;
                }
                else
                {
                    XFToast.ShortMessage(WebResponse);
                    waitComplaint.IsVisible = false;
                    waitComplaint.IsEnabled = false;
                    waitComplaint.IsRunning = false;
                }


                // Setting both filters to -1 fires their handlers when the index changes. They see
                // -1, set fromReloadFlag and return, so no second fetch replaces the result and
                // the typed number stays in the box.
                Pick_CallCategory.SelectedIndex = -1;
                Pick_Status.SelectedIndex = -1;
            }
            catch (Exception)
            {
            }
        }
    }
}
