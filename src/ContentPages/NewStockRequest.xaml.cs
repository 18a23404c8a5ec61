/*
 * Lets an employee send a new stock request to a SOAP service. The constructor fills the
 * stock-type picker with two fixed choices and the township picker with the stored site name. The
 * submit handler checks the network, township, stock type and requirement text in that order, and
 * shows a toast for the first check that fails. It then runs CallAsyncNewReq on a worker thread,
 * which builds and encrypts an XML dataset, posts it inside a SOAP envelope and decrypts the
 * result. The handler reads the outcome from the shared fields webCallStat and ReturnValue after
 * the await, not from the method's return value.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewStockRequest : ContentPage
    {
        /// <summary>
        /// Supplies the network check, service URL, namespace, SOAP action prefix and the
        /// encrypt/decrypt pair used around the web call.
        /// </summary>
        Commons commonCls = new Commons();
        /// <summary>
        /// Read from settings in the constructor and sent as SITE_CODE.
        /// </summary>
        string sitename = "";
        /// <summary>
        /// Outcome of the last call: 0 means success, -1 means the server sent other text, -11
        /// means an empty result, and -99 means an exception. It starts at -1.
        /// </summary>
        int webCallStat = -1;
        /// <summary>
        /// Message shown for any non-zero outcome. Success leaves it unchanged.
        /// </summary>
        string ReturnValue = "";

        public NewStockRequest()
        {
            InitializeComponent();

            Title = "New Stock Request";
            btn_NSR_submit.Clicked += OnBtn_NSR_Submit;

            List<string> StockTypeList = new List<string>();
            StockTypeList.Add("Movable");
            StockTypeList.Add("Non-Movable");

            pick_Stocktype.ItemsSource = StockTypeList;

            sitename = Settings.SITENAME;
            // Only a stored site name gives the picker an item, preselected so submit passes the
            // township check. Otherwise index -1 makes submit stop with the township toast.
            if (!sitename.Equals(string.Empty))
            {
                List<string> TownShipList = new List<string>();
                TownShipList.Add(sitename);
                pick_TownShip.ItemsSource = TownShipList;
                pick_TownShip.SelectedIndex = 0;
            }
            else
            {
                pick_TownShip.SelectedIndex = -1;
            }
        }

        public async void OnBtn_NSR_Submit(object sender, EventArgs e)
        {
            if (commonCls.IsNetworkAvailable())
            {
                string ReqType = "N";
                string UserType = "EMP";
                string Movable = "";

                string Request_str = "";
                string Empcode = Settings.EMPCODE;
                if (pick_TownShip.SelectedIndex >= 0)
                {
                    if (pick_Stocktype.SelectedIndex >= 0)
                    {
                        // Any selection other than "Movable", which here can only be
                        // "Non-Movable", maps to "N".
                        if (pick_Stocktype.SelectedItem.ToString().Equals("Movable"))
                        {
                            Movable = "M";
                        }
                        else
                        {
                            Movable = "N";
                        }

                        Request_str = Edt_Require.Text;
                        // Null or empty text stops here, but whitespace-only text is still sent.
                        if (Request_str != null && !Request_str.Equals(""))
                        {
                            // The button stays disabled while the post runs, so a second tap
                            // cannot start a parallel request.
                            waitCycleNewStockReq.IsVisible = true;
                            waitCycleNewStockReq.IsRunning = true;
                            btn_NSR_submit.IsEnabled = false;
                            // The awaited Task<int> is unwrapped and its result dropped. The
                            // outcome comes from the fields that CallAsyncNewReq sets.
                            await Task.Run(() =>
                            {
                                return CallAsyncNewReq(commonCls.GetServiceLink(), Empcode, ReqType, Movable, UserType, Request_str, sitename);
                            });
                            waitCycleNewStockReq.IsVisible = false;
                            waitCycleNewStockReq.IsRunning = false;
                            btn_NSR_submit.IsEnabled = true;

                            // For example, a server reply of "No stock" gives -1, and the toast
                            // shows "No stock" from ReturnValue.
                            if (webCallStat == 0)
                            {
                                XFToast.ShortMessage("Successfully Request Sent");
                            }
                            else if (webCallStat == -1 || webCallStat == -11)
                            {
                                XFToast.ShortMessage(ReturnValue);
                            }
                            else
                            {
                                XFToast.ShortMessage(ReturnValue);
                            }
                        }
                        else
                        {
                            XFToast.ShortMessage("Please Enter Requirement !!");
                        }
                    }
                    else
                    {
                        XFToast.ShortMessage("Please Select Stock Type !!");
                    }
                }
                else
                {
                    XFToast.ShortMessage("Please Select Valid Township !!");
                }
            }
            else
            {
                XFToast.ShortMessage("No internet connection !");
            }
        }

        private async Task<int> CallAsyncNewReq(string srvcURL, string empcode, string reqType, string movable, string userType, string request_str, string sitename)
        {
            try
            {
                // Only the free-text requirement is escaped, so an input like "a<b" is sent as
                // "a&lt;b" and the dataset stays well formed.
                var inner = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                inner = inner + "<NewDataSet>";
                inner = inner + "<Table>";
                inner = inner + "<EMP_CODE>" + empcode + "</EMP_CODE>";
                inner = inner + "<REQ_TYPE>" + reqType + "</REQ_TYPE>";
                inner = inner + "<ASSET_TYPE>" + movable + "</ASSET_TYPE>";
                inner = inner + "<USER_TYPE>" + userType + "</USER_TYPE>";
                inner = inner + "<REQUIREMENT>" + SecurityElement.Escape(request_str) + "</REQUIREMENT>";
                inner = inner + "<SITE_CODE>" + sitename + "</SITE_CODE>";
                inner = inner + "</Table>";
                inner = inner + "</NewDataSet>";

                string strRequest;
                // The whole dataset is encrypted and sent as the text of DATA, and DEVICE_ID is
                // sent empty.
                strRequest = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:SET_STOCK_REQ_SUBMIT>" + "<tem:DATA>" + commonCls.EncryptString(inner) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" + "</tem:SET_STOCK_REQ_SUBMIT>" + "</soapenv:Body>" + "</soapenv:Envelope>";

                using (var client = new HttpClient())
                {
                    // A timeout or connection failure surfaces as an exception and ends in one of
                    // the catch blocks with -99.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The header value is the quoted action prefix joined to the operation name.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SET_STOCK_REQ_SUBMIT" + "\"");
                    var content = new StringContent(strRequest, Encoding.UTF8, "text/xml");

                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        string contentResponse = await responseData.Content.ReadAsStringAsync();

                        var return_value = "";

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(contentResponse)))
                            {
                                // Moves to the first element with this exact name. Its inner XML
                                // is the encrypted reply.
                                reader.ReadToFollowing("SET_STOCK_REQ_SUBMITResult");
                                string return_text = reader.ReadInnerXml();
                                return_value = commonCls.DecryptString(return_text);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other parse failure goes on to the catch at the bottom, -99
                            // with its message.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                ReturnValue = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            }
                            throw;
                        }

                        // An empty decrypted reply or an empty dataset both count as no record and
                        // give -11.
                        if (!return_value.Equals("") && !return_value.Equals("<NewDataSet />"))
                        {
                            // Only this exact text counts as success. Any other reply text is
                            // passed to the user as the message.
                            if (return_value.Equals("Request Successfully Send"))
                            {
                                webCallStat = 0;
                                return 0;
                            }
                            else
                            {
                                ReturnValue = return_value;
                                webCallStat = -1;
                                return -1;
                            }
                        }
                        else
                        {
                            ReturnValue = "No Record Found!!";
                            webCallStat = -11;
                            return -11;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in building, sending, parsing or decrypting ends here, and the
                // exception message becomes the toast.
                ReturnValue = ex.Message;
                webCallStat = -99;
                return -99;
            }
        }
    }
}
