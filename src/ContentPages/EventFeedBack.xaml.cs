/*
 * Shows a list of events fetched from a SOAP web service and lets the user send a rating and
 * remark for one of them. GetEventsDetail and CallEventFeedBack run on a worker thread through
 * Task.Run. They report back only through the shared fields webCallStat and webRespStr, which the
 * UI code reads after the await: 0 is success, -11 means no records, and -1, -99 or -999 come with
 * a message in webRespStr. The load appends to EventsDetails_list, so that list must be replaced
 * with a fresh one before each call. The page then copies the list into an ObservableCollection
 * and sets it as BindingContext, and after a successful send RefreshList repeats the load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TOWNSHIP_APP.Helpers;
using TOWNSHIP_APP.DataModel;
using PCLStorage;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventFeedBack : ContentPage
	{
        /// <summary>
        /// Filled row by row by GetEventsDetail. InitEventsDetail and RefreshList replace it with
        /// an empty list before each load, so rows from an earlier load are not kept.
        /// </summary>
        List<Eventinfo_Model> EventsDetails_list;
        Commons commonCls = new Commons();
        /// <summary>
        /// Result code of the last web call. GetEventsDetail or CallEventFeedBack writes it, and
        /// the UI reads it after the await instead of their return values. It starts at -1 until
        /// the first call sets it.
        /// </summary>
        int webCallStat = -1;
        /// <summary>
        /// Message that goes with webCallStat. The else branches toast it as it is, so for -1 it is
        /// the server's own text and after an exception it is the exception message.
        /// </summary>
        string webRespStr = "";
       
        /// <summary>
        /// Scratch values for the row being parsed in GetEventsDetail. Each is reassigned for every
        /// Table element, either from the element or as an empty string, before the model is built.
        /// </summary>
        string ev_No = "";
        string ev_Name = "";
        string ev_Type = "";
        string ev_Date = "";
        string ev_StartDate = "";
        string ev_EndDate = "";
        string ev_Township = "";
        string ev_Image = "";
        string ev_Facility = "";
        string ev_Remarks = "";
        /// <summary>
        /// Parts of ENTRY_DATE, used only while it is rewritten into day/month/year order.
        /// </summary>
        string day = "";
        string month = "";
        string year = "";
        bool FeedbackFlag = false;

        /// <summary>
        /// The list stays hidden and the wait stack shown until a load succeeds. InitEventsDetail
        /// is async void, so the constructor returns before any data arrives.
        /// </summary>
        public EventFeedBack ()
		{
			InitializeComponent ();

            EventDetailslistView.IsVisible = false;
            waitCycleStack.IsVisible = true;
            InitEventsDetail ();
			
		}

        /// <summary>
        /// Runs the first load. When IsNetworkAvailable is false nothing else happens: no message
        /// is shown, the wait stack stays visible and the list stays hidden.
        /// </summary>
        private async void InitEventsDetail()
        {
            if(commonCls.IsNetworkAvailable())
            {
                waitCycleEvFeed.IsEnabled = true;
                waitCycleEvFeed.IsVisible = true;
                waitCycleEvFeed.IsRunning = true;
                EventsDetails_list = new List<Eventinfo_Model>();

                // Only the first three characters of SITENAME are sent as the site code. SITENAME
                // must be at least three characters long, or Substring throws before the call.
                string Sitename = Settings.SITENAME.Substring(0,3);
                // Task.Run unwraps the async method's task, so this awaits the whole request and
                // parsing, not just its start. The code after it resumes on the page's context,
                // where the controls may be touched.
                await Task.Run(() => GetEventsDetail(commonCls.GetServiceLink(), Sitename));

                // Branches on the shared status rather than on the returned int. -99 and any other
                // code are handled alike, by showing webRespStr.
                if (webCallStat == 0) {
                    try {
                        EventDetailslistView.IsVisible = true;
                        waitCycleStack.IsVisible = false;

                        ObservableCollection<Eventinfo_Model> Events_List = new ObservableCollection<Eventinfo_Model>();
                        // Copies the rows into the collection in the order the server sent them.
                        Eventinfo_Model[] EventsArr = EventsDetails_list.ToArray();
                        for (int I=0; I<EventsDetails_list.Count; I++)
                        {
                            Events_List.Add(EventsArr[I]);
                        }
                            
                        // The whole page binds to the collection, replacing whatever it was bound
                        // to before.
                        this.BindingContext = Events_List;
                        waitCycleEvFeed.IsEnabled = false;
                        waitCycleEvFeed.IsVisible = false;
                        waitCycleEvFeed.IsRunning = false;
                    } catch (Exception) { }
                }
                else if (webCallStat == -11) {
                    // The list stays hidden in this branch and the ones below it, since only
                    // success swaps it in for the wait stack.
                    XFToast.LongMessage("No Record Found !!");
                    waitCycleEvFeed.IsEnabled = false;
                    waitCycleEvFeed.IsVisible = false;
                    waitCycleEvFeed.IsRunning = false;
                }
                else if (webCallStat == -99) {
                    XFToast.LongMessage(webRespStr);
                    waitCycleEvFeed.IsEnabled = false;
                    waitCycleEvFeed.IsVisible = false;
                    waitCycleEvFeed.IsRunning = false;
                }
                else {
                    XFToast.LongMessage(webRespStr);
                    waitCycleEvFeed.IsEnabled = false;
                    waitCycleEvFeed.IsVisible = false;
                    waitCycleEvFeed.IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Handles Send for one row. The tapped button's BindingContext is that row's
        /// Eventinfo_Model, and the event number, rating and remark are read from it, checked and
        /// posted.
        /// </summary>
        async void ButtonClicked(object sender, EventArgs e)
        {

            // Guard against double taps. FeedbackFlag stays set while a send and the reload after
            // it are in flight and is cleared on every exit path, including validation failures
            // and exceptions. A new early return must clear it too, or Send stops working for the
            // rest of the page's life.
            if (FeedbackFlag)
                return;
            
            try {
                FeedbackFlag = true;

                var button = (sender as Button);

                // If the button's context is not an Eventinfo_Model, selected is null and the next
                // member access throws. The catch at the end then clears FeedbackFlag without any
                // message.
                Eventinfo_Model selected = button.BindingContext as Eventinfo_Model;

                //-- Parameters for Sending Eventfeedback data to Web service

                string Sitecode = Settings.SITENAME;
                // After the hyphen handling below, EMPCODE is sent twice: as EMP_CODE and as
                // LOGUSER.
                string Empcode = Settings.EMPCODE;
                
                //-- Proper EMPCODE parameter to send for web service operation 

                if (Empcode.Contains("-"))
                {
                    // For a code with a hyphen, the text returned by BforeHyphen replaces it only
                    // when that text is non-null and non-empty. Otherwise the full code, hyphen
                    // included, is sent.
                    string EmpcodeBeforeHyphen = commonCls.BforeHyphen(Empcode, "-");
                    if (EmpcodeBeforeHyphen != null && !EmpcodeBeforeHyphen.Equals(""))
                    {
                        Empcode = EmpcodeBeforeHyphen;
                    }
                }
                
                //-- Fetch all values from page

                string EvntNo = selected.Event_No;
                // Rating and remark come from the row model, where GetEventsDetail set both to
                // empty strings. If either is null, ToString throws and the catch clears the flag
                // with no message.
                string EvntRate = selected.Event_UserRating.ToString();
                string Evnt_remrk = selected.Event_UserRemarks.ToString();




                // An empty event number comes from a Table row that had no EventNo element.
                if (EvntNo == null || EvntNo == "" ) {
                    XFToast.ShortMessage("Error fetching event number");
                    FeedbackFlag = false;
                    return;
                }

                //-- if event rate picker has default value "--" 
                //-- then Return Function by showing Error message "Please select rating" 
                //-- else proceed to converting Rating (in String) to Integer 

                if (EvntRate.Equals("Poor")) {
                    // The labels map to a 1 to 5 score sent as text; for example, "Good" becomes
                    // "4".
                    EvntRate = "1";
                }
                else if (EvntRate.Equals("Fair")) {
                    EvntRate = "2";
                }
                else if (EvntRate.Equals("Average")) {
                    EvntRate = "3";
                }
                else if (EvntRate.Equals("Good")) {
                    EvntRate = "4";
                }
                else if(EvntRate.Equals("Excellent")) {
                    EvntRate = "5";
                }
                else if (EvntRate.Equals("--") || EvntRate.Equals("") || EvntRate.Equals(null)) {
                    // A freshly loaded row has an empty rating and lands here, so a row cannot be
                    // sent until a rating is picked.
                    XFToast.ShortMessage("Please select rating");
                    FeedbackFlag = false;
                    return;
                }

                //-- if event remarks Entry box has no text 
                //-- then Return Function by showing Error message "Please enter remarks" 

                if (Evnt_remrk == null || Evnt_remrk == "") {
                    // Only empty text is refused; a remark made only of spaces is sent.
                    XFToast.ShortMessage("Please enter remarks");
                    FeedbackFlag = false;
                    return;
                }

                // The site code is the first three characters of SITENAME, as in the load. Empcode
                // also serves as the logged user, and the call source is the fixed text "Mobile".
                await Task.Run(() => CallEventFeedBack(commonCls.GetServiceLink(), EvntNo, Empcode, EvntRate, Evnt_remrk, Sitecode.Substring(0, 3), Empcode, "Mobile"));

                // Only the exact reply "Success" gives 0. Any other non-empty reply gives -1 with
                // the server's text, which the else branch shows.
                if (webCallStat == 0)
                {
                    XFToast.ShortMessage("Feedback added successfully");
                    // On success the whole list is fetched again and rebound. Any rating or remark
                    // typed into other rows is lost. Send stays blocked until the reload is done.
                    await RefreshList();
                    FeedbackFlag = false;
                }
                else if (webCallStat == -11)
                {
                    // Empty reply: webRespStr holds the no-record text that CallEventFeedBack set.
                    XFToast.LongMessage(webRespStr);
                    FeedbackFlag = false;
                }
                else
                {
                    // Covers -1 and -99, including request failures whose exception message became
                    // webRespStr.
                    XFToast.LongMessage(webRespStr);
                    FeedbackFlag = false;
                }
                
            } catch (Exception) {
                // Any exception ends here with no message, including one thrown inside
                // RefreshList. Clearing the flag keeps Send usable.
                FeedbackFlag = false;
            }
        }

        /// <summary>
        /// Builds the feedback record, wraps it in a SOAP request and posts it. The return value
        /// matches webCallStat, but ButtonClicked reads only webCallStat.
        /// </summary>
        async Task<int> CallEventFeedBack(string srvcURL, string evntNo, string empcode1, string evntRate, string evnt_remrk, string sitecode,string Usercode,string Callfrm)
        {

            try {
                // Only the remark is escaped, by SecurityElement.Escape, which turns <, >, &,
                // quotes and apostrophes into entities. The other values are inserted as they are,
                // so they must not contain XML markup.
                string encryptXmlData = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                encryptXmlData += "<NewDataSet>";
                encryptXmlData += "<Table>";
                encryptXmlData += "<EVENT_NO>";
                encryptXmlData += evntNo;
                encryptXmlData += "</EVENT_NO>";
                encryptXmlData += "<EMP_CODE>";
                encryptXmlData += empcode1;
                encryptXmlData += "</EMP_CODE>";
                encryptXmlData += "<EVENT_RATE>";
                encryptXmlData += evntRate;
                encryptXmlData += "</EVENT_RATE>";
                encryptXmlData += "<EVE_REMARK>";
                encryptXmlData += System.Security.SecurityElement.Escape(evnt_remrk);
                encryptXmlData += "</EVE_REMARK>";
                encryptXmlData += "<SITE_CODE>";
                encryptXmlData += sitecode;
                encryptXmlData += "</SITE_CODE>";
                encryptXmlData += "<LOGUSER>";
                encryptXmlData += Usercode;
                encryptXmlData += "</LOGUSER>";
                encryptXmlData += "<CALL_FROM>";
                encryptXmlData += Callfrm;
                encryptXmlData += "</CALL_FROM>";
                encryptXmlData += "</Table>";
                encryptXmlData += "</NewDataSet>";



                // The record is sent as the output of commonCls.EncryptString inside tem:DATA,
                // next to an empty DEVICE_ID. The namespace and the SOAPAction prefix both come
                // from Commons.
                string soapStr = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">";
                soapStr += "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:EVENT_INFO_FEEDBACK_SAVE_MOBILE>" + "<tem:DATA>" + commonCls.EncryptString(encryptXmlData) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>" + "</tem:EVENT_INFO_FEEDBACK_SAVE_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>";
                

                using (var client = new HttpClient()) {
                    // A new HttpClient is created for each call, with a 200-second timeout. When
                    // the timeout expires, PostAsync throws, and the outer catch stores the
                    // exception message with -99.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "EVENT_INFO_FEEDBACK_SAVE_MOBILE" + "\"");

                    StringContent content = new StringContent(soapStr, Encoding.UTF8, "text/xml");

                    using (var responseData = await client.PostAsync(srvcURL, content)) {

                        String responseString = await responseData.Content.ReadAsStringAsync();
                        String responseDataString = "";

                        //-- Reading xml data from responsed Soap file
                        //-- And exception handling if invalid response getting from server
                        try {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(responseString))) {
                                // The payload is the inner XML of the first
                                // EVENT_INFO_FEEDBACK_SAVE_MOBILEResult element, passed through
                                // commonCls.DecryptString. A reply that XmlReader cannot parse
                                // lands in the catch below.
                                reader.ReadToFollowing("EVENT_INFO_FEEDBACK_SAVE_MOBILEResult");
                                string data = reader.ReadInnerXml();
                                responseDataString = commonCls.DecryptString(data);
                            }
                        } catch (Exception e) {
                            // Both branches give -99. Only the message differs, depending on
                            // whether the exception text contains "task cancelled".
                            if (e.Message.Contains("task cancelled")) {
                                webRespStr = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            } else {
                                webRespStr = "Invalid response from server";
                                webCallStat = -99;
                                return -99;
                            }
                        }
                        //reading data respons from soap data completed.

                        if (responseDataString.Contains("<MSG>")) {
                            // A decoded reply that contains <MSG> counts as a server error,
                            // whatever else it holds.
                            webRespStr = "Invalid response from server";
                            webCallStat = -99;
                            return - 99;
                        } else {
                            // An empty reply or an empty NewDataSet gives -11. Otherwise the text
                            // is compared exactly with "Success".
                            if (!responseDataString.Equals("") && !responseDataString.Equals("<NewDataSet />")) {

                                if (responseDataString.Equals("Success")) {
                                    webRespStr = responseDataString;
                                    webCallStat = 0;
                                } else {
                                    webRespStr = responseDataString;
                                    webCallStat = -1;
                                    return -1;
                                }
                            }
                            else{
                                webRespStr = "No Record Found !!";
                                webCallStat = -11;
                                return -11;
                            }
                        }
                    }

                }
                // Reached only after the "Success" branch, which sets status 0 but does not
                // return.
                webCallStat = 0;
                return 0;
            } catch (Exception ex) { webRespStr = ex.Message; webCallStat = -99;  return -99; }
        }

        /// <summary>
        /// Clears the local image folder, then asks the service for the events of one site. Each
        /// Table element of the decoded reply becomes an Eventinfo_Model appended to
        /// EventsDetails_list, and any picture is written to the folder first.
        /// </summary>
        async Task<int> GetEventsDetail(string srvcURL, string Sitename)
        {

            try {

                //-- To remove old images from phone storage
                //-- and created new cotainer to store images fetched from system.

                string folderName = "EVENT_PHOTOS2";
                // EVENT_PHOTOS2 in app local storage is deleted and created again on every load,
                // so the previous load's images are gone before the new rows point at new files. A
                // failure here ends the load with -99 from the outer catch.
                IFolder folder = FileSystem.Current.LocalStorage;

                if ((await folder.CheckExistsAsync(folderName)) == ExistenceCheckResult.FolderExists)
                {
                    IFolder folder2 = (await folder.GetFolderAsync(folderName));
                    await folder2.DeleteAsync();
                }

                folder = await folder.CreateFolderAsync(folderName, CreationCollisionOption.ReplaceExisting);

                string encryptXmlData = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                encryptXmlData += "<NewDataSet>";
                encryptXmlData += "<Table>";
                encryptXmlData += "<SITE_CODE>";
                encryptXmlData += Sitename;
                encryptXmlData += "</SITE_CODE>";
                encryptXmlData += "<CALL_FROM>";
                // The call source here is "MOB", not the "Mobile" sent with feedback.
                encryptXmlData += "MOB";
                encryptXmlData += "</CALL_FROM>";
                encryptXmlData += "</Table>";
                encryptXmlData += "</NewDataSet>";
                
                //-- XML Base SOAP Request
                
                string soapStr = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">";
                soapStr += "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:EVENT_INFO_FEEDBACK_VIEW_MOBILE>" + "<tem:DATA>" + commonCls.EncryptString(encryptXmlData) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>" + "</tem:EVENT_INFO_FEEDBACK_VIEW_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>";
                
                //-- End of web service call request

                //-- Receiving web service response and change it to readable format

                using (var client = new HttpClient()) {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "EVENT_INFO_FEEDBACK_VIEW_MOBILE" + "\"");
                    StringContent content = new StringContent(soapStr, Encoding.UTF8, "text/xml");

                    using (var responseData = await client.PostAsync(srvcURL, content)) {
                        String responseString = await responseData.Content.ReadAsStringAsync();
                        String responseDataString = "";

                        //-- Reading xml data from responsed Soap file
                        //-- And exception handling if invalid response getting from server
                        try {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(responseString))) {
                                // The reply is handled as in CallEventFeedBack, except that an
                                // exception message containing "task cancelled" gives -999 instead
                                // of -99.
                                reader.ReadToFollowing("EVENT_INFO_FEEDBACK_VIEW_MOBILEResult");
                                string data = reader.ReadInnerXml();
                                responseDataString = commonCls.DecryptString(data);
                            }
                        } catch (Exception e) {
                            if (e.Message.Contains("task cancelled")) {
                                webCallStat = -999;
                                webRespStr = "Server was not connected!!";
                                return -999;
                            } else {
                                webCallStat = -99;
                                webRespStr = "Invalid response from server";
                                return -99;
                            }
                        }
                        //reading data respons from soap data completed.
                       
                        //-- If response recived from server has invalid format
                        //-- And if no event found in server

                        if (responseDataString.Contains("<MSG>")) {
                            webRespStr = "Invalid response from server";
                            webCallStat = -99;
                            return -99;
                        } else {
                            // An empty reply or an empty NewDataSet gives -11 and leaves the list
                            // empty.
                            if (!responseDataString.Equals("") && !responseDataString.Equals("<NewDataSet />"))
                            {
                                XmlDocument xDoc = new XmlDocument();
                                xDoc.Load(XmlReader.Create(new System.IO.StringReader(responseDataString)));

                                // Every NewDataSet element and every Table element below it is
                                // read, and rows from all of them are appended in document order.
                                XmlNodeList nodes = xDoc.GetElementsByTagName("NewDataSet");
                                if (nodes.Count > 0) {
                                    
                                    foreach (XmlElement node in nodes) {
                                        
                                        XmlNodeList tblNodes = node.GetElementsByTagName("Table");
                                        if (tblNodes.Count >= 0)
                                        {
                                            foreach (XmlNode eventNode in tblNodes) {

                                                // A row that throws while being read is skipped
                                                // without a message, and the remaining rows still
                                                // load.
                                                try {

                                                // GetElementsByTagName searches all descendants and
                                                // the first match is used. A missing element becomes
                                                // an empty string.
                                                if (commonCls.HasElement(eventNode, "EventNo"))
                                                    ev_No = ((XmlElement)eventNode).GetElementsByTagName("EventNo")[0].InnerText.Trim();
                                                else ev_No = "";

                                                if (commonCls.HasElement(eventNode, "InfoName"))
                                                    ev_Name = ((XmlElement)eventNode).GetElementsByTagName("InfoName")[0].InnerText.Trim();
                                                else ev_Name = "";

                                                if (commonCls.HasElement(eventNode, "InfoType"))
                                                    ev_Type = ((XmlElement)eventNode).GetElementsByTagName("InfoType")[0].InnerText.Trim();
                                                else ev_Type = "";

                                                if (commonCls.HasElement(eventNode, "ENTRY_DATE"))
                                                {
                                                    ev_Date = ((XmlElement)eventNode).GetElementsByTagName("ENTRY_DATE")[0].InnerText.Trim();
                                                    // ENTRY_DATE is expected to begin as YYYY-MM-DD.
                                                    // Characters 0-3, 5-6 and 8-9 are rearranged, so
                                                    // that beginning becomes "DD/MM/YYYY". Text shorter
                                                    // than ten characters makes Substring throw, and the
                                                    // catch below drops the row.
                                                    day = ev_Date.Substring(8, 2);
                                                    month = ev_Date.Substring(5, 2);
                                                    year = ev_Date.Substring(0, 4);
                                                    ev_Date = day + "/" + month + "/" + year;
                                                    
                                                }
                                                else ev_Date = "";

                                                if (commonCls.HasElement(eventNode, "InfoStartDate"))
                                                    ev_StartDate = ((XmlElement)eventNode).GetElementsByTagName("InfoStartDate")[0].InnerText.Trim();
                                                else ev_StartDate = "";

                                                if (commonCls.HasElement(eventNode, "InfoEndDate"))
                                                    ev_EndDate = ((XmlElement)eventNode).GetElementsByTagName("InfoEndDate")[0].InnerText.Trim();
                                                else ev_EndDate = "";

                                                if (commonCls.HasElement(eventNode, "Township"))
                                                    ev_Township = ((XmlElement)eventNode).GetElementsByTagName("Township")[0].InnerText.Trim();
                                                else ev_Township = "";

                                                // Facility and InfoRemarks get a trailing asterisk
                                                // only when the element exists. An absent element
                                                // stays an empty string without one.
                                                if (commonCls.HasElement(eventNode, "Facility"))
                                                    ev_Facility = ((XmlElement)eventNode).GetElementsByTagName("Facility")[0].InnerText.Trim() + "*";
                                                else ev_Facility = "";

                                                if (commonCls.HasElement(eventNode, "InfoRemarks"))
                                                    ev_Remarks = ((XmlElement)eventNode).GetElementsByTagName("InfoRemarks")[0].InnerText.Trim() + "*";
                                                else ev_Remarks = "";

                                                if (commonCls.HasElement(eventNode, "DOC"))
                                                {
                                                    try {
                                                        ev_Image = ((XmlElement)eventNode).GetElementsByTagName("DOC")[0].InnerText.Trim();
                                                        // The file name comes from the event number; for
                                                        // example, event 12 gives IMG_212.png. Rows with the
                                                        // same number share one file, and because of
                                                        // ReplaceExisting the last row written wins.
                                                        string fileName = "IMG_2" + ev_No + ".png";

                                                        // DOC is read as base64, and the decoded bytes are
                                                        // written unchanged into the file.
                                                        var imageBytes = Convert.FromBase64String(ev_Image);
                                                        IFile file = await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                                                        using (System.IO.Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                                        {
                                                            stream.Write(imageBytes, 0, imageBytes.Length);
                                                            stream.Close();
                                                        }
                                                        // The row binds to the local file path, not to the
                                                        // base64 text; a picture that cannot be decoded or
                                                        // saved shows the placeholder instead.
                                                        ev_Image = file.Path;

                                                    } catch (Exception) { ev_Image = "BlankImg.png"; }
                                                }
                                                else
                                                    ev_Image = "BlankImg.png";

                                                // Each row starts with an empty rating and remark,
                                                // which ButtonClicked later reads back from the
                                                // model.
                                                EventsDetails_list.Add(new Eventinfo_Model{ Event_No = ev_No, 
                                                                                                    Event_Name = ev_Name, 
                                                                                                    Event_Type = ev_Type, 
                                                                                                    Event_Date = ev_Date, 
                                                                                                    Event_StartDate = ev_StartDate, 
                                                                                                    Event_EndDate = ev_EndDate, 
                                                                                                    Event_Town = ev_Township, 
                                                                                                    Event_Image = ev_Image, 
                                                                                                    Event_Facility = ev_Facility,
                                                                                                    Event_Remarks = ev_Remarks,
                                                                                                    Event_UserRating = "",
                                                                                                    Event_UserRemarks = "" 
                                                                                                    });
                                                } catch (Exception) { }
                                            }
                                            
                                        } else {
                                            webRespStr = "Invalid response from Server.";
                                            webCallStat = -99;
                                            return -99;
                                        }
                                    
                                    }
                                    
                                    // Success is reported as soon as the reply parses, even when
                                    // no Table row was read or every row was skipped, so the page
                                    // can bind an empty list.
                                    webCallStat = 0;
                                    return 0;
                                } else {
                                    webRespStr = "Invalid format of response from Server.";
                                    webCallStat = -99;
                                    return -99;
                                }
                            } else {
                                webCallStat = -11;
                                webRespStr = "No Record Found!!";
                                return -11;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Catches storage, network and parse failures outside the inner catches. The
                // exception message becomes the toast text.
                webCallStat = -99;
                webRespStr = ex.Message.ToString();
                return webCallStat;
            }
        }

        /// <summary>
        /// Reloads the list after feedback is saved. It repeats the initial load without the
        /// network check; ButtonClicked awaits it inside its exception guard.
        /// </summary>
        public async Task RefreshList()
        {
            
            // Same steps as InitEventsDetail. Setting the list and wait stack visibility again
            // matters only when the first load did not succeed.
            waitCycleEvFeed.IsEnabled = true;
            waitCycleEvFeed.IsVisible = true;
            waitCycleEvFeed.IsRunning = true;
            // A fresh list is required here, since GetEventsDetail only appends.
            EventsDetails_list = new List<Eventinfo_Model>();

            string Sitename = Settings.SITENAME.Substring(0,3);
            await Task.Run(() => GetEventsDetail(commonCls.GetServiceLink(), Sitename));

            // Status codes are handled as in InitEventsDetail. On failure the old rows stay bound,
            // because BindingContext changes only on success.
            if (webCallStat == 0)
            {
                EventDetailslistView.IsVisible = true;
                waitCycleStack.IsVisible = false;

                ObservableCollection<Eventinfo_Model> Events_List = new ObservableCollection<Eventinfo_Model>();
                Eventinfo_Model[] EventsArr = EventsDetails_list.ToArray();
                for (int I=0; I<EventsDetails_list.Count; I++)
                {
                    Events_List.Add(EventsArr[I]);
                }
                    
                this.BindingContext = Events_List;
                waitCycleEvFeed.IsEnabled = false;
                waitCycleEvFeed.IsVisible = false;
                waitCycleEvFeed.IsRunning = false;
            }
            else if (webCallStat == -11) {
                XFToast.LongMessage("No Record Found !!");
                waitCycleEvFeed.IsEnabled = false;
                waitCycleEvFeed.IsVisible = false;
                waitCycleEvFeed.IsRunning = false;
            }
            else if (webCallStat == -99) {
                XFToast.LongMessage(webRespStr);
                waitCycleEvFeed.IsEnabled = false;
                waitCycleEvFeed.IsVisible = false;
                waitCycleEvFeed.IsRunning = false;
            }
            else {
                XFToast.LongMessage(webRespStr);
                waitCycleEvFeed.IsEnabled = false;
                waitCycleEvFeed.IsVisible = false;
                waitCycleEvFeed.IsRunning = false;
            }
        }
    }
}
