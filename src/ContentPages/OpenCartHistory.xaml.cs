/*
 * Lets the signed-in employee pick a canteen, load that employee's order history for it, open an
 * order's details in a popup, and cancel an order that is still placed. The constructor starts
 * loading canteens, the picker handler stores the chosen canteen number, and the list button uses
 * that number to fetch history. Each web call builds a small XML table, passes it through
 * EncryptString inside a SOAP envelope, posts it, and decrypts the named result element. The
 * worker methods run through Task.Run and report back only through the shared fields webCallstat
 * and webResponse, which the awaiting handler reads right after the await.
 */
using Rg.Plugins.Popup.Pages;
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
    public partial class OpenCartHistory : ContentPage
    {
        /// <summary>
        /// Filled by GetOrederHistoryAsync. Both the list button and the reload after a cancel
        /// create a new list before each fetch, so rows from an earlier canteen are not mixed in.
        /// </summary>
        List<OrderHistory_Model> OrderHistoryList;

        /// <summary>
        /// Supplies the network check, service link, namespace, SOAP action prefix, device id,
        /// encryption and XML helpers used by every call on this page.
        /// </summary>
        Commons commonCls = new Commons();

        /// <summary>
        /// GetCantenNames fills these four lists together, adding one entry per returned table row,
        /// so the same index names the same canteen in each. The picker shows canteen_list_CH, and
        /// its SelectedIndex looks up the code lists: picking the third name reads index 2 of
        /// canteen_codelist_CH and township_codelist_CH.
        /// </summary>
        List<string> township_codelist_CH = new List<string>();
        List<string> township_list_CH = new List<string>();
        List<string> canteen_codelist_CH = new List<string>();
        List<string> canteen_list_CH = new List<string>();

        /// <summary>
        /// Set by the picker handler from the code lists. An empty CanteenNo_ means no canteen has
        /// been chosen yet, and both the list button and the reload after a cancel refuse to fetch
        /// until it is set.
        /// </summary>
        String CanteenNo_ = "";
        String Sitecode_ = "";

        /// <summary>
        /// Guards against a second tap starting another navigation. It is reset once a detail popup
        /// has been pushed, or at once when the row has no order to show.
        /// </summary>
        bool OrderItemFlag;
        /// <summary>
        /// Guards OnDelOrder_Tapped against a second tap while a cancel is running. Each branch
        /// that finishes normally clears it again.
        /// </summary>
        bool DeleteFlag;

        /// <summary>
        /// Result of the last web call: 0 for success, -11 for no records, -99 for an unexpected
        /// response layout or a read error whose message contains "task cancelled", and -999 for an
        /// exception. webResponse holds the matching message, or the decrypted reply for the cancel
        /// call. The worker writes both fields before it returns, and callers read the fields
        /// instead of the returned int.
        /// </summary>
        int webCallstat = -1;
        string webResponse = "";

        public OpenCartHistory()
        {
            InitializeComponent();
            Title = "Order History";
            // The list stays hidden until a history fetch succeeds.
            OrderHistorylistView.IsVisible = false;
            // The picker's SelectedIndexChanged event stores the chosen canteen, and the button
            // then fetches history for that canteen.
            pic_canteen_OH.SelectedIndexChanged += OnCanteenpicker;
            ListButton_OH.Clicked += OnListButtonClick;
            // Called without await because a constructor cannot be async. The canteen list arrives
            // later, and the picker has no items until the call succeeds.
            InitGetcanteen();
        }

        /// <summary>
        /// GET CANTEEN NAMES
        /// </summary>
        private async void InitGetcanteen()
        {
            // Checks the network, adjusts the employee code, and shows the spinner while
            // GetCantenNames runs off the UI thread. It then binds canteen_list_CH on success, or
            // shows webResponse in a toast otherwise. Any exception ends the method with no
            // message.
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    String _empcode = Settings.EMPCODE;
                    // The code changes only when it contains "-" and BforeHyphen returns a
                    // non-empty result. Otherwise the full code from Settings is sent. The same
                    // step runs before each call on this page.
                    if (_empcode.Contains("-"))
                    {
                        string _beforehypn = commonCls.BforeHyphen(_empcode, "-");
                        if (_beforehypn != null && !_beforehypn.Equals(""))
                        {
                            _empcode = _beforehypn;
                        }
                    }

                    waitCycleOrderhistory.IsVisible = true;
                    waitCycleOrderhistory.IsRunning = true;

                    // The lambda returns the Task from GetCantenNames, so Task.Run waits for the
                    // whole async call, including the HTTP round trip. Only then does this await
                    // resume and webCallstat get read.
                    await Task.Run(() => GetCantenNames(commonCls.GetServiceLink(), _empcode, "MOB"));

                    waitCycleOrderhistory.IsVisible = false;
                    waitCycleOrderhistory.IsRunning = false;

                    // Both the -11 branch and the final branch show webResponse. The -11 case
                    // carries "No Record Found", and the others carry a format or exception
                    // message.
                    if (webCallstat == 0)
                    {
                        pic_canteen_OH.ItemsSource = canteen_list_CH;
                    }
                    else if (webCallstat == -11)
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
                    XFToast.ShortMessage("No Internet Connection !!");
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Asks FIND_CANTEEN_MOBILE for the canteens open to the employee and appends each returned
        /// table row to the four parallel lists. Returns 0 on success and -11 when the decrypted
        /// reply is empty or an empty dataset. Returns -99 when no NewDataSet element is found or a
        /// read error mentions "task cancelled". Returns -999 with the exception message for any
        /// other failure, such as a timeout after 200 seconds. The same code is written to
        /// webCallstat.
        /// </summary>
        private async Task<int> GetCantenNames(String srvcURL, String eMPCODE,String Callfrm)
        {
            try
            {
                // The request values go into the XML text as given, with no escaping. An employee
                // code holding characters such as < or & would make the table text badly formed.
                String callstr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                callstr += "<NewDataSet>";
                callstr += "<Table>";
                callstr += "<EMP_CODE>" + eMPCODE + "</EMP_CODE>";
                callstr += "<CALL_FROM>" + Callfrm + "</CALL_FROM>";
                callstr += "</Table>";
                callstr += "</NewDataSet>";

                // The plain table is never sent as it is. The output of EncryptString goes into
                // tem:DATA next to the device id, and the tem prefix is bound to the namespace
                // from GetNamespace.
                String DataPay = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<tem:FIND_CANTEEN_MOBILE>" +
                    "<tem:DATA>" + commonCls.EncryptString(callstr) + "</tem:DATA>" +
                    "<tem:DEVICE_ID>" + commonCls.Getdevid() + "</tem:DEVICE_ID>" +
                    "</tem:FIND_CANTEEN_MOBILE>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction header is the configured prefix followed by the operation
                    // name, wrapped in double quotes.
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FIND_CANTEEN_MOBILE\"");

                    var requestContent = new StringContent(DataPay, Encoding.UTF8, "text/xml");
                    // The body is read whatever the HTTP status is, and success is judged only
                    // from its content.
                    using (HttpResponseMessage responseData = await httpClient.PostAsync(srvcURL, requestContent))
                    {
                        var webData = await responseData.Content.ReadAsStringAsync();
                        String strRslt = "";

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(webData)))
                            {
                                // Moves to the first FIND_CANTEEN_MOBILEResult element anywhere in
                                // the envelope and takes its inner XML, the encrypted reply that
                                // the next line decrypts.
                                reader.ReadToFollowing("FIND_CANTEEN_MOBILEResult");
                                String Data = reader.ReadInnerXml();
                                strRslt = commonCls.DecryptString(Data);

                            }
                        }
                        catch (Exception e)
                        {
                            // Only a read or decrypt error whose message contains "task cancelled"
                            // stops here with -99. Any other error here leaves strRslt empty,
                            // which falls through to the -11 "No Record Found" branch below.
                            if (e.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webCallstat = -99;
                                return -99;
                            }
                        }

                        // This method does not upper-case the reply, so the empty-dataset check
                        // and the tag names below use the mixed-case NewDataSet and Table.
                        if (strRslt != null && !strRslt.Equals("") && !strRslt.Equals("<NewDataSet />"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new System.IO.StringReader(strRslt)));
                            XmlNodeList xmlNodeList_NewDataSet = doc.GetElementsByTagName("NewDataSet");

                            if (xmlNodeList_NewDataSet.Count > 0)
                            {
                                foreach (XmlNode elmnt in xmlNodeList_NewDataSet)
                                {
                                    XmlNodeList xmlNodeList_Table = ((XmlElement)elmnt).GetElementsByTagName("Table");

                                    if (xmlNodeList_Table.Count >= 0)
                                    {
                                        foreach (XmlNode xmlNode_Table in xmlNodeList_Table)
                                        {
                                            // Each Table row gives a site code, site name, canteen
                                            // number and canteen name. A missing element leaves an
                                            // empty string in its slot, so the four lists stay the
                                            // same length.
                                            String sitecode = "";
                                            if (commonCls.HasElement(xmlNode_Table, "SITE_CODE")) { sitecode = ((XmlElement)xmlNode_Table).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim(); }

                                            String townshipname = "";
                                            if (commonCls.HasElement(xmlNode_Table, "SITE_NAME")) { townshipname = ((XmlElement)xmlNode_Table).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim(); }

                                            String canteenNo = "";
                                            if (commonCls.HasElement(xmlNode_Table, "CANTEEN_NO")) { canteenNo = ((XmlElement)xmlNode_Table).GetElementsByTagName("CANTEEN_NO")[0].InnerText.Trim(); }

                                            String canteenName = "";
                                            if (commonCls.HasElement(xmlNode_Table, "CANTEEN_NAME")) { canteenName = ((XmlElement)xmlNode_Table).GetElementsByTagName("CANTEEN_NAME")[0].InnerText.Trim(); }

                                            // Appending in the same order to all four lists keeps
                                            // index i of each list describing the same row.
                                            township_codelist_CH.Add(sitecode);
                                            township_list_CH.Add(townshipname);
                                            canteen_codelist_CH.Add(canteenNo);
                                            canteen_list_CH.Add(canteenName);
                                        }
                                    }
                                    else
                                    {
                                        webResponse = "Invalid format of response from Server.";
                                        webCallstat = -99;
                                        return -99;
                                    }
                                }
                            }
                            else
                            {
                                webResponse = "Invalid format of response from Server.";
                                webCallstat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webResponse = "No Record Found.Pls Try again!!";
                            webCallstat = -11;
                            return -11;
                        }
                    }
                }
                // Reached once every NewDataSet has been read. A dataset element with no Table
                // rows still counts as success and leaves the lists unchanged.
                webCallstat = 0;
                return 0;
            }
            catch (Exception e)
            {
                // Catches failures of the request itself, including a timeout after 200 seconds,
                // as well as parse errors of the decrypted reply and failed casts. The exception
                // message becomes the toast text.
                webResponse = e.Message;
                webCallstat = -999;
                return -999;
            }
        }

        /// <summary>
        /// SELECT CANTEEN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanteenpicker(object sender, EventArgs e)
        {
            // Any change of canteen hides the list at once, so history for the previous canteen is
            // not shown under the new choice. The list reappears only after the next successful
            // fetch.
            try
            {
                if (OrderHistorylistView.IsVisible)
                {
                    OrderHistorylistView.IsVisible = false;
                }


                // SelectedIndex is -1 when nothing is selected. In that case the stored codes are
                // left as they were.
                int selectedIndex = pic_canteen_OH.SelectedIndex;

                if (selectedIndex > -1)
                {
                    CanteenNo_ = ""; Sitecode_ = "";

                    // The picker shows canteen_list_CH, so the same index is valid for the code
                    // lists filled alongside it.
                    CanteenNo_ = canteen_codelist_CH.ElementAt(selectedIndex);
                    Sitecode_ = township_codelist_CH.ElementAt(selectedIndex);

                }
            }
            catch (Exception exx)
            {
            }
        }

        /// <summary>
        /// ////////////////////LIST_GET_ORDER_HISTORY
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnListButtonClick(object sender, EventArgs e)
        {
            // Fetches history for the stored canteen. It checks the network and that a canteen is
            // chosen, starts a fresh OrderHistoryList, and runs GetOrederHistoryAsync off the UI
            // thread. It then shows the rows, or shows webResponse in a toast.
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    if (!CanteenNo_.Equals(""))
                    {
                        // A new list is needed because GetOrederHistoryAsync only appends. Reusing
                        // the old list would repeat rows after a second tap.
                        OrderHistoryList = new List<OrderHistory_Model>();
                        String empcode = Settings.EMPCODE;
                        if (empcode.Contains("-"))
                        {
                            String empcode_nhypn = commonCls.BforeHyphen(empcode, "-");
                            if (empcode_nhypn != null && !empcode_nhypn.Equals(""))
                            {
                                empcode = empcode_nhypn;
                            }
                        }

                        await Task.Run(() => GetOrederHistoryAsync(commonCls.GetServiceLink(), empcode, CanteenNo_, "MOB"));
                        if (webCallstat == 0)
                        {
                            OrderHistorylistView.IsVisible = true;
                            // The rows are copied in order into an ObservableCollection, which
                            // then becomes the page's BindingContext and replaces whatever was
                            // bound before.
                            ObservableCollection<OrderHistory_Model> OrderHistoryList_OCobj = new ObservableCollection<OrderHistory_Model>();
                            var OrderHistoryList_Arr = OrderHistoryList.ToArray();
                            for (int j = 0; j < OrderHistoryList.Count; j++)
                            {
                                OrderHistoryList_OCobj.Add(OrderHistoryList_Arr[j]);
                            }

                            BindingContext = OrderHistoryList_OCobj;
                        }
                        else if (webCallstat == -11)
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
                        XFToast.LongMessage("Pls Select Canteen !!");
                    }
                }
                else
                {
                    XFToast.LongMessage("No Internet Connection !!");
                }

            }
            catch (Exception exa)
            {
            }
        }

        /// <summary>
        /// GET ORDER HISTORY
        /// </summary>
        /// <param name="srvcURL"></param>
        /// <param name="empcode"></param>
        /// <param name="canteenNo_"></param>
        /// <param name="Callfrm"></param>
        /// <returns></returns>
        private async Task<int> GetOrederHistoryAsync(String srvcURL, String empcode, String canteenNo_, String Callfrm)
        {
            // Asks CANTEEN_FOOD_ORDER_SUMMARY_MOBILE for the employee's orders at one canteen. It
            // appends one OrderHistory_Model per returned row to OrderHistoryList, which the
            // caller must have created. Returns 0 on success and -11 for an empty reply or empty
            // dataset. Returns -99 when NEWDATASET is missing or holds no TABLE, and -999 with the
            // raw reply or exception message otherwise. The same code goes to webCallstat.
            try
            {
                String callstr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                callstr += "<NewDataSet>";
                callstr += "<Table>";
                callstr += "<EMP_CODE>" + empcode + "</EMP_CODE>";
                callstr += "<CANTEEN_NO>" + canteenNo_ + "</CANTEEN_NO>";
                callstr += "<CALL_FROM>" + Callfrm + "</CALL_FROM>";
                callstr += "</Table>";
                callstr += "</NewDataSet>";

                String DataPay = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<tem:CANTEEN_FOOD_ORDER_SUMMARY_MOBILE>" +
                    "<tem:DATA>" + commonCls.EncryptString(callstr) + "</tem:DATA>" +
                    "<tem:DEVICE_ID>" + commonCls.Getdevid() + "</tem:DEVICE_ID>" +
                    "</tem:CANTEEN_FOOD_ORDER_SUMMARY_MOBILE>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(200);
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "CANTEEN_FOOD_ORDER_SUMMARY_MOBILE\"");

                    var requestContent = new StringContent(DataPay, Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await httpClient.PostAsync(srvcURL, requestContent))
                    {
                        var webData = await responseData.Content.ReadAsStringAsync();
                        String strRslt = "";

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(webData)))
                            {
                                reader.ReadToFollowing("CANTEEN_FOOD_ORDER_SUMMARY_MOBILEResult");
                                String Data = reader.ReadInnerXml();
                                // The decrypted reply is upper-cased as a whole. Tag names below
                                // are therefore matched in upper case, and every field value
                                // arrives in upper case, including the status in DELIVERED.
                                // OnDelOrder_Tapped relies on this when it compares the status
                                // against ORDERPLACED.
                                strRslt = commonCls.DecryptString(Data).ToUpper();

                            }
                        }
                        catch (Exception e)
                        {
                            // When the result cannot be read or decrypted, the raw response body
                            // is reported as the message.
                            webResponse = webData;
                            webCallstat = -999;
                            return -999;
                        }


                        // The empty-dataset literal is in upper case because strRslt was
                        // upper-cased above.
                        if (strRslt != null && !strRslt.Equals("") 
                            && !strRslt.Equals("<NEWDATASET />"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new System.IO.StringReader(strRslt)));
                            XmlNodeList xmlNodeList_NewDataSet = doc.GetElementsByTagName("NEWDATASET");

                            if (xmlNodeList_NewDataSet.Count > 0)
                            {
                                foreach (XmlNode elmnt in xmlNodeList_NewDataSet)
                                {
                                    XmlNodeList xmlNodeList_Table = ((XmlElement)elmnt).GetElementsByTagName("TABLE");

                                    if (xmlNodeList_Table.Count > 0)
                                    {
                                        foreach (XmlNode xmlNode_Table in xmlNodeList_Table)
                                        {
                                            // Each field defaults to an empty string when its
                                            // element is missing from the row.
                                            String order_No = "";
                                            if (commonCls.HasElement(xmlNode_Table, "ORDERNO")) { order_No = ((XmlElement)xmlNode_Table).GetElementsByTagName("ORDERNO")[0].InnerText.Trim(); }

                                            String canteenNo = "";
                                            if (commonCls.HasElement(xmlNode_Table, "CANTEENNO")) { canteenNo = ((XmlElement)xmlNode_Table).GetElementsByTagName("CANTEENNO")[0].InnerText.Trim(); }

                                            String canteenName = "";
                                            if (commonCls.HasElement(xmlNode_Table, "CANTEENNAME")) { canteenName = ((XmlElement)xmlNode_Table).GetElementsByTagName("CANTEENNAME")[0].InnerText.Trim(); }

                                            String order_date = "";
                                            if (commonCls.HasElement(xmlNode_Table, "ORDERDATE")) { order_date = ((XmlElement)xmlNode_Table).GetElementsByTagName("ORDERDATE")[0].InnerText.Trim(); }

                                            String billamt = "";
                                            if (commonCls.HasElement(xmlNode_Table, "BILLAMOUNT")) { billamt = ((XmlElement)xmlNode_Table).GetElementsByTagName("BILLAMOUNT")[0].InnerText.Trim(); }

                                            String deliver = "";
                                            if (commonCls.HasElement(xmlNode_Table, "DELIVERED")) { deliver = ((XmlElement)xmlNode_Table).GetElementsByTagName("DELIVERED")[0].InnerText.Trim(); }


                                            // Canteen_No is set from the requested canteen number,
                                            // not from the row's CANTEENNO. HistorycartTapped and
                                            // the cancel call later send this value back to the
                                            // service.
                                            OrderHistoryList.Add(new OrderHistory_Model
                                            {
                                                Order_No = order_No,
                                                Order_Date = order_date,
                                                Canteen_No = canteenNo_,
                                                Canteen_Name = canteenName,
                                                Bill_Amount = billamt,
                                                Deliver_ = deliver,
                                            });

                                        }
                                    }
                                    else
                                    {
                                        webResponse = "Invalid format of response from Server.";
                                        webCallstat = -99;
                                        return -99;
                                    }
                                }

                                // Success is returned only after every NEWDATASET element has
                                // shown rows. A single empty dataset makes the whole call return
                                // -99, although rows already added stay in OrderHistoryList.
                                webCallstat = 0;
                                return 0;
                            }
                            else
                            {
                                webResponse = "Invalid format of response from Server.";
                                webCallstat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webResponse = "No Record Found.Pls Try again!!";
                            webCallstat = -11;
                            return -11;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Network errors, a timeout after 200 seconds, and parse errors of the decrypted
                // text all end here with the exception message.
                webResponse = e.Message;
                webCallstat = -999;
                return -999;
            }
        }

        /// <summary>
        /// GO_TO_HISTORY_DETAIL_PAGE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void HistorycartTapped(object sender, ItemTappedEventArgs e)
        {
            // Checked before any await, so a second tap while the popup is being pushed returns at
            // once.
            if (OrderItemFlag)
            {
                return;
            }

            OrderItemFlag = true;
            // The popup receives three strings in a fixed order: the adjusted employee code, the
            // canteen number, and the order number.
            string[] CPassingParams = new string[3];

            string EMPCODE = Settings.EMPCODE;
            if (EMPCODE.Contains("-"))
            {
                string _beforehypn = commonCls.BforeHyphen(EMPCODE, "-");
                if (_beforehypn != null && !_beforehypn.Equals(""))
                {
                    EMPCODE = _beforehypn;
                }
            }

            // Cancel and detail both need the canteen and order numbers. A row with any of them
            // empty opens nothing.
            OrderHistory_Model order = (OrderHistory_Model)e.Item;
            string canteenno = order.Canteen_No;
            string Orderno = order.Order_No;

            if (!EMPCODE.Equals("") && !canteenno.Equals("") && !Orderno.Equals(""))
            {
                CPassingParams[0] = EMPCODE;
                CPassingParams[1] = canteenno;
                CPassingParams[2] = Orderno;

                await PopupNavigation.Instance.PushAsync(new OrderHistoryDetails(CPassingParams), true);
            }
            OrderItemFlag = false;
        }

        /// <summary>
        /// DELETE-ORDER
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnDelOrder_Tapped(Object sender, EventArgs e)
        {
            // Reads the row model from the tapped Image and allows the cancel only for an
            // ORDERPLACED status with a non-empty remark. It then calls Cancle_Order, and on a
            // SUCCESS reply reloads the history for the stored canteen. The status values are the
            // upper-cased DELIVERED text from GetOrederHistoryAsync.
            if (DeleteFlag)
            {
                return;
            }

            try
            {
                DeleteFlag = true;
                if (commonCls.IsNetworkAvailable())
                {
                    // The handler expects its sender to be an Image whose BindingContext is the
                    // row's OrderHistory_Model. Any other sender ends in the outer catch.
                    OrderHistory_Model Order_History = ((sender as Image).BindingContext as OrderHistory_Model);
                    string status = Order_History.Deliver_;

                    // Only placed orders can be cancelled. Any other status is refused with a
                    // message, and DeleteFlag is cleared.
                    if (status.Equals("ORDERPLACED"))
                    {
                        String Orderno = Order_History.Order_No;
                        String CtnNo = Order_History.Canteen_No;
                        String empcode = Settings.EMPCODE;
                        if (empcode.Contains("-"))
                        {
                            String empcode_nhypn = commonCls.BforeHyphen(empcode, "-");
                            if (empcode_nhypn != null && !empcode_nhypn.Equals(""))
                            {
                                empcode = empcode_nhypn;
                            }
                        }

                        // The remark is read from the same row model. A null or empty remark stops
                        // with an alert before any network call.
                        string cancel_remark = Order_History.Remarks_;

                        if (cancel_remark == null || cancel_remark == "")
                        {
                            await DisplayAlert("Alert", "Remarks cannot be left blank", "OK");
                            DeleteFlag = false;
                            return;
                        }

                        // A webCallstat of 0 here means only that a reply was decrypted. The
                        // upper-cased reply must equal SUCCESS for the cancel to count, and any
                        // other reply is shown as already cancelled.
                        await Task.Run(() => Cancle_Order(commonCls.GetServiceLink(), empcode, Orderno, CtnNo, cancel_remark, "MOB"));
                        if (webCallstat == 0)
                        {
                            if (webResponse.Equals("SUCCESS"))
                            {
                                XFToast.LongMessage("Order cancelled");

                                // The flag is cleared before the reload, so another cancel can
                                // start while the history is being fetched again.
                                DeleteFlag = false;

                                // The list is hidden during the reload and shown again only if the
                                // new fetch succeeds. A failed reload leaves it hidden and shows a
                                // short toast.
                                OrderHistorylistView.IsVisible = false;

                                if (!CanteenNo_.Equals(""))
                                {
                                    // Repeats the fetch from OnListButtonClick, so the cancelled
                                    // order's new status appears without another button tap.
                                    OrderHistoryList = new List<OrderHistory_Model>();
                                    empcode = Settings.EMPCODE;
                                    if (empcode.Contains("-"))
                                    {
                                        String empcode_nhypn1 = commonCls.BforeHyphen(empcode, "-");
                                        if (empcode_nhypn1 != null && !empcode_nhypn1.Equals(""))
                                        {
                                            empcode = empcode_nhypn1;
                                        }
                                    }

                                    await Task.Run(() => GetOrederHistoryAsync(commonCls.GetServiceLink(), empcode, CanteenNo_, "MOB"));
                                    if (webCallstat == 0)
                                    {
                                        OrderHistorylistView.IsVisible = true;
                                        ObservableCollection<OrderHistory_Model> OrderHistoryList_OCobj = new ObservableCollection<OrderHistory_Model>();
                                        var OrderHistoryList_Arr = OrderHistoryList.ToArray();
                                        for (int j = 0; j < OrderHistoryList.Count; j++)
                                        {
                                            OrderHistoryList_OCobj.Add(OrderHistoryList_Arr[j]);
                                        }

                                        BindingContext = OrderHistoryList_OCobj;
                                    }
                                    else
                                    {
                                        XFToast.ShortMessage(webResponse);
                                    }
                                }
                                else
                                {
                                    XFToast.ShortMessage("Please Select Canteen !!");
                                }
                            }
                            else
                            {
                                XFToast.ShortMessage("Your Order Is Already Canceled !!");
                                DeleteFlag = false;
                            }
                        }
                        else
                        {
                            // Non-zero codes from Cancle_Order carry the raw reply or an exception
                            // message in webResponse.
                            XFToast.ShortMessage(webResponse);
                            DeleteFlag = false;
                        }
                    }
                    else if (status.Equals("ORDERCONFIRMED"))
                    {
                        XFToast.LongMessage("Your Order Is Active. You Can't Cancel it!");
                        DeleteFlag = false;
                    }
                    else if (status.Equals("ORDERCANCELED"))
                    {
                        XFToast.LongMessage("Your Order Is Already Canceled");
                        DeleteFlag = false;
                    }
                    else
                    {
                        XFToast.LongMessage("You Can't Cancel this Order!");
                        DeleteFlag = false;
                    }
                }
                else
                {
                    XFToast.LongMessage("No Internet Connection !!");
                    DeleteFlag = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DELETE_MOBILE
        /// </summary>
        /// <param name="srvcURL"></param>
        /// <param name="empcode"></param>
        /// <param name="orderno"></param>
        /// <param name="ctnNo"></param>
        /// <returns></returns>
        private async Task<int> Cancle_Order(String srvcURL, String empcode,
            String orderno, String ctnNo, string cancel_remark, String callfrm)
        {
            // Sends CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILE for one order with the employee code,
            // order number, canteen number and remark. Any reply that decrypts returns 0 with the
            // upper-cased text in webResponse, and the caller judges that text. A read or decrypt
            // failure returns -999 with the raw body, and a request failure returns -999 with the
            // exception message.
            try
            {
                String callstr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                callstr += "<NewDataSet>";
                callstr += "<Table>";
                callstr += "<EMP_CODE>" + empcode + "</EMP_CODE>";
                callstr += "<ORDER_NO>" + orderno + "</ORDER_NO>";
                callstr += "<CANTEEN_NO>" + ctnNo + "</CANTEEN_NO>";
                // Only the free-text remark is escaped. SecurityElement.Escape replaces <, >, &, "
                // and ' with entities, so a remark such as "cold & late" keeps the table well
                // formed. The other values go in as given.
                callstr += "<CANCEL_REMARKS>" + System.Security.SecurityElement.Escape(cancel_remark) + "</CANCEL_REMARKS>";
                callstr += "<CALL_FROM>" + callfrm + "</CALL_FROM>";
                callstr += "</Table>";
                callstr += "</NewDataSet>";

                String DataPay = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<tem:CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILE>" +
                    "<tem:DATA>" + commonCls.EncryptString(callstr) + "</tem:DATA>" +
                    "<tem:DEVICE_ID>" + commonCls.Getdevid() + "</tem:DEVICE_ID>" +
                    "</tem:CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILE>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(200);
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILE\"");

                    var requestContent = new StringContent(DataPay, Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await httpClient.PostAsync(srvcURL, requestContent))
                    {
                        var webData = await responseData.Content.ReadAsStringAsync();
                        String strRslt = "";

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(webData)))
                            {
                                // The reply is not parsed as a dataset. The decrypted result text
                                // itself is the status the caller compares.
                                reader.ReadToFollowing("CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILEResult");
                                String Data = reader.ReadInnerXml();
                                strRslt = commonCls.DecryptString(Data).ToUpper();

                                // The caller ignores the returned int and reads these two fields
                                // after its await.
                                webResponse = strRslt.ToUpper();
                                webCallstat = 0;
                                return 0;
                            }
                        }
                        catch (Exception e)
                        {
                            webResponse = webData;
                            webCallstat = -999;
                            return -999;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Covers failures before a reply is read, such as no connection or a timeout after
                // 200 seconds.
                webResponse = e.Message;
                webCallstat = -999;
                return -999;
            }
        }
    }
}
