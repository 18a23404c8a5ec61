/*
 * Lets an employee look up stock items for the site held in Settings and send exchange requests
 * for the rows they choose. Find builds an XML query, wraps it encrypted in a SOAP
 * GET_STOCK_REQ_SELECT call, decrypts the reply and turns each Table element into an
 * ExchangeStockReq_Model that becomes the page's BindingContext. Submit reads that same collection
 * back through the list view, turns every selected and complete row into a Table element, and
 * posts it with SET_STOCK_REQ_SUBMIT. The web-call methods return nothing useful to their callers.
 * They report through the shared fields ReturnValue, findCallStat and webCallStat, which the click
 * handlers read after awaiting, so Find must succeed before Submit has anything to send.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExchangeStockRequest : ContentPage
    {
        /// <summary>
        /// Message text for the last failed or empty call, set by both web-call methods and shown
        /// as a toast by the click handlers; it is only meaningful when the matching status field
        /// is not 0.
        /// </summary>
        string ReturnValue;
        private Commons commonCls = new Commons();
        /// <summary>
        /// Rows parsed from the last Find reply; OnFind replaces it with a new list before each
        /// call so that rows from an earlier search are not kept.
        /// </summary>
        private List<ExchangeStockReq_Model> ExstockData;
        /// <summary>
        /// Status of the last Find: 0 on success, -11 no records, -99 on failures.
        /// </summary>
        private int findCallStat = -1;
        /// <summary>
        /// Site read from Settings in the constructor; it is both the only picker item and the
        /// SITE_CODE sent by Find.
        /// </summary>
        string Sitename = "";

        /// <summary>
        /// Scratch values for one Table element during parsing; each is overwritten (or reset to
        /// "") for every row before the model is built, so no value carries over from the previous
        /// row.
        /// </summary>
        string empcode_ = "";
        string stockcode_ = "";
        string type_ = "";
        string sector_ = "";
        string assetnumber_ = "";
        string invemtryname_ = "";
        string brand_ = "";

        /// <summary>
        /// Shared by Find and Submit: Submit sets it on every path it returns by, and Find sets it
        /// on every non-success path, so OnFind checks findCallStat first and only then reads this
        /// field.
        /// </summary>
        int webCallStat = -1;

        public ExchangeStockRequest()
        {
            InitializeComponent();

            Title = "Exchange Stock Request";
            // Both handlers are async void, so any exception that escapes them is not caught by
            // the caller; OnSubmit wraps its body in try/catch for this reason.
            Find_Btn.Clicked += OnFind;
            Submit_ESR.Clicked += OnSubmit;

            // The list stays hidden until a Find returns rows.
            ESRlistView.IsVisible = false;

            Sitename = TOWNSHIP_APP.Helpers.Settings.SITENAME;

            // With a site in Settings the picker holds just that one entry and starts selected, so
            // OnFind's SelectedIndex check passes without user input.
            if (!Sitename.Equals(string.Empty))
            {
                List<string> townshipsName = new List<string>();
                townshipsName.Add(Sitename);
                pick_TownShipExch.ItemsSource = townshipsName;
                pick_TownShipExch.SelectedIndex = 0;
            }
            else
            {
                pick_TownShipExch.SelectedIndex = -1;//for first displaying blank.
            }

        }
        //Find OnClick
        private async void OnFind(object sender, System.EventArgs args)
        {
            // A missing network is reported before any work is done, so no call is attempted
            // offline.
            if (commonCls.IsNetworkAvailable())
            {
                string Empcode = TOWNSHIP_APP.Helpers.Settings.EMPCODE;
                string User_Type = "EMP";
                string Asset_Type = "N"; //N=>not


                // Without a selected township no request is sent and only a toast appears.
                if (pick_TownShipExch.SelectedIndex >= 0)
                {
                    // If any value is null (for example no EMPCODE in Settings) the handler simply
                    // ends with no message.
                    if (Empcode != null && User_Type != null && Asset_Type != null && Sitename != null)
                    {
                        // The spinner is shown for the length of the web call and hidden again
                        // after it whatever the outcome.
                        waitCycleExStockreq.IsVisible = true;
                        waitCycleExStockreq.IsRunning = true;

                        ExstockData = new List<ExchangeStockReq_Model>();
                        // Task.Run unwraps the async lambda, so this waits for the whole web call.
                        // Results come back through ExstockData, findCallStat, webCallStat and
                        // ReturnValue, not the return value.
                        await Task.Run(() => CallAsyncFindExStock(commonCls.GetServiceLink(), Empcode, Sitename, User_Type, Asset_Type));


                        waitCycleExStockreq.IsVisible = false;
                        waitCycleExStockreq.IsRunning = false;

                        // Success is tested through findCallStat, which every path of
                        // CallAsyncFindExStock sets, so a stale webCallStat from a previous submit
                        // cannot hide a result here.
                        if (findCallStat == 0)
                        {
                            ESRlistView.IsVisible = true;

                            // Copies the parsed rows into an ObservableCollection and sets it as
                            // the page BindingContext; the list view inherits that context, and
                            // OnSubmit later casts it back to this same collection type.
                            ObservableCollection<ExchangeStockReq_Model> exstockModels = new ObservableCollection<ExchangeStockReq_Model>();
                            ExchangeStockReq_Model[] exstockArray = ExstockData.ToArray();

                            for (int i = 0; i < ExstockData.Count; i++)
                            {
                                exstockModels.Add(exstockArray[i]);
                            }
                            this.BindingContext = exstockModels;
                        }
                        else if (webCallStat == -11)
                        {
                            // -11 means the server sent back an empty data set; ReturnValue then
                            // holds "No Record Found!!".
                            XFToast.LongMessage(ReturnValue);
                        }
                        else if (webCallStat == -99)//error
                        {
                            XFToast.LongMessage(ReturnValue);
                        }
                    }
                }
                else
                {
                    XFToast.ShortMessage("Please select Township!!");
                }
            }
            else
            {
                XFToast.ShortMessage("No internet connection!");
            }
        }
        //Find Web Call Method
        private async Task<int> CallAsyncFindExStock(string srvcURL, string empcode, string sitename, string user_Type, string asset_Type)
        {
            // The outer try turns any exception not handled inside (network failure, timeout from
            // PostAsync, bad XML in the decrypted reply) into status -99 with the exception's
            // message in ReturnValue.
            try
            {
                // The query is plain XML, built by string concatenation, with one Table holding
                // the four filter values; it is encrypted before being placed in the SOAP body.
                string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlStr += "<NewDataSet>";
                xmlStr += "<Table>";
                xmlStr += "<EMP_CODE>";
                xmlStr += empcode;
                xmlStr += "</EMP_CODE>";
                xmlStr += "<SITE_CODE>";
                xmlStr += sitename;
                xmlStr += "</SITE_CODE>";
                xmlStr += "<ASSET_TYPE>";
                xmlStr += asset_Type;
                xmlStr += "</ASSET_TYPE>";
                xmlStr += "<USER_TYPE>";
                xmlStr += user_Type;
                xmlStr += "</USER_TYPE>";
                xmlStr += "</Table>";
                xmlStr += "</NewDataSet>";

                // The SOAP operation name appears both in this body element and in the SOAPAction
                // header below, and the reply is searched for the same name with "Result"
                // appended; all three must change together.
                var contents = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                               "<soapenv:Header/>" +
                                       "<soapenv:Body>" +
                                           "<tem:GET_STOCK_REQ_SELECT>" +
                                               "<tem:DATA>" +
                                               commonCls.EncryptString(xmlStr) +
                                               "</tem:DATA>" +
                                               "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                                           "</tem:GET_STOCK_REQ_SELECT>" +
                                       "</soapenv:Body>" +
                               "</soapenv:Envelope>";

                using (var client = new HttpClient())
                {
                    // A new HttpClient per call with a 200-second limit; when it is hit, PostAsync
                    // throws and the outer catch reports the exception message.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_STOCK_REQ_SELECT\"");
                    var content = new StringContent(contents, Encoding.UTF8, "text/xml");

                    // The response status code is not checked; the body is parsed whatever it is.
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string responseText = await responseData.Content.ReadAsStringAsync();
                        string res = "";

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(responseText)))
                            {
                                // Skips ahead to the result element by name alone, ignoring
                                // namespaces, then takes its inner content as the encrypted
                                // payload to decrypt.
                                reader.ReadToFollowing("GET_STOCK_REQ_SELECTResult");
                                string result = reader.ReadInnerXml();  //read the context of <GET_STOCK_REQ_SELECTResult>
                                res = commonCls.DecryptString(result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure whose message contains "task cancelled" returns here. Any
                            // other parse failure goes on to the catch at the bottom of this method.
                            if (ex.Message.Contains("task cancelled"))//Timeout 
                            {
                                ReturnValue = "Server was not connected!!";
                                webCallStat = -99;
                                findCallStat = -99;
                                return -99;
                            }
                            throw;
                        }

                        // An empty decrypted string or an empty data set element both count as no
                        // records and give -11, not an error.
                        if (!res.Equals("") && !res.Equals("<NewDataSet />"))
                        {
                            XmlDocument doc = new XmlDocument();
                            // The decrypted text must be well-formed XML; if it is not, Load
                            // throws and the outer catch returns -99.
                            doc.Load(XmlReader.Create(new StringReader(res)));

                            XmlNodeList nodeListDataSet = doc.GetElementsByTagName("NewDataSet");

                            if (nodeListDataSet.Count > 0)
                            {
                                foreach (XmlNode datasetNode in nodeListDataSet)
                                {
                                    // A NewDataSet with no Table children is treated as a bad
                                    // reply and returns -99 at once; rows already added from
                                    // earlier data sets stay in ExstockData but are never shown,
                                    // because findCallStat is not 0.
                                    XmlNodeList nodeListTable = ((XmlElement)datasetNode).GetElementsByTagName("Table");

                                    if (nodeListTable.Count > 0)
                                    {
                                        foreach (XmlNode tableNode in nodeListTable)
                                        {
                                            // Each field is optional: a missing element gives "",
                                            // and when several elements share a tag only the first
                                            // is used, trimmed. For example a Table with STOCKCODE
                                            // " 12 " and no BRAND gives Stock_code "12" and Brand
                                            // "".
                                            if (commonCls.HasElement(tableNode, "EMPCODE"))
                                            {
                                                empcode_ = ((XmlElement)tableNode).GetElementsByTagName("EMPCODE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                empcode_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "STOCKCODE"))
                                            {
                                                stockcode_ = ((XmlElement)tableNode).GetElementsByTagName("STOCKCODE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                stockcode_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "TYPE"))
                                            {
                                                type_ = ((XmlElement)tableNode).GetElementsByTagName("TYPE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                type_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "SECTOR"))
                                            {
                                                sector_ = ((XmlElement)tableNode).GetElementsByTagName("SECTOR")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                sector_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "ASSETNUMBER"))
                                            {
                                                assetnumber_ = ((XmlElement)tableNode).GetElementsByTagName("ASSETNUMBER")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                assetnumber_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "INVENTORYNAME"))
                                            {
                                                invemtryname_ = ((XmlElement)tableNode).GetElementsByTagName("INVENTORYNAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                invemtryname_ = "";
                                            }

                                            if (commonCls.HasElement(tableNode, "BRAND"))
                                            {
                                                brand_ = ((XmlElement)tableNode).GetElementsByTagName("BRAND")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                brand_ = "";
                                            }

                                            // Only these seven values come from the server;
                                            // Selected, RequiredTown, Requirment and Remarks on
                                            // the model are left for the user to fill in through
                                            // the list rows.
                                            ExstockData.Add(new ExchangeStockReq_Model()
                                            {
                                                Emp_code = empcode_,
                                                Stock_code = stockcode_,

                                                Type = type_,
                                                Sector = sector_,
                                                Asset_no = assetnumber_,
                                                Inventry_name = invemtryname_,
                                                Brand = brand_,
                                            });
                                        }

                                    }
                                    else
                                    {
                                        ReturnValue = "Invalid response from Server.";
                                        webCallStat = -99;
                                        findCallStat = -99;
                                        return -99;
                                    }
                                }

                                // Reached only after every Table of every data set has been added.
                                findCallStat = 0;  //For  success                                 
                                return 0;
                            }
                            else
                            {
                                ReturnValue = "Invalid format of response from Server.";
                                webCallStat = -99;
                                findCallStat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webCallStat = -11;
                            findCallStat = -11;
                            ReturnValue = "No Record Found!!";
                            return -11;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both status fields become -99 so OnFind shows this message.
                ReturnValue = ex.Message;
                webCallStat = -99;
                findCallStat = -99;
                return -99;
            }
        }

        //Submit onClick
        async void OnSubmit(object sender, EventArgs args1)
        {
            try
            {
                string xmlStr;
                if (commonCls.IsNetworkAvailable())
                {
                    // BindingContext holds the collection only after a successful Find. Before
                    // that no row is selected, so nothing is sent.
                    ExchangeStockReq_Model[] modelData_ = ESRlistView.BindingContext == null ? new ExchangeStockReq_Model[0] : ((ObservableCollection<ExchangeStockReq_Model>)ESRlistView.BindingContext).ToArray();
                    // Every selected row becomes one Table element inside a single NewDataSet, so
                    // one call submits all selected rows together.
                    xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                    xmlStr += "<NewDataSet>";
                    int count = 0;

                    for (int i = 0; i < modelData_.Length; i++)
                    {
                        ExchangeStockReq_Model row_ = modelData_[i];

                        // Unselected rows are skipped without any checks, so incomplete rows that
                        // are not ticked never block a submit.
                        if (row_.Selected == true)
                        {
                            // Checks run row by row in list order, and the first selected row that
                            // fails stops the whole submit with a toast, so nothing is sent even
                            // when other rows are valid. Only null is rejected for the text
                            // fields, so an empty string passes.
                            if (row_.RequiredTown < 0)
                            {
                                XFToast.ShortMessage("Please select township!");
                                return;
                            }
                            else if (row_.Requirment == null)
                            {
                                XFToast.ShortMessage("Please enter requirement!");
                                return;
                            }
                            else if (row_.Remarks == null)
                            {
                                XFToast.ShortMessage("Please enter remarks!");
                                return;
                            }

                            // count tells whether any row was added; with zero the request is not
                            // sent.
                            count++;
                            xmlStr += "<Table>";
                            xmlStr += "<EMP_CODE>";
                            xmlStr += row_.Emp_code;
                            xmlStr += "</EMP_CODE>";
                            xmlStr += "<STOCK_CODE>";
                            xmlStr += row_.Stock_code;
                            xmlStr += "</STOCK_CODE>";

                            // RequiredTown is the row picker's SelectedIndex, so 0 and 1 follow
                            // the order of the two items in the XAML picker; reordering those
                            // items changes which SITE_CODE is sent. The page-level Sitename that
                            // Find sends is left as it is.
                            string reqSitename = Sitename;
                            // Any RequiredTown other than 0 or 1 that is not negative keeps the
                            // page's own Sitename.
                            if (row_.RequiredTown == 0)
                            {
                                reqSitename = "SHANTIVAN";
                            }
                            else if (row_.RequiredTown == 1)
                            {
                                reqSitename = "SAMUNDRA";
                            }

                            xmlStr += "<SITE_CODE>";
                            xmlStr += reqSitename;
                            xmlStr += "</SITE_CODE>";
                            xmlStr += "<REQ_TYPE>";
                            xmlStr += "E";
                            xmlStr += "</REQ_TYPE>";
                            xmlStr += "<USER_TYPE>";
                            // USER_TYPE comes from Settings here, while Find always sends "EMP".
                            xmlStr += TOWNSHIP_APP.Helpers.Settings.USERTYPE;
                            xmlStr += "</USER_TYPE>";
                            xmlStr += "<ASSET_TYPE>";
                            // ASSET_TYPE is the first letter of the row's Type in upper case, e.g.
                            // Type "new" gives "N"; an empty or null Type throws here and the
                            // outer catch shows the exception text.
                            xmlStr += row_.Type.Substring(0, 1).ToUpper();//Uppercase first letter
                            xmlStr += "</ASSET_TYPE>";
                            xmlStr += "<REQUIREMENT>";
                            // Escape replaces <, >, &, " and ' with XML entities, so user-typed
                            // requirement and remarks text cannot break the XML being built; the
                            // other values are copied in unescaped.
                            xmlStr += System.Security.SecurityElement.Escape(row_.Requirment);
                            xmlStr += "</REQUIREMENT>";
                            xmlStr += "<REASON>";
                            xmlStr += System.Security.SecurityElement.Escape(row_.Remarks);
                            xmlStr += "</REASON>";
                            xmlStr += "</Table>";
                        }
                    }
                    xmlStr += "</NewDataSet>";

                    if (count > 0)
                    {
                        waitCycleExStockreq.IsVisible = true;
                        waitCycleExStockreq.IsRunning = true;

                        // Exceptions from the submit call are not caught inside it; awaiting the
                        // Task.Run rethrows them here, into this method's catch.
                        await Task.Run(() => CallAsyncExStockSubmit(commonCls.GetServiceLink(), xmlStr));

                        waitCycleExStockreq.IsVisible = false;
                        waitCycleExStockreq.IsRunning = false;

                        // 0 is set only when the server replies with the exact success text; -1
                        // carries the server's own message and -99 a timeout message, and both of
                        // these end in the last branch.
                        if (webCallStat == 0)
                        {
                            XFToast.ShortMessage("Successfully Request Sent");
                        }
                        else if (webCallStat == -11)
                        {
                            XFToast.LongMessage(ReturnValue);
                        }
                        else
                        {
                            if(ReturnValue.Contains("Your Request Already"))
                            {
                                XFToast.LongMessage(ReturnValue);
                            }
                            else
                            {
                                XFToast.LongMessage(ReturnValue);
                            }
                        }
                    }
                    else
                    {
                        // Also shown when the list has never been filled, because then modelData_
                        // is empty.
                        XFToast.LongMessage("Please select First!!");
                    }
                }
                else
                {
                    XFToast.LongMessage("No internet connection!!");
                }

            }
            catch (Exception ex)
            {
                // Any exception in submit (a failed call included) hides the spinner and shows its
                // message.
                waitCycleExStockreq.IsVisible = false;
                waitCycleExStockreq.IsRunning = false;
                XFToast.LongMessage(ex.Message);
            }
        }

        /// <summary>
        /// Posts the prepared XML, which is already built and escaped by OnSubmit, encrypted inside
        /// a SET_STOCK_REQ_SUBMIT SOAP call. It returns its status through webCallStat and
        /// ReturnValue, and has no outer try.
        /// </summary>
        private async Task<int> CallAsyncExStockSubmit(string srvcURL, string Xmlstr_)
        {
            var contents = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                               "<soapenv:Header/>" +
                                       "<soapenv:Body>" +
                                           "<tem:SET_STOCK_REQ_SUBMIT>" +
                                               "<tem:DATA>" +
                                               commonCls.EncryptString(Xmlstr_) +
                                               "</tem:DATA>" +
                                               "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                                           "</tem:SET_STOCK_REQ_SUBMIT>" +
                                       "</soapenv:Body>" +
                               "</soapenv:Envelope>";

            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(200);
                // As with Find, the operation name is repeated in the body element, the SOAPAction
                // header and the result element that is read back.
                client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SET_STOCK_REQ_SUBMIT\"");
                var content = new StringContent(contents, Encoding.UTF8, "text/xml");

                using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                {
                    string responseText = await responseData.Content.ReadAsStringAsync();
                    string res = "";

                    try
                    {
                        using (XmlReader reader = XmlReader.Create(new StringReader(responseText)))
                        {
                            // Reads the result element's content and decrypts it; the decrypted
                            // value is plain text, not an XML data set.
                            reader.ReadToFollowing("SET_STOCK_REQ_SUBMITResult");
                            string result = reader.ReadInnerXml(); //read the context of <SET_STOCK_REQ_SUBMITResult>
                            res = commonCls.DecryptString(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure whose message contains "task cancelled" returns here. Any other
                        // failure goes on to the catch in OnSubmit.
                        if (ex.Message.Contains("task cancelled"))//Timeout 
                        {
                            ReturnValue = "Server was not connected!!";
                            webCallStat = -99;
                            return -99;
                        }
                        throw;
                    }

                    if (!res.Equals(""))
                    {
                        // Success is an exact, case-sensitive match on the decrypted text; any
                        // other non-empty reply is passed to the user unchanged as an error.
                        if (res.Equals("Request Successfully Send"))
                        {
                            webCallStat = 0;//Success
                            return 0;
                        }
                        else
                        {
                            ReturnValue = res;
                            webCallStat = -1;
                            return -1;
                        }
                    }
                    else
                    {
                        // An empty reply gets -11 and this fixed message, which OnSubmit shows
                        // through its own -11 branch.
                        ReturnValue = "No Record Found!!";
                        webCallStat = -11;//data not received
                        return -11;
                    }
                }
            }
        }
    }
}
