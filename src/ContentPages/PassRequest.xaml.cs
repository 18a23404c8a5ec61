/*
 * Runs the pass request page: it searches a SOAP service for the employee's pass requests, shows
 * them as a list, and sends new, re-issue, cancel or delete requests for the rows the user has
 * ticked. Each service call builds a small NewDataSet/Table XML document and passes it through
 * EncryptString into a SOAP envelope. It posts the envelope with HttpClient from a pool thread and
 * runs the named Result element of the reply through DecryptString. The call methods report back
 * only through the shared webcallstat and webResponse fields (0 success, -11 nothing found or
 * empty reply, -99 bad or refused reply, -999 exception), which the UI handlers read after
 * awaiting them. Search rows go into passreq_listModel and then into the page's BindingContext,
 * where the submit and delete handlers read them back. A domestic pass lookup instead fills the
 * four-slot PassData array and opens it in a popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassRequest : ContentPage
	{
        /// <summary>
        /// Rows parsed from the last search reply. InitPage replaces it with a new empty list
        /// before each search, and CallasyncFindpass appends one model per Table element; the UI
        /// only sees a copy placed in an ObservableCollection.
        /// </summary>
        List<PassRequestList_Model> passreq_listModel;
        /// <summary>
        /// Result of a domestic pass lookup, filled by CallasyncFindDOMPass in the order S_CODE,
        /// staff name, gender, mobile number. A null first slot means no usable row was found;
        /// PassDomesticDetails receives this array as it stands.
        /// </summary>
        private string[] PassData;
        /// <summary>
        /// Shared helper for the network check, the service link, the SOAP namespace and action
        /// prefix, and the encryption and decryption of request and reply payloads.
        /// </summary>
        Commons commonCls = new Commons();

        /// <summary>
        /// Outcome code of the latest service call. The Call methods write it from a pool thread
        /// and the handlers read it once their await returns: 0 success, -11 empty reply or no
        /// record, -99 unparseable, malformed or refused reply, -999 an exception. It starts at -1,
        /// which no handler treats as success.
        /// </summary>
        int webcallstat = -1;
        /// <summary>
        /// Message shown to the user for any non-zero webcallstat; it is set by the same call that
        /// sets the code and is left unchanged on success.
        /// </summary>
        string webResponse = "";
        /// <summary>
        /// Per-row scratch values for CallasyncFindpass. Each one is assigned on every Table row,
        /// either from the element text or as "--" when the element is absent, so no value carries
        /// over from the previous row.
        /// </summary>
        string srnoP = "";
        string reqtypeP = "";
        string nameP = "";
        string relationP = "";
        string mobilenoP = "";
        string statusP = "";
        string passnoP = "";
        string passStatusP = "";
        /// <summary>
        /// Scratch values for CallasyncFindDOMPass; each defaults to an empty string when its
        /// element is missing, and an empty scodeP is what marks a row as not found.
        /// </summary>
        string scodeP = "";
        string staffnameP = "";
        string staffgenderP = "";
        string staffmobnoP = "";
        /// <summary>
        /// Wires the buttons and fills the pickers according to user type. When the network is
        /// available and the employee and site settings are present, it then starts an initial
        /// search over all request types.
        /// </summary>
        public PassRequest ()
		{
			// InitializeComponent creates the XAML controls, so it must run before any use of
			// btn_find, pick_ReqFor or the other named views.
			InitializeComponent ();
            
            this.Title = "Pass Request";

            //Button
            btn_find.Clicked += OnBtnFind;
            btn_submit.Clicked += OnBtnSubmit;

            //For Family // Domestic
            PSlistView.IsVisible = false;

            // ToUpper makes the user type check case-insensitive, so "admin" also gets the
            // Domestic option; other users can only request for All or Family.
            if (Settings.USERTYPE.ToUpper().Equals("ADMIN"))
            {
                List<string> ReqForneed = new List<string>
                {
                    "All",
                    "Family",
                    "Domestic"
                };
                pick_ReqFor.ItemsSource = ReqForneed;
            }
            else
            {
                List<string> ReqForneed = new List<string>
                {
                    "All",
                    "Family"
                };
                pick_ReqFor.ItemsSource = ReqForneed;
            }
            // The first entry is selected before the handler is subscribed, so OnselectReqFor does
            // not run for this initial choice and the controls keep their start-up visibility.
            pick_ReqFor.SelectedIndex = 0;
            pick_ReqFor.SelectedIndexChanged += OnselectReqFor;
        




        //Picker Req Type
        List<string> ReqTypeneed = new List<string>
            {
                "New",
                "Re-Issue",
                "Cancel"
            };

            // The request type picker starts with no selection, so OnBtnSubmit refuses to send
            // until the user picks one.
            pick_Reqtype.ItemsSource = ReqTypeneed;


            //------------Page Func----------------
            try
            {
            
                // The initial search runs only with a network connection; otherwise a toast is
                // shown and the list stays hidden.
                if (commonCls.IsNetworkAvailable())
                {
                    if (pick_ReqFor.SelectedIndex >= 0)
                    {
                        string empcode_P = Settings.EMPCODE;
                        string sitename_P = Settings.SITENAME;
                        string ReqFor_P = pick_ReqFor.SelectedItem.ToString();

                        // A missing employee or site setting ends the page set-up here with a
                        // toast, and no search is made.
                        if (empcode_P == null || empcode_P.Equals(""))
                        {
                            XFToast.ShortMessage("Unable to fetch emp code");
                            return;
                        }

                        if (sitename_P == null || sitename_P.Equals(""))
                        {
                            XFToast.ShortMessage("Unable to fetch site code");
                            return;
                        }

                        // An employee code containing a hyphen is replaced by what BforeHyphen
                        // returns for it; every handler that sends EMP_CODE repeats this step.
                        if (empcode_P.Contains("-"))
                        {
                            empcode_P = commonCls.BforeHyphen(empcode_P, "-");
                        }

                        // The service takes the request scope as one letter: "All" becomes "A",
                        // "Family" becomes "F" and "Domestic" becomes "D". The request type is
                        // sent empty.
                        ReqFor_P = ReqFor_P.Substring(0, 1).Trim();

                        // InitPage is async void, so the constructor returns at once and the list
                        // is filled later, when the search completes.
                        InitPage(empcode_P, sitename_P, ReqFor_P, "");
                    }
                    else
                    {
                        XFToast.ShortMessage("Please select 'RequestFor'");
                    }
                }
                else {
                    XFToast.ShortMessage("No Internet Connection!");
                }

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Runs when the user changes the request scope, and any change hides the current result
        /// list until the next search. Domestic switches the page to lookup mode: the pass number
        /// entry is shown and the request type picker and Submit are hidden, since in that mode
        /// OnBtnFind looks up one pass by its number instead of loading the list. Any other choice
        /// restores the list-and-submit controls.
        /// </summary>
        void OnselectReqFor(object sender, EventArgs e)
        {

            string ReqFor_P = pick_ReqFor.SelectedItem.ToString();
            if (pick_ReqFor.SelectedIndex >= 0)
            {
                PSlistView.IsVisible = false;

            }

            if (ReqFor_P.Equals("Domestic"))
            {

                edt_passno.IsVisible = true;
                Reqtype.IsVisible = false;
                pick_Reqtype.IsVisible = false;
                btn_submit.IsVisible = false;


            }
            else
            {

                edt_passno.IsVisible = false;
                Reqtype.IsVisible = true;
                pick_Reqtype.IsVisible = true;
                btn_submit.IsVisible = true;

            }

        }

        /// <summary>
        /// Runs one list search and puts its result on screen. It clears the row list, shows the
        /// spinner, awaits CallasyncFindpass off the UI thread, then acts on webcallstat. On 0 it
        /// shows the list with Submit enabled; on -11 it shows the message and disables Submit; on
        /// any other code it shows the message only and leaves the previous BindingContext in
        /// place.
        /// </summary>
        async void InitPage(string empcode_P, string sitename_P, string ReqFor_P, string ReqType_P)
        {
            try
            {
                passreq_listModel = new List<PassRequestList_Model>();
                // Find waits for this search, so no second search adds into the same list.
                btn_find.IsEnabled = false;
                waitCyclePassReq.IsVisible = true;
                waitCyclePassReq.IsRunning = true;

                // Task.Run with an async lambda returns the unwrapped task, so this await lasts
                // until CallasyncFindpass has finished and set webcallstat and webResponse; the
                // code below then continues on the UI thread.
                await Task.Run(() =>
                {
                    return CallasyncFindpass(commonCls.GetServiceLink(), empcode_P, sitename_P, ReqFor_P, ReqType_P);

                });

                // The controls are restored before the result is examined, so they come back on
                // every outcome, including an exception inside the call, which CallasyncFindpass
                // turns into -999.
                btn_find.IsEnabled = true;
                waitCyclePassReq.IsVisible = false;
                waitCyclePassReq.IsRunning = false;

                if (webcallstat == 0)
                {
                    PSlistView.IsVisible = true;
                    btn_submit.IsEnabled = true;

                    // The rows are copied into a fresh ObservableCollection that becomes the
                    // page's BindingContext. Child views such as PSlistView inherit it unless they
                    // set their own, and that inherited context is where OnBtnSubmit and
                    // OnPassDelRequest_Tapped read the rows back.
                    ObservableCollection<PassRequestList_Model> passreq_collection = new ObservableCollection<PassRequestList_Model>();
                    var Listrq = passreq_listModel.ToArray();
                    for (int i = 0; i < passreq_listModel.Count; i++)
                    {
                        passreq_collection.Add(Listrq[i]);
                    }
                    BindingContext = passreq_collection;
                }

                else if (webcallstat == -11)
                {
                    XFToast.LongMessage(webResponse);
                    // Submit is disabled here, and only a later successful search enables it
                    // again.
                    btn_submit.IsEnabled = false;
                }
                else if (webcallstat == -99)
                {
                    XFToast.LongMessage(webResponse);
                }
                else
                {
                    XFToast.LongMessage(webResponse);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts the list search to the GET_PASSREQSEARCH operation and parses the reply into
        /// passreq_listModel. The int it returns is also stored in webcallstat, which is what
        /// callers read. Rows are appended, so the caller must supply an empty list first, as
        /// InitPage does.
        /// </summary>
        async Task<int> CallasyncFindpass(string srvcURL, string empcode_P, string sitename_P, string reqFor_P, string reqType_P)
        {
            try
            {

                //Req XML
                string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                // The inner request is one Table holding the employee code, site, one-letter scope
                // and request type. For example, employee "E1", site "S1", scope "F" and an empty
                // type give
                // <NewDataSet><Table><EMP_CODE>E1</EMP_CODE><SITE_CODE>S1</SITE_CODE><REQ_FOR>F</REQ_FOR><REQ_TYPE></REQ_TYPE></Table></NewDataSet>.
                xmlStr += "<NewDataSet>";
                xmlStr += "<Table>";
                xmlStr += "<EMP_CODE>";
                xmlStr += empcode_P;
                xmlStr += "</EMP_CODE>";
                xmlStr += "<SITE_CODE>";
                xmlStr += sitename_P;
                xmlStr += "</SITE_CODE>";
                xmlStr += "<REQ_FOR>";
                xmlStr += reqFor_P; 
                xmlStr += "</REQ_FOR>";
                xmlStr += "<REQ_TYPE>";
                xmlStr += reqType_P;  
                xmlStr += "</REQ_TYPE>";
                xmlStr += "</Table>";
                xmlStr += "</NewDataSet>";


                // The whole inner document goes through EncryptString and travels as the text of
                // tem:DATA. The tem prefix is bound to the namespace from GetNamespace, and
                // DEVICE_ID is sent empty.
                string requestString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                + "<soapenv:Header/>"
                                + "<soapenv:Body>"
                                + "<tem:GET_PASSREQSEARCH>"
                                + "<tem:DATA>"
                                + commonCls.EncryptString(xmlStr)
                                + "</tem:DATA>"
                                + "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>"
                                + "</tem:GET_PASSREQSEARCH>"
                                + "</soapenv:Body>"
                                + "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // The timeout is 200 seconds. A request that runs longer makes PostAsync
                    // throw, and the outer catch turns that into -999 with the exception's
                    // message.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction header is the prefix from GetSoapAction followed by the
                    // operation name, wrapped in double quotes, and names the same operation as
                    // the body element.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_PASSREQSEARCH" + "\"");

                    // text/xml in UTF-8 is the SOAP 1.1 content type, matching the SOAP 1.1
                    // envelope namespace used above.
                    var content = new StringContent(requestString, System.Text.Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {

                        // The body is read whatever the HTTP status, so a fault reply is handled
                        // by the parsing below rather than by its status code.
                        string result = await responseData.Content.ReadAsStringAsync();


                        String strOutput = "";
                        try
                        {
                            // ReadToFollowing moves to the first element named
                            // GET_PASSREQSEARCHResult, and ReadInnerXml takes its content, which
                            // DecryptString turns into the reply document.
                            using (XmlReader xReader_ = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                xReader_.ReadToFollowing("GET_PASSREQSEARCHResult");
                                string strResult = xReader_.ReadInnerXml();

                                strOutput = commonCls.DecryptString(strResult);

                            }
                        }
                        catch (Exception ex)
                        {
                            // A reply that does not parse is a server problem (-99), not "No
                            // Record Found".
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webcallstat = -99;
                                return -99;

                            }
                            webResponse = "Invalid response from Server.";
                            webcallstat = -99;
                            return -99;
                        }

                        // An empty decrypted reply or an empty NewDataSet means no rows. The call
                        // returns -11 with a message, which makes InitPage disable Submit.
                        if (strOutput.Equals("") || strOutput.Equals("<NewDataSet />"))
                        {
                            webResponse = "No Record Found. Please try again!!";
                            webcallstat = -11;
                            return -11;
                        }

                        // XmlDocument.Load throws on malformed XML. That exception is not caught
                        // here and ends up in the outer catch as -999.
                        XmlDocument xmlDocument = new XmlDocument();

                        xmlDocument.Load(XmlReader.Create(new System.IO.StringReader(strOutput)));

                        // GetElementsByTagName searches all descendants, so each Table under each
                        // NewDataSet becomes a row, and within a row the first element of each
                        // name is taken wherever it is nested.
                        XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("NewDataSet");
                        if (xmlNodeList.Count > 0)
                        {
                            foreach (XmlNode xmlNode in xmlNodeList)
                            {
                                XmlNodeList xmlnode_ = ((XmlElement)xmlNode).GetElementsByTagName("Table");

                                if (xmlnode_.Count >= 0)
                                {


                                    foreach (XmlNode node in xmlnode_)
                                    {
                                        /////////------------------------------------SRNO
                                        if (((XmlElement)node).GetElementsByTagName("SRNO") != null && ((XmlElement)node).GetElementsByTagName("SRNO").Count > 0)
                                        {
                                            srnoP = ((XmlElement)node).GetElementsByTagName("SRNO")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            srnoP = "--";
                                        }

                                        /////////------------------------------------TYPE
                                        if (((XmlElement)node).GetElementsByTagName("TYPE") != null && ((XmlElement)node).GetElementsByTagName("TYPE").Count > 0)
                                        {
                                            reqtypeP = ((XmlElement)node).GetElementsByTagName("TYPE")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            reqtypeP = "--";
                                        }

                                        /////////------------------------------------NAME
                                        if (((XmlElement)node).GetElementsByTagName("NAME") != null && ((XmlElement)node).GetElementsByTagName("NAME").Count > 0)
                                        {
                                            nameP = ((XmlElement)node).GetElementsByTagName("NAME")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            nameP = "--";
                                        }

                                        /////////------------------------------------RELATION

                                        if (((XmlElement)node).GetElementsByTagName("RELATION") != null && ((XmlElement)node).GetElementsByTagName("RELATION").Count > 0)
                                        {
                                            relationP = ((XmlElement)node).GetElementsByTagName("RELATION")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            relationP = "--";
                                        }

                                        /////////------------------------------------MOBILE
                                        if (((XmlElement)node).GetElementsByTagName("MOBILE") != null && ((XmlElement)node).GetElementsByTagName("MOBILE").Count > 0)
                                        {
                                            mobilenoP = ((XmlElement)node).GetElementsByTagName("MOBILE")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            mobilenoP = "--";
                                        }

                                        /////////------------------------------------STATUS
                                        if (((XmlElement)node).GetElementsByTagName("STATUS") != null && ((XmlElement)node).GetElementsByTagName("STATUS").Count > 0)
                                        {
                                            statusP = ((XmlElement)node).GetElementsByTagName("STATUS")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            statusP = "--";
                                        }

                                        /////////------------------------------------PassNo
                                        if (((XmlElement)node).GetElementsByTagName("PassNo") != null && ((XmlElement)node).GetElementsByTagName("PassNo").Count > 0)
                                        {
                                            passnoP = ((XmlElement)node).GetElementsByTagName("PassNo")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            passnoP = "--";
                                        }

                                        /////////------------------------------------PassStatus
                                        if (((XmlElement)node).GetElementsByTagName("PassStatus") != null && ((XmlElement)node).GetElementsByTagName("PassStatus").Count > 0)
                                        {
                                            passStatusP = ((XmlElement)node).GetElementsByTagName("PassStatus")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            passStatusP = "--";
                                        }

                                        /////////------------------------------------PRINT
                                        if (((XmlElement)node).GetElementsByTagName("PRINT") != null && ((XmlElement)node).GetElementsByTagName("PRINT").Count > 0)
                                        {
                                            string PRINTP = ((XmlElement)node).GetElementsByTagName("PRINT")[0].InnerText.Trim();
                                        }

                                        /////////------------------------------------HANDOVER_FLG
                                        if (((XmlElement)node).GetElementsByTagName("HANDOVER_FLG") != null && ((XmlElement)node).GetElementsByTagName("HANDOVER_FLG").Count > 0)
                                        {
                                            string handover_flgP = ((XmlElement)node).GetElementsByTagName("HANDOVER_FLG")[0].InnerText.Trim();
                                        }

                                        /////////------------------------------------APPROVE_FLG
                                        if (((XmlElement)node).GetElementsByTagName("APPROVE_FLG") != null && ((XmlElement)node).GetElementsByTagName("APPROVE_FLG").Count > 0)
                                        {
                                            string approve_flgP = ((XmlElement)node).GetElementsByTagName("APPROVE_FLG")[0].InnerText.Trim();
                                        }

                                        /////////------------------------------------PASS_CANCEL
                                        if (((XmlElement)node).GetElementsByTagName("PASS_CANCEL") != null && ((XmlElement)node).GetElementsByTagName("PASS_CANCEL").Count > 0)
                                        {
                                            string pass_cancelP = ((XmlElement)node).GetElementsByTagName("PASS_CANCEL")[0].InnerText.Trim();
                                        }

                                        /////////------------------------------------PASS_SURRENDER
                                        if (((XmlElement)node).GetElementsByTagName("PASS_SURRENDER") != null && ((XmlElement)node).GetElementsByTagName("PASS_SURRENDER").Count > 0)
                                        {
                                            string pass_surrenderP = ((XmlElement)node).GetElementsByTagName("PASS_SURRENDER")[0].InnerText.Trim();
                                        }

                                        // Appends one model per Table in reply order, and the list
                                        // view shows the rows in that same order once InitPage
                                        // copies them.
                                        passreq_listModel.Add(new PassRequestList_Model()
                                        {
                                            SrNo_P = srnoP,
                                            ReqType_P = reqtypeP,
                                            Name_P = nameP,
                                            Relation_P = relationP,
                                            MobileNo_P = mobilenoP,
                                            Status_P = statusP,
                                            PassNo_P = passnoP,
                                            PassStatus_P = passStatusP
                                        });
                                    }
                                    continue;
                                }
                                webResponse = "Invalid response from Server.";
                                webcallstat = -99;
                                return -99;
                            }
                            // This is success whenever the reply held a NewDataSet, even one with
                            // no Table rows, such as a non-self-closing empty NewDataSet; InitPage
                            // then binds an empty list.
                            webcallstat = 0;
                            return 0;
                        }
                        // A decrypted reply with no NewDataSet element at all is treated as a
                        // malformed answer, code -99.
                        webResponse = "Invalid format of response from Server.";
                        webcallstat = -99;
                        return -99;
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as a network failure, a timeout or XML that Load
                // rejects, reports its own message with code -999.
                webResponse = e.Message;
                webcallstat = -999;
                return -999;
            }

        }


    /// <summary>
    /// Handles Find. For All or Family it reruns the list search with the first letter of the
    /// scope. For Domestic it looks up the single pass typed into the pass number entry and, when
    /// the pass is found, opens its details in a popup.
    /// </summary>
    async void OnBtnFind(object sender, EventArgs e)
        {
            try
            {
            if (commonCls.IsNetworkAvailable())
            {
                

                    //Pick
                    string empcode_P = Settings.EMPCODE;
                    string sitename_P = Settings.SITENAME;
                    string ReqFor_P = pick_ReqFor.SelectedItem.ToString();

                    if (empcode_P.Contains("-"))
                    {
                        empcode_P = commonCls.BforeHyphen(empcode_P, "-");
                    }

                    // Any scope other than All or Family, which with the pickers filled in the
                    // constructor means Domestic, switches to the single-pass lookup.
                    if (ReqFor_P.Equals("Family") || ReqFor_P.Equals("All"))
                    {
                        // InitPage is not awaited here; it disables Find itself while its search
                        // runs.
                        InitPage(empcode_P, sitename_P, ReqFor_P.Substring(0, 1), "");

                    }
                    else
                    {
                        // A fresh four-slot array is filled by CallasyncFindDOMPass: S_CODE, staff
                        // name, gender and mobile number, in that order. That method clears its
                        // first slot when the returned S_CODE is empty.
                        PassData = new string[4];

                        // The pass number comes from the entry that OnselectReqFor shows only in
                        // Domestic mode; an empty entry gets only a toast.
                        string passno = edt_passno.Text;

                        if (passno != null && !passno.Equals(""))
                        {
                            // Find is disabled around the lookup, so a second tap cannot start
                            // another lookup that overwrites PassData and webcallstat in the
                            // meantime. No spinner is shown in this mode.
                            btn_find.IsEnabled = false;
                            await Task.Run(() =>
                            {
                                return CallasyncFindDOMPass(commonCls.GetServiceLink(), passno);
                            });
                            btn_find.IsEnabled = true;

                            // webcallstat is 0 only when CallasyncFindDOMPass stored a non-empty
                            // S_CODE, so the popup gets a filled first slot.
                            if (webcallstat == 0)
                            {

                                if (PassData != null)
                                {
                                    // PassDomesticDetails is pushed as an animated
                                    // Rg.Plugins.Popup page and receives the PassData array
                                    // itself, not a copy.
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PassDomesticDetails(PassData), true);
                                }
                                else
                                {
                                    XFToast.LongMessage("No Record Found.");

                                }

                            }

                            else if (webcallstat == -11)
                            {
                                XFToast.LongMessage(webResponse);
                            }
                            else if (webcallstat == -99)
                            {
                                XFToast.LongMessage(webResponse);
                            }
                            else
                            {
                                XFToast.LongMessage(webResponse);
                            }
                        }
                        else
                        {
                            XFToast.LongMessage("Please enter pass no.");

                        }
                    
                }

            }
            else
            {
                XFToast.LongMessage("No Internet connection !");
            }
            }
            catch (Exception ex)
            {

            }
        }

       /// <summary>
       /// Sends a delete request for every ticked row of the current list through the same
       /// SET_PASSREQSUBMIT call that OnBtnSubmit uses. The rows are read back from
       /// PSlistView.BindingContext, so a search must have bound them first. Nothing is sent when
       /// no row is ticked.
       /// </summary>
       async void OnPassDelRequest_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    // REQ_TYPE "D" is sent for every row of this request. It is distinct from the
                    // REQ_FOR value "D" that domestic rows carry.
                    string ReqP = "D";
                    //Pick
                    string empcode_P = Settings.EMPCODE;
                    string sitename_P = Settings.SITENAME;

                    if (empcode_P.Contains("-"))
                    {
                        empcode_P = commonCls.BforeHyphen(empcode_P, "-");
                    }

                    // DeleteC counts the ticked rows and decides below whether anything is sent at
                    // all.
                    int DeleteC = 0;
                    var listS = PSlistView.BindingContext as ObservableCollection<PassRequestList_Model>;
                    var listQ = listS.ToArray<PassRequestList_Model>();

                    //Req XML
                    string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                    xmlStr += "<NewDataSet>";
                    // Each ticked row becomes one Table and unticked rows add nothing, so the
                    // document lists only the chosen rows, in list order.
                    for (var i = 0; i < listQ.Length; i++)
                    {
                        var _pStatus = listQ[i];

                        if (_pStatus.Selected_P == true)
                        {
                            DeleteC++;
                            // ToUpper lets the TYPE text from the search match regardless of case,
                            // so "Family" and "FAMILY" both take the family branch.
                            string reqType = _pStatus.ReqType_P.ToUpper();

                            string reqFor = "";
                            string S_CODE = "";
                            string F_CODE = "";

                            string staff_type = "";
                            // Family rows send their SrNo as F_CODE and leave S_CODE null, which
                            // string concatenation writes as an empty element; all other rows send
                            // SrNo as S_CODE. Only Domestic rows get "D" as REQ_FOR and
                            // STAFF_TYPE, and a row of any other type sends both of them empty.
                            if (reqType.Equals("FAMILY"))
                            {
                                reqFor = "F";
                                F_CODE = _pStatus.SrNo_P;
                                S_CODE = null;

                                staff_type = "F";
                            }
                            else
                            {
                                if (reqType.Equals("DOMESTIC"))
                                {
                                    reqFor = "D";
                                    staff_type = "D";
                                }

                                F_CODE = "";
                                S_CODE = _pStatus.SrNo_P;
                            }

                            // Example: a ticked Family row with SrNo "12" and pass "P7" gives
                            // <Table><S_CODE></S_CODE><PASS_NO>P7</PASS_NO><F_CODE>12</F_CODE>.
                            // The employee code, site, REQ_FOR F, STAFF_TYPE F and REQ_TYPE D
                            // follow, then </Table>.
                            xmlStr += "<Table>";

                            xmlStr += "<S_CODE>";
                            xmlStr += S_CODE;
                            xmlStr += "</S_CODE>";

                            xmlStr += "<PASS_NO>";
                            xmlStr += _pStatus.PassNo_P;
                            xmlStr += "</PASS_NO>";

                            xmlStr += "<F_CODE>";
                            xmlStr += F_CODE;
                            xmlStr += "</F_CODE>";

                            xmlStr += "<EMP_CODE>";
                            xmlStr += empcode_P;
                            xmlStr += "</EMP_CODE>";

                            xmlStr += "<SITE_CODE>";
                            xmlStr += sitename_P;
                            xmlStr += "</SITE_CODE>";

                            xmlStr += "<REQ_FOR>";
                            xmlStr += reqFor;
                            xmlStr += "</REQ_FOR>";

                            xmlStr += "<STAFF_TYPE>";
                            xmlStr += staff_type;
                            xmlStr += "</STAFF_TYPE>";

                            xmlStr += "<REQ_TYPE>";
                            xmlStr += ReqP;
                            xmlStr += "</REQ_TYPE>";

                            xmlStr += "</Table>";
                        }
                    }

                    xmlStr += "</NewDataSet>";

                    // The spinner and the submit call run only when at least one row was ticked;
                    // otherwise the user is asked to select rows.
                    if (DeleteC > 0)
                    {

                        waitCyclePassReq.IsVisible = true;
                        waitCyclePassReq.IsRunning = true;

                        // As in InitPage, the unwrapped task is awaited, so webcallstat holds this
                        // call's result when the toast is chosen.
                        await Task.Run(() =>
                        {
                            return CallAsyncPassReqSubmit(commonCls.GetServiceLink(), xmlStr);
                        });

                        waitCyclePassReq.IsVisible = false;
                        waitCyclePassReq.IsRunning = false;

                        // Any non-zero code shows webResponse. That covers -11 for an empty reply
                        // and -99 carrying the server's own text when it did not answer "Success".
                        if (webcallstat == 0)
                        {
                            XFToast.ShortMessage("Successfully Delete Request Sent!!");
                        }
                        else if (webcallstat == -99)
                        {
                            XFToast.ShortMessage(webResponse);
                        }
                        else
                        {
                            XFToast.ShortMessage(webResponse);
                        }
                    }


                    else
                    {
                        XFToast.ShortMessage("Please select Data first !");
                    }


                }
                else
                {
                    XFToast.ShortMessage("No internet connection !");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up one domestic pass by number through GET_PASSREQSEARCH_D and copies the staff
        /// details into PassData. PassData must already hold a four-slot array, which OnBtnFind
        /// sets up before each call. The method returns 0 only when a row with a non-empty S_CODE
        /// was stored.
        /// </summary>
        async Task<int> CallasyncFindDOMPass(string srvcURL, string PassNo)
        {
            try
            {

                //Req XML
                string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlStr += "<NewDataSet>";
                xmlStr += "<Table>";
                xmlStr += "<PASS_NO>";
                xmlStr += PassNo;
                xmlStr += "</PASS_NO>";
                xmlStr += "</Table>";
                xmlStr += "</NewDataSet>";


                // The request carries only the pass number. It is wrapped, encrypted and posted as
                // in CallasyncFindpass, with the _D operation name in the body, in the SOAPAction
                // header and in the Result element that is read back.
                string requestString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                + "<soapenv:Header/>"
                                + "<soapenv:Body>"
                                + "<tem:GET_PASSREQSEARCH_D>"
                                + "<tem:DATA>"
                                + commonCls.EncryptString(xmlStr)
                                + "</tem:DATA>"
                                + "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>"
                                + "</tem:GET_PASSREQSEARCH_D>"
                                + "</soapenv:Body>"
                                + "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_PASSREQSEARCH_D" + "\"");

                    var content = new StringContent(requestString, System.Text.Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {

                        string result = await responseData.Content.ReadAsStringAsync();


                        String strOutput = "";
                        try
                        {
                            using (XmlReader xReader_ = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // The reply is handled as in the list search: find
                                // GET_PASSREQSEARCH_DResult, take its content and decrypt it.
                                xReader_.ReadToFollowing("GET_PASSREQSEARCH_DResult");
                                string strResult = xReader_.ReadInnerXml();
                                strOutput = commonCls.DecryptString(strResult);

                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webcallstat = -99;
                                return -99;

                            }
                            webResponse = "Invalid response from Server.";
                            webcallstat = -99;
                            return -99;
                        }

                        // An empty reply or an empty NewDataSet gives -11 with a message, and
                        // PassData is left as OnBtnFind created it.
                        if (strOutput.Equals("") || strOutput.Equals("<NewDataSet />"))
                        {
                            webResponse = "No Record Found. Pls try again!!";
                            webcallstat = -11;
                            return -11;
                        }

                        XmlDocument xmlDocument = new XmlDocument();

                        xmlDocument.Load(XmlReader.Create(new System.IO.StringReader(strOutput)));

                        XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("NewDataSet");
                        if (xmlNodeList.Count > 0)
                        {
                            foreach (XmlNode xmlNode in xmlNodeList)
                            {
                                XmlNodeList xmlnode_ = ((XmlElement)xmlNode).GetElementsByTagName("Table");
                                if (xmlnode_.Count >= 0)
                                {

                                    // Every Table row writes into PassData, so with several rows
                                    // the last one decides the result. A later found row replaces
                                    // all four slots, while a later empty one nulls slot 0 and
                                    // leaves the other three from the earlier row.
                                    foreach (XmlNode node in xmlnode_)
                                    {
                                        ///////------------------------------------S_CODE
                                        if (((XmlElement)node).GetElementsByTagName("S_CODE") != null && ((XmlElement)node).GetElementsByTagName("S_CODE").Count > 0)
                                        {
                                            // A missing element falls back to an empty string
                                            // rather than "--" as in the list search, since an
                                            // empty S_CODE is the not-found test below.
                                            scodeP = ((XmlElement)node).GetElementsByTagName("S_CODE")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            scodeP = "";
                                        }

                                        /////////------------------------------------STAFF_NAME 
                                        if (((XmlElement)node).GetElementsByTagName("STAFF_NAME") != null && ((XmlElement)node).GetElementsByTagName("STAFF_NAME").Count > 0)
                                        {
                                            staffnameP = ((XmlElement)node).GetElementsByTagName("STAFF_NAME")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            staffnameP = "";
                                        }

                                        ///////------------------------------------STAFF_GENDER 
                                        if (((XmlElement)node).GetElementsByTagName("STAFF_GENDER") != null && ((XmlElement)node).GetElementsByTagName("STAFF_GENDER").Count > 0)
                                        {
                                            staffgenderP = ((XmlElement)node).GetElementsByTagName("STAFF_GENDER")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            staffgenderP = "";
                                        }

                                        /////////------------------------------------STAFF_MOB_NO 
                                        if (((XmlElement)node).GetElementsByTagName("STAFF_MOB_NO") != null && ((XmlElement)node).GetElementsByTagName("STAFF_MOB_NO").Count > 0)
                                        {
                                            staffmobnoP = ((XmlElement)node).GetElementsByTagName("STAFF_MOB_NO")[0].InnerText.Trim();
                                        }
                                        else
                                        {
                                            staffmobnoP = "";
                                        }

                                        // An empty S_CODE marks the row as not found, which clears
                                        // PassData's first slot.
                                        if (!scodeP.Equals(""))
                                        {
                                            PassData[0]= scodeP;
                                            PassData[1] = staffnameP;
                                            PassData[2] = staffgenderP;
                                            PassData[3] = staffmobnoP;
                                        }
                                        else
                                        {
                                            PassData[0] = null;
                                        }
                                     }
                                    continue;
                                }
                                webResponse = "Invalid response from Server.";
                                webcallstat = -99;
                                return -99;
                            }
                            // After the loop, the first slot decides: set means success (0), null
                            // means not found (-11). A reply with a NewDataSet but no Table leaves
                            // slot 0 null from the new array, so it also gives -11.
                            if (PassData!=null && PassData[0]!=null)
                            {
                                webcallstat = 0;
                                return 0;

                            }
                            else
                            {
                                webResponse = "No Record Found !!";
                                webcallstat = -11;
                                return -11;
                            }
                        }
                        webResponse = "Invalid format of response from Server.";
                        webcallstat = -99;
                        return -99;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a failed or timed-out post or XML that cannot be loaded,
                // report their message as -999, which OnBtnFind then shows.
                webResponse = e.Message;
                webcallstat = -999;
                return -999;
            }

        }

        /// <summary>
        /// Sends the chosen request type for every ticked row of the current list. The picker text
        /// is mapped to a one-letter REQ_TYPE, and each ticked row becomes a Table in the same
        /// layout as the delete request. The whole document then goes to CallAsyncPassReqSubmit.
        /// Without a network connection, a picked request type or at least one ticked row, only a
        /// toast is shown.
        /// </summary>
        async void OnBtnSubmit(object sender, EventArgs e)
        {
            if (commonCls.IsNetworkAvailable())
            {
                if (pick_Reqtype.SelectedIndex >= 0)
                {
                    string ReqP = "";
                    //Pick
                    string empcode_P = Settings.EMPCODE;
                    string sitename_P = Settings.SITENAME;
                    string pickedReqType = pick_Reqtype.SelectedItem.ToString();

                    if (empcode_P.Contains("-"))
                    {
                        empcode_P = commonCls.BforeHyphen(empcode_P, "-");
                    }

                    if (pickedReqType.Equals("New"))
                    {
                        ReqP = "N";
                    }
                    else if (pickedReqType.Equals("Re-Issue"))
                    {
                        ReqP = "I";

                    }
                    else if (pickedReqType.Equals("Cancel"))
                    {
                        ReqP = "C";
                    }

                    int PassReC = 0;
                    var listS = PSlistView.BindingContext as ObservableCollection<PassRequestList_Model>;
                    // Before any search has loaded rows the cast gives null: no row is selected then.
                    var listQ = listS == null ? new PassRequestList_Model[0] : listS.ToArray<PassRequestList_Model>();

                    //Req XML
                    string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                    xmlStr += "<NewDataSet>";
                    // The row order and per-row fields match OnPassDelRequest_Tapped; only the
                    // REQ_TYPE letter differs.
                    for (var i = 0; i < listQ.Length; i++)
                    {
                        var _pStatus = listQ[i];

                        if (_pStatus.Selected_P == true)
                        {
                            PassReC++;

                            string reqType = _pStatus.ReqType_P.ToUpper();

                            string reqFor = "";
                            string S_CODE = "";
                            string F_CODE = "";

                            string staff_type = "";
                            // The uppercased TYPE text picks the code column: FAMILY rows fill
                            // F_CODE and leave S_CODE empty, and every other row fills S_CODE;
                            // only DOMESTIC rows also get "D" for REQ_FOR and STAFF_TYPE.
                            if (reqType.Equals("FAMILY"))
                            {
                                reqFor = "F";
                                F_CODE = _pStatus.SrNo_P;
                                S_CODE = null;

                                staff_type = "F";
                            }
                            else
                            {
                                if (reqType.Equals("DOMESTIC"))
                                {
                                    reqFor = "D";
                                    staff_type = "D";
                                }

                                S_CODE = _pStatus.SrNo_P;
                                F_CODE = "";
                            }

                            xmlStr += "<Table>";

                            xmlStr += "<S_CODE>";
                            xmlStr += S_CODE;
                            xmlStr += "</S_CODE>";

                            xmlStr += "<PASS_NO>";
                            xmlStr += _pStatus.PassNo_P;
                            xmlStr += "</PASS_NO>";

                            xmlStr += "<F_CODE>";
                            xmlStr += F_CODE;
                            xmlStr += "</F_CODE>";

                            xmlStr += "<EMP_CODE>";
                            xmlStr += empcode_P;
                            xmlStr += "</EMP_CODE>";

                            xmlStr += "<SITE_CODE>";
                            xmlStr += sitename_P;
                            xmlStr += "</SITE_CODE>";

                            xmlStr += "<REQ_FOR>";
                            xmlStr += reqFor;
                            xmlStr += "</REQ_FOR>";

                            xmlStr += "<STAFF_TYPE>";
                            xmlStr += staff_type;
                            xmlStr += "</STAFF_TYPE>";

                            // REQ_TYPE is the same letter for every row in the document, taken
                            // from the picker once before the loop.
                            xmlStr += "<REQ_TYPE>";
                            xmlStr += ReqP;
                            xmlStr += "</REQ_TYPE>";

                            xmlStr += "</Table>";
                        }
                    }

                    xmlStr += "</NewDataSet>";

                    // Nothing is sent unless at least one row is ticked.
                    if (PassReC > 0)
                    {

                        waitCyclePassReq.IsVisible = true;
                        waitCyclePassReq.IsRunning = true;

                        // The call is awaited off the UI thread. The spinner is hidden again after
                        // it on every outcome, since CallAsyncPassReqSubmit catches its own
                        // exceptions.
                        await Task.Run(() =>
                        {
                            return CallAsyncPassReqSubmit(commonCls.GetServiceLink(), xmlStr);
                        });

                        waitCyclePassReq.IsVisible = false;
                        waitCyclePassReq.IsRunning = false;

                        // Success needs the decrypted reply to be exactly "Success"; every other
                        // outcome shows webResponse.
                        if (webcallstat == 0)
                        {
                            XFToast.ShortMessage("Successfully Request Sent");
                        }
                        else if (webcallstat == -99)
                        {
                            XFToast.ShortMessage(webResponse);
                        }
                        else
                        {
                            XFToast.ShortMessage(webResponse);
                        }
                    }
                    else
                    {
                        XFToast.ShortMessage("Please select Data first !");
                    }

                }
                else
                {
                    XFToast.ShortMessage("Please Select Request Type !");
                }
            }
            else
            {
                XFToast.ShortMessage("No internet connection !");
            }

        }

        /// <summary>
        /// Posts an already built NewDataSet document to the SET_PASSREQSUBMIT operation, for both
        /// submit and delete requests. The decrypted reply is matched as plain text: "Success"
        /// gives 0, an empty reply or empty NewDataSet gives -11, and any other text is passed to
        /// the user as the -99 message.
        /// </summary>
        async Task<int> CallAsyncPassReqSubmit(string srvcURL, string Xmlstr_)
        {
            try
            {
                // The caller's XML is encrypted whole and carried as tem:DATA with an empty
                // DEVICE_ID, in the same envelope layout as the search calls.
                string requestString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                     + "<soapenv:Header/>"
                                     + "<soapenv:Body>"
                                     + "<tem:SET_PASSREQSUBMIT>"
                                     + "<tem:DATA>"
                                     + commonCls.EncryptString(Xmlstr_)
                                     + "</tem:DATA>"
                                     + "<tem:DEVICE_ID>"
                                     + ""
                                     + "</tem:DEVICE_ID>"
                                     + "</tem:SET_PASSREQSUBMIT>"
                                     + "</soapenv:Body>"
                                     + "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction header names SET_PASSREQSUBMIT after the GetSoapAction
                    // prefix, in quotes, matching the body element.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SET_PASSREQSUBMIT" + "\"");

                    var content = new StringContent(requestString, System.Text.Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        // The body is read without checking the HTTP status; the Result parsing
                        // below decides the outcome.
                        string result = await responseData.Content.ReadAsStringAsync();

                        string returnString = "";
                        try
                        {
                            using (XmlReader xReader_ = XmlReader.Create(new System.IO.StringReader(result)))
                            {
                                // ReadToFollowing finds the first SET_PASSREQSUBMITResult element,
                                // and its content is decrypted into the plain reply text.
                                xReader_.ReadToFollowing("SET_PASSREQSUBMITResult");
                                string strResult = xReader_.ReadInnerXml();
                                returnString = commonCls.DecryptString(strResult);

                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webcallstat = -99;
                                return -99;

                            }
                            webResponse = "Invalid response from Server.";
                            webcallstat = -99;
                            return -99;
                        }

                        // This check comes before the Success test, so an empty reply never counts
                        // as success.
                        if (returnString.Equals("") || returnString.Equals("<NewDataSet />"))
                        {
                            webResponse = "No Record Found. Pls try again!!";
                            webcallstat = -11;
                            return -11;
                        }
                        else
                        {
                            if (returnString.Equals("Success"))
                            {
                                webcallstat = 0;
                                return 0;
                            }
                            else
                            {
                                // The server's reply text itself becomes the message, so the toast
                                // shows what the service said rather than a fixed text.
                                webResponse = returnString;
                                webcallstat = -99;
                                return -99;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a failed or timed-out post, report their own message with
                // -999, which the callers show as the toast.
                webResponse = e.Message;
                webcallstat = -999;
                return -999;
            }

        }

        

    }
}
