/*
 * Shows the line items of one canteen food order in a popup page. The constructor passes an
 * employee code, canteen number and order number to Initpage. Initpage runs CallHistoryDetials on
 * a background task. That method encrypts an XML request inside a SOAP envelope, posts it and
 * decrypts the reply. It parses each TABLE row into Historydetails_list and records the outcome in
 * the shared webCallStat and webRespStr fields. Initpage reads those fields after the await: it
 * binds the rows and fills the header labels, or shows a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using TOWNSHIP_APP.Helpers;
using TOWNSHIP_APP.DataModel;
using System.Collections.ObjectModel;
using System.Net.Http;
using Rg.Plugins.Popup.Pages;
using System.Text;
using Rg.Plugins.Popup.Extensions;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderHistoryDetails : PopupPage
    {
        /// <summary>
        /// data must hold at least three elements: index 0 is the employee code, 1 the canteen
        /// number and 2 the order number.
        /// </summary>
        public OrderHistoryDetails(string[] data)
        {
            InitializeComponent();
            // Initpage is async void, so the constructor goes on once Initpage reaches its first
            // await, and the labels are filled later.
            Initpage(data);
            // The flag stays true until OnClose has popped this page.
            Settings.IsPopUp = true;

        }
        /// <summary>
        /// Created anew by Initpage before each request and filled by CallHistoryDetials with one
        /// entry per TABLE element in the reply.
        /// </summary>
        List<HistoryDetails> Historydetails_list;
        private Commons commonCls = new Commons();
        /// <summary>
        /// Each of these three dictionaries maps a distinct value to itself and is used only to
        /// look up the text for a header label.
        /// </summary>
        IDictionary<string, string> CanteenName_list = new Dictionary<string, string>();
        IDictionary<string, string> OrderDate_list = new Dictionary<string, string>();
        IDictionary<string, string> BillAmount_list = new Dictionary<string, string>();

        /// <summary>
        /// Holds the status that the background call leaves for Initpage: 0 for rows read, -99 for
        /// a bad response, -11 for no records and -999 for an exception; -1 means no call has set
        /// it yet.
        /// </summary>
        int webCallStat = -1;
        /// <summary>
        /// Holds the message toasted for any non-zero status.
        /// </summary>
        string webRespStr = "";
        /// <summary>
        /// These hold the values of the last row processed, which pick the header label text after
        /// the loop.
        /// </summary>
        string C_name, O_date, Bill_amt;
        private async void Initpage(string[] data)
        {
            // With no network, no request is made and only the toast appears.
            if (commonCls.IsNetworkAvailable())
            {
                var empcode = data[0];
                var canteenno = data[1];
                var orderno = data[2];
                // If any identifier is null, the method ends with no request and no message.
                if (empcode != null && canteenno != null && orderno != null)
                {
                    Historydetails_list = new List<HistoryDetails>();
                    // The code keeps the result of BforeHyphen only when it is non-null and
                    // non-empty; otherwise the employee code is sent as given.
                    if (empcode.Contains("-"))
                    {
                        var empcd = commonCls.BforeHyphen(empcode, "-");
                        if (empcd != null && !empcd.Equals(""))
                        {
                            empcode = empcd;
                        }
                    }
                    // The await waits for the whole HTTP exchange to finish. The outcome is read
                    // from webCallStat, not from the returned value.
                    await Task.Run(() => CallHistoryDetials(commonCls.GetServiceLink(), empcode, canteenno, orderno));
                    if (webCallStat == 0)

                    {
                        ObservableCollection<HistoryDetails> Historydetails_obser = new ObservableCollection<HistoryDetails>();
                        HistoryDetails[] rows = Historydetails_list.ToArray();
                        for (int i = 0; i < Historydetails_list.Count; i++)
                        {
                           
                            // These fields are overwritten on every pass, so after the loop they
                            // hold the last row's values.
                            C_name = rows[i].CanteenName;
                            O_date = rows[i].OrderDate;
                            Bill_amt = rows[i].BillAmount;


                            // Every line of one order can repeat the same canteen, date and bill
                            // amount. The ContainsKey checks stop Add from throwing on such
                            // duplicates: two rows with bill amount "120" leave one key "120".
                            if (!CanteenName_list.ContainsKey(C_name))
                            {
                                CanteenName_list.Add(C_name, C_name);
                            }
                            if (!OrderDate_list.ContainsKey(O_date))
                            {
                                OrderDate_list.Add(O_date, O_date);
                            }
                            if (!BillAmount_list.ContainsKey(Bill_amt))
                            {
                                BillAmount_list.Add(Bill_amt, Bill_amt);
                            }

                            Historydetails_obser.Add(rows[i]);

                        }

                        // The page's bindings use the collection of order rows as their source.
                        this.BindingContext = Historydetails_obser;
                        // These lookups use the last row's values as keys, so the labels show that
                        // row's canteen, date and bill amount. The keys are never null, because
                        // each field is either trimmed text or "--".
                        lbl_can_name.Text = CanteenName_list[C_name];
                        lbl_orderdate.Text = OrderDate_list[O_date]; 
                        lbl_Billamt.Text = BillAmount_list[Bill_amt];

                    }
                    else if (webCallStat == -99 || webCallStat == -11)
                    {
                        XFToast.LongMessage(webRespStr);

                    }
                    else
                    {
                        XFToast.LongMessage(webRespStr);
                    }
                }

            }
            else
            {
                XFToast.ShortMessage("No Internet Connection !");
            }

        }

        /// <summary>
        /// Returns a status code and also writes it, with a message, to webCallStat and webRespStr;
        /// Initpage reads only those fields.
        /// </summary>
        private async Task<int> CallHistoryDetials(string srvcURL, string empcode, string canteenno, string orderno)
        {
            try
            {

                // Builds the plain request document with the three identifiers and a CALL_FROM
                // value of MOB; it is encrypted before being sent.
                String strreqaddetails = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                strreqaddetails += "<NewDataSet>";
                strreqaddetails += "<Table>";
                strreqaddetails += "<EMP_CODE>";
                strreqaddetails += empcode;
                strreqaddetails += "</EMP_CODE>";
                strreqaddetails += "<CANTEEN_NO>";
                strreqaddetails += canteenno;
                strreqaddetails += "</CANTEEN_NO>";
                strreqaddetails += "<ORDER_NO>";
                strreqaddetails += orderno;
                strreqaddetails += "</ORDER_NO>";
                strreqaddetails += "<CALL_FROM>";
                strreqaddetails += "MOB";
                strreqaddetails += "</CALL_FROM>";
                strreqaddetails += "</Table>";
                strreqaddetails += "</NewDataSet>";
                // The encrypted payload goes in DATA, and DEVICE_ID is sent empty.
                string soapString =

                 "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                 " xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                 "<soapenv:Header/>" +
                 "<soapenv:Body>" +
                 "<tem:CANTEEN_FOOD_ORDER_DETAIL_MOBILE> " +
                 "<tem:DATA>" + commonCls.EncryptString(strreqaddetails) + "</tem:DATA>" +
                 "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                 "</tem:CANTEEN_FOOD_ORDER_DETAIL_MOBILE> " +
                 "</soapenv:Body>" +
                 "</soapenv:Envelope>";



                using (var httpClient = new HttpClient())
                {

                    // The SOAPAction header is the GetSoapAction prefix plus the same operation
                    // name used in the body, wrapped in double quotes.
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "CANTEEN_FOOD_ORDER_DETAIL_MOBILE\"");
                    var content = new StringContent(soapString, Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await httpClient.PostAsync(srvcURL, content))
                    {

                        var contents = await responseData.Content.ReadAsStringAsync();
                        var response = "";
                        try
                        {
                            // Reads forward to the first result element, then decrypts its inner
                            // XML and uppercases it. All later lookups must therefore use
                            // uppercase tag names such as NEWDATASET and TABLE.
                            using (XmlReader reader = XmlReader.Create(new StringReader(contents)))
                            {
                                reader.ReadToFollowing("CANTEEN_FOOD_ORDER_DETAIL_MOBILEResult");
                                var inner = reader.ReadInnerXml();
                                response = commonCls.DecryptString(inner).ToUpper();
                            }
                        }
                        catch (Exception ex1)
                        {
                            // Only an exception whose message contains "task cancelled" becomes
                            // -99. Any other parse error is caught and dropped, leaving response
                            // empty, so it is reported below as -11 "No Record Found".
                            if (ex1.Message.Contains("task cancelled"))
                            {
                                webRespStr = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            }
                        }

                        // After uppercasing, an empty dataset from the server reads "<NEWDATASET
                        // />", and it is treated like an empty reply.
                        if (!response.Equals("") && !response.Equals("<NEWDATASET />"))
                        {

                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new StringReader(response)));


                            var NewDataSetList = doc.GetElementsByTagName("NEWDATASET");
                            if (NewDataSetList.Count > 0)
                            {
                                foreach (var NewDataSet in NewDataSetList)
                                {
                                    var TableList = ((XmlElement)NewDataSet).GetElementsByTagName("TABLE");
                                    if (TableList.Count > 0)
                                    {
                                        foreach (XmlNode TABLE in TableList)
                                        {
                                            string CanteenName, OrderDate, FoodName, FoodPrice, FoodCount, FoodAmount, BillAmount;

                                            // A missing field becomes "--", so every
                                            // HistoryDetails property is set. Only the first
                                            // matching element's trimmed text is used.
                                            if (commonCls.HasElement(TABLE, "CANTEENNAME"))
                                            {
                                                CanteenName = ((XmlElement)TABLE).GetElementsByTagName("CANTEENNAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                CanteenName = "--";
                                            }

                                            if (commonCls.HasElement(TABLE, "ORDERDATE"))
                                            {
                                                OrderDate = ((XmlElement)TABLE).GetElementsByTagName("ORDERDATE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                OrderDate = "--";
                                            }
                                            if (commonCls.HasElement(TABLE, "FOODNAME"))
                                            {
                                                FoodName = ((XmlElement)TABLE).GetElementsByTagName("FOODNAME")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                FoodName = "--";

                                            }
                                            if (commonCls.HasElement(TABLE, "FOODPRICE"))
                                            {
                                                FoodPrice = ((XmlElement)TABLE).GetElementsByTagName("FOODPRICE")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                FoodPrice = "--";

                                            }
                                            if (commonCls.HasElement(TABLE, "FOODCOUNT"))
                                            {
                                                FoodCount = ((XmlElement)TABLE).GetElementsByTagName("FOODCOUNT")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                FoodCount = "--";

                                            }
                                            if (commonCls.HasElement(TABLE, "FOODAMOUNT"))
                                            {
                                                FoodAmount = ((XmlElement)TABLE).GetElementsByTagName("FOODAMOUNT")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                FoodAmount = "--";

                                            }
                                            if (commonCls.HasElement(TABLE, "BILLAMOUNT"))
                                            {
                                                BillAmount = ((XmlElement)TABLE).GetElementsByTagName("BILLAMOUNT")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                BillAmount = "--";

                                            }

                                            Historydetails_list.Add(new HistoryDetails { CanteenName = CanteenName, OrderDate = OrderDate, FoodName = FoodName, FoodPrice = FoodPrice, FoodCount = FoodCount, FoodAmount = FoodAmount, BillAmount = BillAmount, });
                                        }
                                    }
                                    else
                                    {
                                        // Returns at the first NEWDATASET with no TABLE rows. Rows
                                        // added from earlier datasets stay in the list, but the
                                        // -99 status keeps Initpage from showing them.
                                        webRespStr = "Invalid response from Server.";
                                        webCallStat = -99;
                                        return -99;
                                    }


                                }

                                // Success is reported once every NEWDATASET has been read; one
                                // without a TABLE row is an invalid response.
                                webCallStat = 0;
                                return 0;
                            }
                            else
                            {
                                // The decrypted text parsed as XML but held no NEWDATASET element.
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
            catch (Exception ex)
            {
                // Any other exception lands here and becomes -999 with the exception text as the
                // message. This covers a failed PostAsync or an XmlException from doc.Load.
                webRespStr = ex.Message;
                webCallStat = -999;
                return -999;
            }
        }

        /// <summary>
        /// The page is popped before the flag is reset. If PopPopupAsync throws, the exception is
        /// swallowed and IsPopUp stays true.
        /// </summary>
        private async void OnClose(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopPopupAsync();
                Settings.IsPopUp = false;


            }
            catch (Exception)
            {
            }

        }
    }
}
