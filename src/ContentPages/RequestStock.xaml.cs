/*
 * Shows a list of stock requests for the signed-in employee. The constructor starts Initpage,
 * which checks the network and the stored employee code, shows a spinner and runs
 * CallAsyncPendingStockReq on a worker thread. That method builds an XML dataset holding the
 * employee code and request category, encrypts it and posts it in a SOAP envelope. It then
 * decrypts the result element and turns each Table row into a RequestStock_Model appended to
 * ReqStock_list, reporting the outcome through webCallStat and webRespStr: 0 for success, -11 for
 * an empty dataset, -99 for a malformed one and -999 for any exception. Initpage then binds the
 * rows to the page or shows the message in a red label.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using TOWNSHIP_APP.Helpers;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TOWNSHIP_APP.DataModel;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestStock : ContentPage
    {
        /// <summary>
        /// Fields below are shared state: CallAsyncPendingStockReq writes webCallStat, webRespStr and
        /// ReqStock_list on a worker thread, and Initpage reads them only after awaiting that call.
        /// </summary>
        Commons commonCls = new Commons();
        /// <summary>
        /// -1 means no call has finished yet; every path through CallAsyncPendingStockReq
        /// overwrites it, so Initpage never branches on this starting value.
        /// </summary>
        int webCallStat = -1;
        string webRespStr = "";
        List<RequestStock_Model> ReqStock_list;
        /// <summary>
        /// Scratch values for one row; every Table row overwrites all five before its model is
        /// built, so no value carries over from an earlier row.
        /// </summary>
        string srno_R = "";
        string empcode_R = "";
        string name_R = "";
        string req_R = "";
        string type_R = "";

        /// <summary>
        /// requestFor is the request category sent as REQ_FOR; a null value leaves the page empty with no
        /// message.
        /// </summary>
        public RequestStock(string requestFor)
        {
            InitializeComponent();
            this.Title = "Requested Stock";
            // Initpage is not awaited, so the constructor returns and the page appears while the
            // request is still running.
            Initpage(requestFor);
        }

        /// <summary>
        /// async void so it can be started from the constructor; exceptions from CallAsyncPendingStockReq
        /// are already caught inside it, so none reach this method.
        /// </summary>
        private async void Initpage(string requestFor)
        {
            // Without a network the method returns at once, so the spinner is never shown and the
            // page stays blank.
            if (commonCls.IsNetworkAvailable())
            {
                string empCode = null;
                empCode = Settings.EMPCODE;
                if (requestFor != null && empCode != null)
                {
                    // A new list is made for each load because CallAsyncPendingStockReq only
                    // appends to it and never creates it.
                    ReqStock_list = new List<RequestStock_Model>();
                    waitCycleReqStock.IsVisible = true;
                    waitCycleReqStock.IsRunning = true;
                    // Task.Run unwraps the Task<int> that the async lambda returns, so this await
                    // waits for the whole web call and not just its start. The code after it
                    // resumes on the page's context, where the controls can be changed. The
                    // returned int is ignored because the same value is stored in webCallStat.
                    await System.Threading.Tasks.Task.Run(() =>
                    { return CallAsyncPendingStockReq(commonCls.GetServiceLink(), empCode,requestFor); });
                    waitCycleReqStock.IsVisible = false;
                    waitCycleReqStock.IsRunning = false;
                    if (webCallStat == 0)
                    {
                        // Rows are copied in server order into an ObservableCollection, which
                        // becomes the page's BindingContext for its XAML bindings.
                        ObservableCollection<RequestStock_Model> collection = new ObservableCollection<RequestStock_Model>();
                        RequestStock_Model[] reqStockarray = ReqStock_list.ToArray();
                        for (var i = 0; i < ReqStock_list.Count; i++)
                        {
                            collection.Add(reqStockarray[i]);
                        }
                        this.BindingContext = collection;
                    }
                    else if (webCallStat == -99 || webCallStat == -11)
                    {
                        lblmsgRS.IsVisible = true;
                        lblmsgRS.Text = webRespStr;
                        lblmsgRS.BackgroundColor = Color.Red;
                    }
                    else
                    {
                        // Reached for -999, when an exception was caught; webRespStr then holds
                        // that exception's message.
                        lblmsgRS.IsVisible = true;
                        lblmsgRS.Text = webRespStr;
                        lblmsgRS.BackgroundColor = Color.Red;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one status code and also stores it in webCallStat. It expects ReqStock_list to
        /// exist already, as Initpage arranges, because it adds rows to it.
        /// </summary>
        public async System.Threading.Tasks.Task<int> CallAsyncPendingStockReq(string srvcURL, string argEMPCode,string requestfor)
        {
            try
            {
                // The plain request is a one-row dataset after the declaration; for example,
                // EMP_CODE 1001 and REQ_FOR X give
                // <NewDataSet><Table><EMP_CODE>1001</EMP_CODE><REQ_FOR>X</REQ_FOR></Table></NewDataSet>.
                string dataXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                dataXML += "<NewDataSet>";
                dataXML += "<Table>";
                dataXML += "<EMP_CODE>";
                dataXML += argEMPCode;
                dataXML += "</EMP_CODE>";
                dataXML += "<REQ_FOR>"; 
                dataXML += requestfor;
                dataXML += "</REQ_FOR>"; 
                dataXML += "</Table>";
                dataXML += "</NewDataSet>";

                // The whole dataset string is encrypted by commonCls.EncryptString and sent as the
                // DATA text. The tem prefix is bound to the service namespace from Commons, and
                // DEVICE_ID is sent empty.
                string soapString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                     + "<soapenv:Header/>"
                     + "<soapenv:Body>"
                     + "<tem:GET_STOCK_REQAPPROVE_SELECT>"
                     + "<tem:DATA>"
                     + commonCls.EncryptString(dataXML)
                     + "</tem:DATA>"
                     + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>"
                     + "</tem:GET_STOCK_REQAPPROVE_SELECT>"
                     + "</soapenv:Body>"
                     + "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // A response slower than 200 seconds cancels the post, and the resulting
                    // exception becomes status -999.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction value is the Commons prefix followed by the operation name,
                    // wrapped in double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_STOCK_REQAPPROVE_SELECT" + "\"");
                    StringContent data = new StringContent(soapString, System.Text.Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, data))
                    {
                        var responseString = await responseData.Content.ReadAsStringAsync();
                        string resultString = "";
                        using (XmlReader reader = XmlReader.Create(
                                                            new StringReader(responseString)))
                        {
                            // The encrypted reply sits inside the
                            // GET_STOCK_REQAPPROVE_SELECTResult element; its inner XML is
                            // decrypted back into a dataset string.
                            reader.ReadToFollowing("GET_STOCK_REQAPPROVE_SELECTResult");
                            string xmlResult = reader.ReadInnerXml();
                            resultString = commonCls.DecryptString(xmlResult);
                        }
                        // An empty result or an empty dataset means there are no requests, giving
                        // status -11. Anything else must parse as XML, or the load throws and the
                        // status becomes -999.
                        if (!resultString.Equals("") && !resultString.Equals("<NewDataSet />"))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(XmlReader.Create(new StringReader(resultString)));
                            XmlNodeList nodelist = xmlDoc.GetElementsByTagName("NewDataSet");
                            if (nodelist.Count > 0)
                            {
                                foreach (XmlNode rootNode in nodelist)
                                {
                                    XmlNodeList tableNodelist = ((XmlElement)rootNode).GetElementsByTagName("Table");
                                    // A dataset with no Table rows goes to the -99 branch below,
                                    // so the page shows a message rather than an empty list.
                                    if (tableNodelist.Count > 0)
                                    {
                                        foreach (XmlNode node in tableNodelist)
                                        {
                                            if (commonCls.HasElement(node, "SRNO"))
                                            {
                                                // GetElementsByTagName searches the row's
                                                // descendants; the first match is used after
                                                // trimming, and a missing element becomes "--". For
                                                // example, a row with SRNO " 12 " and no TYPE yields
                                                // SrNo_R "12" and Type_R "--".
                                                srno_R = ((XmlElement)node).GetElementsByTagName("SRNO")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                srno_R = "--";
                                            }
                                            if (commonCls.HasElement(node, "USER"))
                                            {
                                                empcode_R = ((XmlElement)node).GetElementsByTagName("USER")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                empcode_R = "--";
                                            }
                                            if (commonCls.HasElement(node, "NAME"))
                                            {
                                                name_R = ((XmlElement)node).GetElementsByTagName("NAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                name_R = "--";
                                            }
                                            if (commonCls.HasElement(node, "REQUIREMENT"))
                                            {
                                                req_R = ((XmlElement)node).GetElementsByTagName("REQUIREMENT")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                req_R = "--";
                                            }
                                            if (commonCls.HasElement(node, "TYPE"))
                                            {
                                                type_R = ((XmlElement)node).GetElementsByTagName("TYPE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                type_R = "--";
                                            }
                                            ReqStock_list.Add(new RequestStock_Model
                                            {
                                                SrNo_R = srno_R,
                                                Emp_Code_R = empcode_R,
                                                Name_R = name_R,
                                                Requirment_R = req_R,
                                                Type_R = type_R
                                            });
                                        }
                                        // After one NewDataSet node's rows are added, the loop
                                        // moves to the next node. If a later node has no rows, the
                                        // method returns -99, and Initpage shows the message
                                        // instead of the rows already added.
                                        continue;
                                    }
                                    else
                                    {
                                        webRespStr = "Invalid response from Server.";
                                        webCallStat = -99;
                                        return -99;
                                    }
                                }
                                // Reached only when every NewDataSet node held at least one Table
                                // row.
                                webCallStat = 0;
                                return 0;
                            }
                            else
                            {
                                webRespStr = "Invalid format of response from Server.";
                                webCallStat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webRespStr = "No Record Found.Pls Try again!!";
                            webCallStat = -11;
                            return -11;
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                // Network errors, timeouts, XML parse errors and any exception from the Commons
                // helpers all end here, reported with the exception's text.
                webRespStr = exc.Message;
                webCallStat = -999;
                return -999;
            }
        }

    }
}
