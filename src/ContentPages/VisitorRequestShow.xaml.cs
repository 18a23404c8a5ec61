/*
 * Shows the visitor requests queued in the shared Settings list inside a popup, lets the user
 * delete entries, and sends the whole queue to a SOAP service when saving. OnSavebutton builds one
 * XML dataset from the queue and awaits CallsetVisitorReq, which encrypts and posts it.
 * CallsetVisitorReq leaves its outcome in the instance fields WebstatCall, WebResponse, Taskval
 * and Mesg, and OnSavebutton reads those fields after the await instead of the returned code. If
 * any reply row reports success, the queue and its per-visitor dictionaries are cleared. ClosePage
 * then uses the static SaveSucessFlag to decide whether to reset the group on the VisitorRequest
 * page passed in.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitorRequestShow : PopupPage
    {
        /// <summary>
        /// Sent as FCODE. OnSavebutton sets it to the text after the hyphen of EMPCODE for "FAM"
        /// users and to empty for other user types. A "FAM" user for whom AfterHyphen returns null
        /// keeps the earlier value, which starts as null.
        /// </summary>
        string fcode;

        Commons commonCls = new Commons();
        /// <summary>
        /// This flag is static, so it is shared across every instance of this popup. OnSavebutton
        /// lowers it before each save and raises it on a success row.
        /// </summary>
        public static bool SaveSucessFlag = false;
        /// <summary>
        /// Blocks a second save while one is running. Every exit from OnSavebutton resets it: the
        /// mobile check, both reply branches and the catch.
        /// </summary>
        bool SaveFlag;
        /// <summary>
        /// Holds the mobile numbers of all queued visitors joined together, not a single number.
        /// Its length is the only mobile check on save.
        /// </summary>
        string mobileno = "";
        /// <summary>
        /// Result code set by CallsetVisitorReq on each of its returns. 0 means rows were parsed,
        /// -1 no rows, -11 an empty decrypted reply, -99 a malformed reply or a cancelled call, 999
        /// an exception.
        /// </summary>
        int  WebstatCall = -1;
        string WebResponse = "";
        /// <summary>
        /// Taskval and Mesg are filled in step: index i of each comes from the same TABLE1 row, and
        /// "-" stands in for a missing element, so both lists stay the same length.
        /// </summary>
        List<string> Taskval = new List<string>();
        List<string> Mesg = new List<string>();

        /// <summary>
        /// The page that opened this popup. It is used only by ClosePage, to clear its visitor
        /// group after a successful save.
        /// </summary>
        VisitorRequest Vobj;

        /// <summary>
        /// Settings.IsPopUp is set true here, and OnSavebutton and ClosePage set it back to false.
        /// </summary>
        public VisitorRequestShow(VisitorRequest VRobj)
        {
            InitializeComponent();
            VisitorRequestlistView.IsVisible = false;
           

            Vobj = VRobj;
          
             InitPage();
             Settings.IsPopUp = true;
        }

        /// <summary>
        /// Does nothing except show a toast when there is no network. An empty queue leaves the
        /// list hidden, and any exception is swallowed.
        /// </summary>
        void InitPage()
        {
            try
            {
                if (commonCls.IsNetworkAvailable())
                {

                    if (Settings.AddedVisitorReq_List.Count > 0)
                    {
                        VisitorRequestlistView.IsVisible = true;
                        ObservableCollection<VisitorRequestAddedList_Model> VIReqList = new ObservableCollection<VisitorRequestAddedList_Model>();

                        // Takes a snapshot array so that the loop can read items by index, while
                        // the count still comes from the live list.
                        var AddedVisitorReq_List = Settings.AddedVisitorReq_List.ToArray();
                        for (int i = 0; i < Settings.AddedVisitorReq_List.Count; i++)
                        {
                            // Appends rather than assigns. This relies on mobileno still being
                            // empty when the page is first built.
                            mobileno += Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_MobileNo;
                            VIReqList.Add(AddedVisitorReq_List[i]); 
                        }
                        VisitorRequestlistView.BindingContext = VIReqList;


                        // Warns when none of the queued visitors has a mobile number. Saving would
                        // then stop at the length check.
                        if (mobileno.Length == 0)
                        {
                            XFToast.ShortMessage("Please Set MobileNo. in Anyone's Details");
                        }
                    }

                }
                else
                {
                    XFToast.ShortMessage("No Internet Connection!!");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The tapped Image's BindingContext is the row's model. Its visitor code selects the
        /// dictionary entries to drop, and the model itself is removed from the shared list.
        /// </summary>
        public void OnDelVIReqImageTapped(object sender, EventArgs e)
        {
            try
            {
                var tappedVisitor = (sender as Image).BindingContext as VisitorRequestAddedList_Model;
                string code = tappedVisitor.Added_VisitorCode;

                
                // The presence of the key in Dict_Reason decides whether all ten per-visitor
                // dictionaries are cleaned. Dict_Sitename and Dict_Sitecode are not touched on
                // delete.
                if (Settings.Dict_Reason.ContainsKey(code))
                {
                    Settings.Dict_Expdate.Remove(code);
                    Settings.Dict_Arrtime.Remove(code);
                    Settings.Dict_Dday.Remove(code);
                    Settings.Dict_Reason.Remove(code);
                    Settings.Dict_VName.Remove(code);
                    Settings.Dict_VMob.Remove(code);
                    Settings.Dict_Age.Remove(code);
                    Settings.Dict_Gender.Remove(code);
                    Settings.Dict_Relation.Remove(code);
                    Settings.Dict_Vehicleno.Remove(code);
                }

                
                Settings.AddedVisitorReq_List.Remove(tappedVisitor);



                // Hidden first, so the list stays hidden when the last entry has just been
                // removed.
                VisitorRequestlistView.IsVisible = false;
                if (Settings.AddedVisitorReq_List.Count > 0)
                {
                    VisitorRequestlistView.IsVisible = true;
                    ObservableCollection<VisitorRequestAddedList_Model> VIReqList = new ObservableCollection<VisitorRequestAddedList_Model>();

                    var AddedVisitorReq_List = Settings.AddedVisitorReq_List.ToArray();
                    // Rebuilt from scratch, so the deleted visitor's number no longer counts
                    // toward the save check.
                    mobileno = "";
                    for (int i = 0; i < Settings.AddedVisitorReq_List.Count; i++)
                    {
                        mobileno += Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_MobileNo;
                        VIReqList.Add(AddedVisitorReq_List[i]);

                    }
                    VisitorRequestlistView.BindingContext = VIReqList;

                    if (mobileno.Equals(""))
                    {
                        XFToast.ShortMessage("Please Set MobileNo in Anyones Details.");
                    }
                }

                else
                {
                    // Deleting the last queued visitor closes the popup.
                    ClosePage();
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Validates the numbers, resolves the employee and family codes, builds the XML, awaits
        /// the service call, then reacts to each reply row.
        /// </summary>
        private async void OnSavebutton(object sender, EventArgs e)
        {
            if (SaveFlag)
            {
                return;
            }
            try
            {
                SaveFlag = true;

                // Lowered at the start of every save attempt, before validation.
                Settings.IsPopUp = false;

                // Checks the joined string, so the threshold applies to all visitors together. For
                // example, two visitors with "98765" and "43210" give length 10 and pass.
                if (mobileno.Length == 0 || mobileno.Length < 10)
                {
                    XFToast.ShortMessage("Please Set valid MobileNo in Anyones Details.");
                    SaveFlag = false;
                    return;
                }

                string userType = Settings.USERTYPE;
               
                // LOGINID keeps the full code, hyphen included, while EMPCODE may be cut down to
                // the part before the hyphen below.
                string LOGINID = Settings.EMPCODE;
                string EMPCODE = Settings.EMPCODE;



                if (userType.Equals("FAM"))
                {
                    string afterHyphen = commonCls.AfterHyphen(EMPCODE, "-");
                    if (afterHyphen != null)
                    {
                        fcode = afterHyphen;
                    }
                }
                else
                {
                    fcode = "";
                }

                // EMPCODE is replaced only when it contains a hyphen and BforeHyphen returns a
                // non-empty value; otherwise it is sent unchanged.
                if (EMPCODE.Contains("-"))
                {
                    string beforeHyphen = commonCls.BforeHyphen(EMPCODE, "-");
                    if (beforeHyphen != null && !beforeHyphen.Equals(""))
                    {
                        EMPCODE = beforeHyphen;
                    }
                }

                // Builds one Table element per queued visitor. Only NAME and REASONFORVISIT pass
                // through SecurityElement.Escape, which turns <, >, &, " and ' into entities; the
                // other values are inserted as they are.
                string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlStr += "<NewDataSet>";
                for (int i = 0; i < Settings.AddedVisitorReq_List.Count; i++)
                {
                    xmlStr += "<Table>";
                    xmlStr += "<EMP_CODE>" + EMPCODE + "</EMP_CODE>";

                    xmlStr += "<EXPETED_DATE>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Expect_Date + "</EXPETED_DATE>";
                    xmlStr += "<ARRIVAL_TIME>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Arrival_Time + "</ARRIVAL_TIME>";
                    xmlStr += "<DURATION_DAYS>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Duration_Day + "</DURATION_DAYS>";
                    xmlStr += "<NAME>" + System.Security.SecurityElement.Escape(Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_Name) + "</NAME>";
                    xmlStr += "<MOBILENO>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_MobileNo + "</MOBILENO>";
                    xmlStr += "<AGE>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Age_ + "</AGE>";
                    xmlStr += "<GENDER>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Gender_ + "</GENDER>";
                    xmlStr += "<RELATION>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Relation_ + "</RELATION>";
                    xmlStr += "<VEHICLENO>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_VehicleNo_ + "</VEHICLENO>";
                    // Every row carries the total queue size. With three visitors, each of the
                    // three Table elements holds 3.
                    xmlStr += "<VISITOR_COUNT>" + Settings.AddedVisitorReq_List.Count.ToString() + "</VISITOR_COUNT>";
                    xmlStr += "<SITECODE>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Sitecode_ + "</SITECODE>";
                    xmlStr += "<FCODE>" + fcode + "</FCODE>";
                    xmlStr += "<LOGINID>" + LOGINID + "</LOGINID>";

                    xmlStr += "<REASONFORVISIT>" + System.Security.SecurityElement.Escape(Settings.AddedVisitorReq_List.ElementAt(i).Added_Reason_) + "</REASONFORVISIT>";

                    xmlStr += "<SITE_NAME>" + Settings.AddedVisitorReq_List.ElementAt(i).Added_Sitename_ + "</SITE_NAME>";

                    xmlStr += "</Table>";
                }
                xmlStr += "</NewDataSet>";

                // The int returned from Task.Run is discarded, and the result is read from
                // WebstatCall, WebResponse, Taskval and Mesg instead; they are emptied first so
                // that only this reply's rows count.
                SaveSucessFlag = false;
                Taskval.Clear();
                Mesg.Clear();
                // Task.Run with an async lambda unwraps the inner task, so this await finishes
                // only after CallsetVisitorReq has filled the fields read below.
                await Task.Run(() => CallsetVisitorReq(commonCls.GetServiceLink(), xmlStr));

                // Rows are inspected only for code 0. Every other code shows WebResponse as a long
                // toast and keeps the queue.
                if (WebstatCall == 0)
                {
                    // Each row is checked on its own, so one reply can raise several toasts, and
                    // any single success row is enough to set the flag.
                    for (int i = 0; i < Taskval.Count; i++)
                    {
                        string Task_val = Taskval.ElementAt(i);
                        string Msg = Mesg.ElementAt(i);

                        if (Task_val.Equals("INSERT") && Msg.Equals("SUCCESS"))
                        {
                            XFToast.ShortMessage("Request saved successfully!");
                            SaveSucessFlag = true;
                        }
                        // "-" is the placeholder for a row without MSG, so the CHECK rows show a
                        // toast only when the server sent a message.
                        if (Task_val.Equals("CHECK_1") && !Msg.Equals("-"))
                        {
                            XFToast.ShortMessage(Msg);
                        }
                        if (Task_val.Equals("CHECK_2") && !Msg.Equals("-"))
                        {
                            XFToast.ShortMessage(Msg);
                        }
                        if (Task_val.Equals("CHECK_3") && !Msg.Equals("-"))
                        {
                            XFToast.ShortMessage(Msg);
                        }

                        // The reply text is upper-cased in CallsetVisitorReq, so these comparisons
                        // use upper-case literals. Either a saved message or an "OTP SENT ON"
                        // message counts as success.
                        if (Task_val.Equals("SENDOTP"))
                        {
                            if (Msg.Equals("REQUEST SAVED SUCCESSFULLY"))
                            {
                                XFToast.ShortMessage("Request saved successfully!");
                                SaveSucessFlag = true;
                            }
                            if (Task_val.Equals("SENDOTP") && Msg.Contains("OTP SENT ON"))
                            {
                                XFToast.ShortMessage("Request is Saved and OTP Send on your mobile.");
                                SaveSucessFlag = true;
                            }
                        }

                    }
                    SaveFlag = false;


                    // The queue and its dictionaries are cleared, and the popup closed, only when
                    // a row reported success; otherwise they stay for another try.
                    if (!SaveSucessFlag) { return; }
                    // Unlike a single delete, a successful save also clears Dict_Sitename and
                    // Dict_Sitecode.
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

                    //for Township
                    Settings.Dict_Sitename.Clear();
                    Settings.Dict_Sitecode.Clear();
                    // Township


                    ClosePage();
                }
                else
                {
                    XFToast.LongMessage(WebResponse);
                    SaveFlag = false;
                }
            }
            catch (Exception)
            {
                SaveFlag = false;
            }
        }

        /// <summary>
        /// Wraps the encrypted dataset in a SOAP body under tem:DATA with an empty DEVICE_ID. It
        /// posts the envelope as text/xml, with a SOAPAction header built from GetSoapAction and
        /// the operation name and a 200-second timeout. It appends parsed rows to Taskval and Mesg,
        /// and records the outcome in WebstatCall and WebResponse as well as returning the same
        /// code.
        /// </summary>
        private async Task<int> CallsetVisitorReq(string srvcURL, string xmlStr)
        {
            try
            {

                string soapstr =
                             "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                             "<soapenv:Header/>" +
                             "<soapenv:Body>" +
                             "<tem:VISITOR_REQUEST_SAVE_MOBILE>" +
                             "<tem:DATA>" +
                                commonCls.EncryptString(xmlStr) +
                             "</tem:DATA>" +
                             "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                             "</tem:VISITOR_REQUEST_SAVE_MOBILE>" +
                             "</soapenv:Body>" +
                             "</soapenv:Envelope>";

                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VISITOR_REQUEST_SAVE_MOBILE\"");
                    var content = new System.Net.Http.StringContent(soapstr, System.Text.Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        var result = await responseData.Content.ReadAsStringAsync();
                        string Decrypted_string = "";
                        try
                        {
                            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // Reads the inner XML of the first
                                // VISITOR_REQUEST_SAVE_MOBILEResult element found in the reply.
                                reader.ReadToFollowing("VISITOR_REQUEST_SAVE_MOBILEResult");
                                string str = reader.ReadInnerXml();
                                // The whole decrypted reply is upper-cased, so element names are
                                // looked up as NEWDATASET, TABLE1, TASK and MSG. Messages shown to
                                // the user also appear in upper case.
                                Decrypted_string = commonCls.DecryptString(str).ToUpper();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only an exception whose message contains "task cancelled" ends the
                            // call here. Any other read or decrypt failure leaves Decrypted_string
                            // empty and falls through to the -11 branch.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebstatCall = -99;
                                return -99;
                            }
                        }

                        if (!Decrypted_string.Equals(""))
                        {
                            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                            // Load throws if the decrypted text is not well-formed XML. The outer
                            // catch then reports it with code 999.
                            doc.Load(System.Xml.XmlReader.Create(new System.IO.StringReader(Decrypted_string)));
                            System.Xml.XmlNodeList nodelist = doc.GetElementsByTagName("NEWDATASET");
                            if (nodelist.Count > 0)
                            {
                                foreach (var nodes in nodelist)
                                {
                                    System.Xml.XmlNodeList outernode = ((System.Xml.XmlElement)nodes).GetElementsByTagName("TABLE1");
                                    // A NEWDATASET without any TABLE1 ends the call with -99. Rows
                                    // already appended from earlier datasets stay in the lists,
                                    // but OnSavebutton skips them because the code is not 0.
                                    if (outernode.Count > 0)
                                    {
                                        foreach (System.Xml.XmlNode innernode in outernode)
                                        {
                                            if (commonCls.HasElement(innernode, "TASK"))
                                            {
                                                Taskval.Add(((System.Xml.XmlElement)((System.Xml.XmlElement)innernode).GetElementsByTagName("TASK")[0]).InnerText.Trim());
                                            }
                                            else
                                            {
                                                Taskval.Add("-");
                                            }
                                            if (commonCls.HasElement(innernode, "MSG"))
                                            {
                                                Mesg.Add(((System.Xml.XmlElement)((System.Xml.XmlElement)innernode).GetElementsByTagName("MSG")[0]).InnerText.Trim());
                                            }
                                            else
                                            {
                                                Mesg.Add("-");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        WebResponse = "Invalid response from Server.";
                                        WebstatCall = -99;
                                        return -99;
                                    }
                                }

                                // A reply that parsed but held no rows returns -1 and sets no new
                                // WebResponse.
                                if (Taskval.Count > 0)
                                {
                                    WebstatCall = 0;
                                    return 0;
                                }
                                else
                                {
                                    WebstatCall = -1;
                                    return -1;
                                }
                            }
                            else
                            {
                                WebResponse = "Invalid response formate from Server.";
                                WebstatCall = -99;
                                return -99;
                            }

                        }
                        else
                        {
                            WebstatCall = -11;
                            WebResponse = "Order not processed pls try again!!";
                            return -11;
                        }



                    }
                }



            }
            catch (Exception e)
            {

                WebResponse = e.Message;
                WebstatCall = 999;
                return 999;
            }
        }


        

        /// <summary>
        /// Closes without saving. ClosePage still clears the visitor group if the static
        /// SaveSucessFlag is true.
        /// </summary>
        private void OnClosebutton(object sender, System.EventArgs e)
        {
            ClosePage();

        }



        /// <summary>
        /// Called from the close button, from the last delete and after a successful save. It pops
        /// the topmost popup and lowers IsPopUp only after the pop completes, and it swallows any
        /// exception.
        /// </summary>
        async void ClosePage()
        {
            try
            {
                if (SaveSucessFlag)
                {
                    Vobj.ClearVisitorGroup();
                }
                await Navigation.PopPopupAsync();
                Settings.IsPopUp = false;
            }
            catch (Exception)
            {
            }
        }
    }
}
