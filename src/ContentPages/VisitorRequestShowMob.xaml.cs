/*
 * Shows the visitor requests queued in the shared Settings lists in a popup, lets the user delete
 * rows, and sends all of them to a SOAP service in one call. The constructor calls InitPage, which
 * fills the list and the concatenated mobile numbers; each delete rebuilds both from
 * Settings.AddedVisitorReq_List. A save builds one XML dataset from the queue, encrypts it into a
 * SOAP envelope and posts it off the UI thread. The decrypted reply is read into the paired
 * Taskval and Mesg lists and the WebstatCall and WebResponse fields. OnSavebutton then reads those
 * fields; on success it clears the queue and its per-visitor dictionaries before ClosePage pops
 * the popup.
 */
using PCLStorage;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
    public partial class VisitorRequestShowMob : Rg.Plugins.Popup.Pages.PopupPage
    {
        Commons commonCls = new Commons();
        /// <summary>
        /// The mobile numbers of every queued visitor, joined with no separator. OnSavebutton
        /// checks only its total length; for example, a single visitor with an empty number leaves
        /// it at length 0 and blocks the save.
        /// </summary>
        String mobileno = "";
        /// <summary>
        /// Sent in every FCODE element. It is set from the text after the hyphen in EMPCODE for FAM
        /// users and to an empty string for other users. If AfterHyphen gives null, fcode keeps its
        /// previous value, which starts as null and adds nothing when concatenated.
        /// </summary>
        String fcode;
        /// <summary>
        /// Raised by OnSavebutton when any reply row reports success; ClosePage reads it to decide
        /// whether to clear the caller's visitor group.
        /// </summary>
        public static bool SaveSucessFlag = false;
        /// <summary>
        /// Status of the last CallsetVisitorReq call: 0 when rows were parsed, -1 when the datasets
        /// held no rows, -11 when the decrypted reply was empty, -99 for a malformed reply or a
        /// cancelled read, and 999 for any other exception. Every exit of that method sets it.
        /// </summary>
        int WebstatCall = -1;
        /// <summary>
        /// Message OnSavebutton shows for a non-zero status; CallsetVisitorReq leaves it unchanged
        /// on its 0 and -1 paths.
        /// </summary>
        String WebResponse = "";

        bool SaveFlag = false;
        /// <summary>
        /// The calling page; ClosePage asks it to clear its visitor group after a successful save.
        /// </summary>
        VisitorRequestMob VRMobj;
        /// <summary>
        /// TASK text of each reply row, or "-" when the row has none; CallsetVisitorReq fills it in
        /// step with Mesg.
        /// </summary>
        List<string> Taskval = new List<string>();
        /// <summary>
        /// MSG text of each reply row, upper case because the whole reply is uppercased, or "-"
        /// when the row has none.
        /// </summary>
        List<string> Mesg = new List<string>();

        public VisitorRequestShowMob(VisitorRequestMob ViObj)
        {
            InitializeComponent();
            // The list stays hidden unless InitPage finds queued requests while the network is
            // available.
            VisitorRequestlistView.IsVisible = false;
            VRMobj = ViObj;
            InitPage();
            // Marks a popup as open in the shared Settings; OnSavebutton and ClosePage lower it
            // again.
            Settings.IsPopUp = true;
        }


        /// <summary>
        /// Runs once from the constructor, so mobileno starts empty here. Without a network it only
        /// shows a toast: the list stays hidden and mobileno stays empty, so a later save stops at
        /// the mobile number check.
        /// </summary>
        private void InitPage()
        {
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    if (Settings.AddedVisitorReq_List.Count > 0)
                    {
                        VisitorRequestlistView.IsVisible = true;
                        ObservableCollection<VisitorRequestAddedList_Model> colvi;
                        colvi = new ObservableCollection<VisitorRequestAddedList_Model>();

                        // The rows come from this array snapshot, while the loop bound and the
                        // mobile numbers come from the live list; both have the same count because
                        // nothing changes the list in between.
                        var queuedVisitors = Settings.AddedVisitorReq_List.ToArray();

                        for (int j = 0; j < Settings.AddedVisitorReq_List.Count; j++)
                        {
                            mobileno += Settings.AddedVisitorReq_List.ElementAt(j).Added_Visitor_MobileNo;

                            colvi.Add(queuedVisitors[j]);

                        }

                        // The new collection becomes the list's BindingContext. It is a separate
                        // copy, so later changes to Settings.AddedVisitorReq_List appear only
                        // after a rebuild like the one in OnDelVIReqImageTapped.
                        VisitorRequestlistView.BindingContext = colvi;

                        // Empty only when the number of every queued visitor is empty or null.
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
        /// Handles the delete icon of a row; the tapped Image's BindingContext is that row's model.
        /// </summary>
        public void OnDelVIReqImageTapped(object sender, EventArgs e)
        {

            try
            {
                    VisitorRequestAddedList_Model obj = (sender as Image).BindingContext as VisitorRequestAddedList_Model;

                    string Visitor_key = obj.Added_VisitorCode;

                // The per-visitor data is stored in parallel dictionaries keyed by
                // Added_VisitorCode, and the key being in Dict_Reason is taken to mean the others
                // hold it too. Dictionary.Remove returns false rather than throwing when a key is
                // missing.
                if (Settings.Dict_Reason.ContainsKey(Visitor_key))
                {
                    Settings.Dict_Expdate.Remove(Visitor_key);
                    Settings.Dict_Arrtime.Remove(Visitor_key);
                    Settings.Dict_Dday.Remove(Visitor_key);
                    Settings.Dict_Reason.Remove(Visitor_key);

                    Settings.Dict_VName.Remove(Visitor_key);
                    Settings.Dict_VMob.Remove(Visitor_key);
                    Settings.Dict_Age.Remove(Visitor_key);
                    Settings.Dict_Gender.Remove(Visitor_key);
                    Settings.Dict_Relation.Remove(Visitor_key);
                    Settings.Dict_Vehicleno.Remove(Visitor_key);

                }

                // Removes by reference, which works because the bound rows are the same instances
                // held in the shared list, copied there by the array snapshot.
                Settings.AddedVisitorReq_List.Remove(obj);
                // Hidden first and shown again only if rows remain.
                VisitorRequestlistView.IsVisible = false;
                if (Settings.AddedVisitorReq_List.Count > 0)
                {
                        VisitorRequestlistView.IsVisible = true;
                    ObservableCollection<VisitorRequestAddedList_Model> colvi;
                        colvi = new ObservableCollection<VisitorRequestAddedList_Model>();

                        var queuedVisitors = Settings.AddedVisitorReq_List.ToArray();

                        // Reset here, unlike in InitPage, because the field still holds the
                        // numbers of the list before the delete.
                        mobileno = "";
                        for (int j = 0; j < Settings.AddedVisitorReq_List.Count; j++)
                        {
                            mobileno += Settings.AddedVisitorReq_List.ElementAt(j).Added_Visitor_MobileNo;

                            colvi.Add(queuedVisitors[j]);

                        }

                        VisitorRequestlistView.BindingContext = colvi;
                    if (mobileno.Equals(""))
                    {
                        XFToast.ShortMessage("Please Set MobileNo in Anyones Details.");
                    }
                }
                else
                {
                    // Deleting the last row closes the popup instead of leaving an empty list.
                    ClosePage();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends every queued request in one SOAP call. When a row of the reply reports success it
        /// clears all queued requests and their dictionaries and closes; otherwise it keeps them,
        /// showing WebResponse when the call did not give 0.
        /// </summary>
        async void OnSavebutton(object sender, EventArgs e)
        {

            // SaveFlag blocks a second tap while a save is in progress. Every path that ends the
            // save resets it, the exception caught at the bottom too.
            if (SaveFlag) { return; }
            try {
                SaveFlag = true;
                Settings.IsPopUp = false;
                // The second test covers the first: any joined string shorter than 10 characters,
                // for example a single 9-digit number, stops the save here.
                if (mobileno.Length == 0 || mobileno.Length < 10)
                {
                    XFToast.ShortMessage("Please Set valid MobileNo in Anyones Details.");
                    SaveFlag = false;
                    return;
                }
                string UserType = Settings.USERTYPE;
                string loginId = Settings.EMPCODE;
                string Empcode = Settings.EMPCODE;

                // Only FAM users send an FCODE value; it is taken from EMPCODE after the hyphen,
                // for example the part following the first segment.
                if (UserType.Equals("FAM"))
                {
                    string Str_Fcode = commonCls.AfterHyphen(Empcode, "-");
                    if (Str_Fcode != null) { fcode = Str_Fcode; }
                }
                else
                {
                    fcode = "";
                }
                // EMP_CODE gets the part before the hyphen, but LOGINID (loginId) keeps the
                // full EMPCODE.
                if (Empcode.Contains("-"))
                {
                    string beforeHyphen = commonCls.BforeHyphen(Empcode, "-");
                    if (beforeHyphen != null && !beforeHyphen.Equals(""))
                    {
                        Empcode = beforeHyphen;
                    }
                }
                
                // Builds a NewDataSet with one Table per request. The name and the reason are
                // escaped, so a '<' or '&' in them reaches the service as text.
                String xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlStr = xmlStr + "<NewDataSet>";
                // Each queued request becomes one Table element. Values other than NAME and
                // REASONFORVISIT are inserted as they are.
                for (int i = 0;i<Settings.AddedVisitorReq_List.Count;i++) {
                    xmlStr = xmlStr + "<Table>";
                    xmlStr = xmlStr + "<EMP_CODE>";
                    xmlStr = xmlStr + Empcode;
                    xmlStr = xmlStr + "</EMP_CODE>";
                    xmlStr = xmlStr + "<EXPETED_DATE>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Expect_Date;
                    xmlStr = xmlStr + "</EXPETED_DATE>";
                    xmlStr = xmlStr + "<ARRIVAL_TIME>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Arrival_Time;
                    xmlStr = xmlStr + "</ARRIVAL_TIME>";
                    xmlStr = xmlStr + "<DURATION_DAYS>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Duration_Day;
                    xmlStr = xmlStr + "</DURATION_DAYS>";
                    xmlStr = xmlStr + "<NAME>";
                    xmlStr = xmlStr + System.Security.SecurityElement.Escape(Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_Name);
                    xmlStr = xmlStr + "</NAME>";
                    xmlStr = xmlStr + "<MOBILENO>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Visitor_MobileNo;
                    xmlStr = xmlStr + "</MOBILENO>";
                    xmlStr = xmlStr + "<AGE>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Age_;
                    xmlStr = xmlStr + "</AGE>";
                    xmlStr = xmlStr + "<GENDER>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Gender_;
                    xmlStr = xmlStr + "</GENDER>";
                    xmlStr = xmlStr + "<RELATION>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Relation_;
                    xmlStr = xmlStr + "</RELATION>";
                    xmlStr = xmlStr + "<VEHICLENO>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_VehicleNo_;
                    xmlStr = xmlStr + "</VEHICLENO>";
                    xmlStr = xmlStr + "<VISITOR_COUNT>";
                    // The size of the whole queue, repeated in every row; for example, three
                    // queued requests put 3 in each of the three Tables.
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.Count.ToString();
                    xmlStr = xmlStr + "</VISITOR_COUNT>";
                    xmlStr = xmlStr + "<SITECODE>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Sitecode_;
                    xmlStr = xmlStr + "</SITECODE>";
                    xmlStr = xmlStr + "<FCODE>";
                    xmlStr = xmlStr + fcode;
                    xmlStr = xmlStr + "</FCODE>";
                    xmlStr = xmlStr + "<LOGINID>";
                    xmlStr = xmlStr + loginId;
                    xmlStr = xmlStr + "</LOGINID>";
                    xmlStr = xmlStr + "<REASONFORVISIT>";
                    xmlStr = xmlStr + System.Security.SecurityElement.Escape(Settings.AddedVisitorReq_List.ElementAt(i).Added_Reason_);
                    xmlStr = xmlStr + "</REASONFORVISIT>";
                    xmlStr = xmlStr + "<SITE_NAME>";
                    xmlStr = xmlStr + Settings.AddedVisitorReq_List.ElementAt(i).Added_Sitename_;
                    xmlStr = xmlStr + "</SITE_NAME>";
                    xmlStr = xmlStr + "</Table>";
                }
                xmlStr = xmlStr + "</NewDataSet>";

                // The request runs off the UI thread. Results come back through the WebstatCall,
                // WebResponse, Taskval and Mesg fields, not through the returned value; they are
                // emptied first so that only this reply's rows count.
                SaveSucessFlag = false;
                Taskval.Clear();
                Mesg.Clear();
                // Awaiting Task.Run with an async lambda waits until CallsetVisitorReq has
                // finished, including its HTTP call. The returned code is discarded, and
                // WebstatCall is read instead.
                await Task.Run(() =>
                {
                    return CallsetVisitorReq(commonCls.GetServiceLink(), xmlStr);
                });
                if (WebstatCall == 0)
                {
                    // Taskval and Mesg are filled in step by the parser, so index i pairs a TASK
                    // with its MSG.
                    for (int i = 0; i < Taskval.Count; i++)
                    {
                        string taskval = Taskval.ElementAt(i);
                        string msg = Mesg.ElementAt(i);

                        // MSG values are compared in upper case because the whole reply is
                        // uppercased after decryption.
                        if (taskval.Equals("INSERT") && msg.Equals("SUCCESS"))
                        {
                            XFToast.ShortMessage("Request saved successfully!");
                            SaveSucessFlag = true;
                        }
                        // CHECK rows carry service messages, which are shown as they are; "-"
                        // means the row had no MSG and is not shown.
                        if (taskval.Equals("CHECK_1") && !msg.Equals("-"))
                        {
                            XFToast.ShortMessage(msg);
                        }
                        if (taskval.Equals("CHECK_2") && !msg.Equals("-"))
                        {
                            XFToast.ShortMessage(msg);
                        }
                        if (taskval.Equals("CHECK_3") && !msg.Equals("-"))
                        {
                            XFToast.ShortMessage(msg);
                        }
                        if (taskval.Equals("SENDOTP"))
                        {
                            
                            // Both SENDOTP texts count as success. The second matches by
                            // substring, so any MSG containing OTP SENT ON qualifies.
                            if (msg.Equals("REQUEST SAVED SUCCESSFULLY"))
                            {
                                XFToast.ShortMessage("Request saved successfully!");
                                SaveSucessFlag = true;
                            }
                            if (taskval.Equals("SENDOTP") && msg.Contains("OTP SENT ON"))
                            {
                                XFToast.ShortMessage("Request is Saved and OTP Send on your mobile.");
                                SaveSucessFlag = true;
                            }
                        }
                    }
                    // All stored requests and their dictionaries are dropped and the popup closes
                    // only when a row reported success; otherwise they stay for another try.
                    SaveFlag = false;
                    if (!SaveSucessFlag) { return; }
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
                    ClosePage();
                }
                else
                {
                    SaveFlag = false;
                    // Shows the message for any non-zero status; on -1 this is whatever the field
                    // last held, which starts as an empty string.
                    XFToast.LongMessage(WebResponse);
                } } catch (Exception) { SaveFlag = false; }
        }

        /// <summary>
        /// Wraps the encrypted dataset in a SOAP envelope, posts it, and turns the decrypted reply
        /// into Taskval and Mesg rows. The status is both returned and stored in WebstatCall, so
        /// callers can use either.
        /// </summary>
        private async Task<Int32> CallsetVisitorReq(string srvcURL, String xmlStr)
        {
            try
            {
                // commonCls encrypts the whole dataset, which is sent as text inside DATA;
                // DEVICE_ID is sent empty.
                string soapReqStr = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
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

                using (var client = new HttpClient())
                {
                    // A timeout surfaces as an exception from PostAsync, which the outer catch
                    // turns into status 999 with the exception's message.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction value is the prefix from commonCls followed by the operation
                    // name, inside double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VISITOR_REQUEST_SAVE_MOBILE\"");
                    var content = new StringContent(soapReqStr, Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        var result = await responseData.Content.ReadAsStringAsync();
                        String serverResponse = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // Moves to the first element named
                                // VISITOR_REQUEST_SAVE_MOBILEResult; ReadInnerXml then returns its
                                // content, which is the encrypted reply.
                                reader.ReadToFollowing("VISITOR_REQUEST_SAVE_MOBILEResult");
                                var InnerReso = reader.ReadInnerXml();
                                // Uppercasing changes every tag and value, which is why the
                                // lookups below use NEWDATASET, TABLE1, TASK and MSG.
                                serverResponse = commonCls.DecryptString(InnerReso).ToUpper();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other failure while reading or decrypting is swallowed.
                            // serverResponse then stays empty, and the call ends with status -11.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebstatCall = -99;
                                return -99;
                            }

                        }

                        if (!serverResponse.Equals(""))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new System.IO.StringReader(serverResponse)));
                            // GetElementsByTagName searches all descendants, so nested elements
                            // with these names are collected too.
                            XmlNodeList aNodes = doc.GetElementsByTagName("NEWDATASET");
                            if (aNodes.Count > 0)
                            {
                                foreach (XmlElement node in aNodes)
                                {
                                    // Every dataset needs TABLE1 rows. A dataset without them ends
                                    // the call with -99, even if earlier datasets already added
                                    // rows.
                                    XmlNodeList bNodes = node.GetElementsByTagName("TABLE1");
                                    if (bNodes.Count > 0)
                                    {

                                        foreach (XmlNode Node1 in bNodes)
                                        {
                                            // A row missing TASK or MSG gets "-" in that list,
                                            // which keeps both lists the same length.
                                            if (commonCls.HasElement(Node1, "TASK"))
                                            {
                                                Taskval.Add(((XmlElement)(Node1 as XmlElement).GetElementsByTagName("TASK")[0]).InnerText.Trim());
                                            }
                                            else
                                            {
                                                Taskval.Add("-");
                                            }

                                            if (commonCls.HasElement(Node1, "MSG"))
                                            {
                                                Mesg.Add(((XmlElement)(Node1 as XmlElement).GetElementsByTagName("MSG")[0]).InnerText.Trim());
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
                                // Status 0 requires at least one parsed row; datasets whose rows
                                // were all found but empty cannot occur here, since every row adds
                                // an entry.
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
            catch (Exception ex)
            {
                // Network failures, timeouts and XML errors in the decrypted reply end here; the
                // exception text becomes the message OnSavebutton shows.
                WebResponse = ex.Message;
                WebstatCall = 999;
                return 999;
            }
        }

        void OnClosebutton(object sender, EventArgs e)
        {
            // A manual close still clears the caller's group when SaveSucessFlag is set.
            ClosePage();
        }

        /// <summary>
        /// Clears the caller's visitor group only after a successful save. SaveSucessFlag is static;
        /// OnSavebutton lowers it before each save.
        /// </summary>
        private async void ClosePage()
        {
            try
            {
                if (SaveSucessFlag)
                {   VRMobj.ClearVisitorGroup(); }
            // Pops this popup with animation. IsPopUp is lowered only after the pop completes, and
            // an exception skips that step.
            await Navigation.PopPopupAsync(true);
                Settings.IsPopUp = false;
            }
            catch (Exception)
            {
            }
           }
    }
}
