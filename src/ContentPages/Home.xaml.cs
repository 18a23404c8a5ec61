/*
 * Builds the home screen, where tile handlers push feature pages and four stock-request buttons
 * open a RequestStock list only when their pending count is known and not zero. InitHomepage,
 * started from the constructor, checks the network and the key-rights setting, then runs
 * GetPendingCount. GetPendingCount posts an encrypted SOAP request carrying the employee code and
 * parses the decrypted reply into the four count strings. It reports through the shared fields
 * webCallStat and webRespStr as well as its return value, and InitHomepage reads those fields to
 * fill the badges or show an error in lblMessage. The click handlers read the same count fields,
 * so before a successful fetch they still hold "" and show the no-request message.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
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
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Each flag is set while its page push is awaited, so a second tap on the same tile during
        /// that time returns early instead of pushing the page twice.
        /// </summary>
        bool VisitorRequestFlag = false;
        bool InfoCircularFlag = false;
        bool FoodOrderFlag = false;
        bool LostFoundFlag = false;
        bool ComplaintFlag = false;
        bool EmergencyContactsFlag = false, BuySellFlag = false, VehicleReqFlag = false;
        private Commons commonCls = new Commons();
        /// <summary>
        /// Pending counts kept as the server's trimmed text: "" until a reply is parsed, and "0"
        /// when a reply row lacks that element.
        /// </summary>
        private string NewAllo_Non_mov = "", NewAllo_Mov = "", EXchange_NON_mov = "", EXchange_mov = "";
        /// <summary>
        /// Status of the last GetPendingCount: -1 before any call, 0 on success, -11 for an empty
        /// reply, -99 for errors or a reply without NewDataSet, and -999 in one format branch.
        /// webRespStr carries the matching message.
        /// </summary>
        private int webCallStat = -1;
        private string webRespStr = "";

        public Home()
        {
            InitializeComponent();
            Title = "HOME";

            // Each of these handlers ties one button to one count field and one two-letter
            // RequestStock code.
            btn_Newallow_Movable.Clicked += OnNewAllowMovableClicked;
            btn_Newallow_nonMovable.Clicked += OnNewAllowNonMovableClicked;
            btn_Exchange_Movable.Clicked += OnExchangeMovableClicked;
            btn_Exchange_nonMovable.Clicked += OnExchangeNonMovableClicked;
            // InitHomepage returns at its first await, so the indicator is off again before the
            // counts arrive.
            waitCycle1.IsRunning = true;
            waitCycle1.IsVisible = true;
            InitHomepage();
            waitCycle1.IsRunning = false;
            waitCycle1.IsVisible = false;
        }

        async void OnVisitorReqButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (VisitorRequestFlag)
                    return;

                // Only Phone and Tablet are handled; on any other idiom the tap does nothing and
                // the flag stays false.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        VisitorRequestFlag = true;
                        await Navigation.PushAsync(new VisitorRequestMob());
                        // The flag is reset only after the push completes. If PushAsync throws,
                        // this line is skipped, the flag stays true, and later taps on this tile
                        // return early.
                        VisitorRequestFlag = false;
                        break;
                    case TargetIdiom.Tablet:
                        VisitorRequestFlag = true;
                        await Navigation.PushAsync(new VisitorRequest());
                        VisitorRequestFlag = false;
                        break;
                }
            }


            catch (Exception ex)
            {
                // Rethrown from an async void handler, so the exception is raised on the UI
                // synchronization context rather than returned to any caller.
                throw ex;
            }
        }

        async void OnInfoCircularButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (InfoCircularFlag)
                    return;
                InfoCircularFlag = true;
                await Navigation.PushAsync(new InformationCircular());
                InfoCircularFlag = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnFoodOrderButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (FoodOrderFlag)
                    return;
                FoodOrderFlag = true;
                await Navigation.PushAsync(new FoodOrder());
                FoodOrderFlag = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnLostFoundButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (LostFoundFlag)
                    return;
                LostFoundFlag = true;
                await Navigation.PushAsync(new LostandFound());
                LostFoundFlag = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnBuySellButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (BuySellFlag)
                    return;
                BuySellFlag = true;
                await Navigation.PushAsync(new BuyAndSell());
                BuySellFlag = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnComplaintButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (ComplaintFlag)
                    return;

                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        ComplaintFlag = true;
                        await Navigation.PushAsync(new ComplaintPageMob());
                        ComplaintFlag = false;
                        break;
                    case TargetIdiom.Tablet:
                        ComplaintFlag = true;
                        await Navigation.PushAsync(new ComplaintPage());
                        ComplaintFlag = false;
                        break;
                }
            }


            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnVehicleButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (VehicleReqFlag)
                    return;

                // Both idioms push the same VehicleRequest page; the switch still limits the tap
                // to Phone and Tablet.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        VehicleReqFlag = true;
                        await Navigation.PushAsync(new VehicleRequest());
                        VehicleReqFlag = false;
                        break;
                    case TargetIdiom.Tablet:
                        VehicleReqFlag = true;
                        await Navigation.PushAsync(new VehicleRequest());
                        VehicleReqFlag = false;
                        break;
                }
            }


            catch (Exception ex)
            {
                throw ex;
            }
        }

        async void OnEmergencyButtonTapped(object sender, EventArgs args)
        {
            try
            {
                if (EmergencyContactsFlag)
                    return;

                EmergencyContactsFlag = true;
                await Navigation.PushAsync(new EmergencyNumber());
                EmergencyContactsFlag = false;


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void MyItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast throws InvalidCastException if the tapped item is not an Eventinfo_Model.
            var item = (Eventinfo_Model)e.Item;
            string url_path = item.Event_PDFLink;
            // An empty link opens nothing. A null Event_PDFLink would throw at this check.
            if (!(url_path.Equals("")))
            {
                // new Uri throws UriFormatException for a link that is not an absolute URI, such
                // as a bare file name.
                Device.OpenUri(new Uri(url_path));
            }

        }

        private async void OnNewAllowMovableClicked(object sender, EventArgs e)
        {
            // Counts are compared as strings. "" (no fetch yet) or "0" blocks navigation, while
            // any other text, such as "4", opens RequestStock with code NM for the movable
            // new-allocation count.
            if (!NewAllo_Mov.Equals("0") && !NewAllo_Mov.Equals(""))
            {
                await Navigation.PushAsync(new RequestStock("NM"));
            }
            else
            {
                lblMessage.IsVisible = true;
                // The message stays visible until a later successful InitHomepage hides it.
                lblMessage.Text = "No Panding Request"; lblMessage.BackgroundColor = Color.Red;
            }
        }

        private async void OnNewAllowNonMovableClicked(object sender, EventArgs e)
        {
            if (!NewAllo_Non_mov.Equals("0") && !NewAllo_Non_mov.Equals(""))
            {
                // NN pairs with the non-movable new-allocation count.
                await Navigation.PushAsync(new RequestStock("NN"));
            }
            else
            {
                lblMessage.IsVisible = true;
                lblMessage.Text = "No Panding Request"; lblMessage.BackgroundColor = Color.Red;
            }
        }

        private async void OnExchangeMovableClicked(object sender, EventArgs e)
        {
            if (!EXchange_mov.Equals("0") && !EXchange_mov.Equals(""))
            {
                // EM pairs with the movable exchange count.
                await Navigation.PushAsync(new RequestStock("EM"));
            }
            else
            {
                lblMessage.IsVisible = true;
                lblMessage.Text = "No Panding Request"; lblMessage.BackgroundColor = Color.Red;
            }
        }

        private async void OnExchangeNonMovableClicked(object sender, EventArgs e)
        {
            if (!EXchange_NON_mov.Equals("0") && !EXchange_NON_mov.Equals(""))
            {
                // EN pairs with the non-movable exchange count.
                await Navigation.PushAsync(new RequestStock("EN"));
            }
            else
            {
                lblMessage.IsVisible = true;
                lblMessage.Text = "No Panding Request"; lblMessage.BackgroundColor = Color.Red;
            }
        }

        private void CustomInit()
        {
            int checkInfoCount = Settings.CheckInfoCount;
            // The assignment expression writes 3 to both the local and Settings.CheckInfoCount.
            // The read on the next line picks up whatever the setting's getter returns.
            Settings.CheckInfoCount = (checkInfoCount = 3);
            checkInfoCount = Settings.CheckInfoCount;
        }

        internal async void InitHomepage()
        {
            // Without a network, no request runs and only the offline message is shown.
            if (commonCls.IsNetworkAvailable())
            {
                // Counts are fetched only when the key-rights setting is on.
                if (Settings.isKey_Rights_Status)
                {
                    string argEMPCode = Settings.EMPCODE;
                    int checkInfoCount = Settings.CheckInfoCount;
                    // Task.Run only decides which thread starts GetPendingCount; once its first
                    // await resumes, the wrapper task finishes. The await returns before the
                    // counts are set, so the webCallStat check below can see -1 or a stale value
                    // from an earlier call.
                    await Task.Run(() => GetPendingCount(commonCls.GetServiceLink(), argEMPCode));

                    // Task.Run unwraps the Task<int> that GetPendingCount returns, so this await
                    // finishes only after GetPendingCount has set webCallStat and the count
                    // fields.
                    if (webCallStat == 0)
                    {
                        // A count of "0" empties the badge, so a badge shows no zero and keeps
                        // no count from before.
                        BadgeLabel1.Text = NewAllo_Mov.Equals("0") ? "" : NewAllo_Mov;
                        BadgeLabel2.Text = NewAllo_Non_mov.Equals("0") ? "" : NewAllo_Non_mov;

                        BadgeLabel3.Text = EXchange_mov.Equals("0") ? "" : EXchange_mov;
                        BadgeLabel4.Text = EXchange_NON_mov.Equals("0") ? "" : EXchange_NON_mov;
                        lblMessage.IsVisible = false;
                    }
                    else if (webCallStat == -99)
                    {
                        // -99 covers transport errors, parse exceptions and a reply without
                        // NewDataSet; webRespStr holds either the exception message or a fixed
                        // text.
                        lblMessage.IsVisible = true;
                        lblMessage.Text = webRespStr; lblMessage.BackgroundColor = Color.Red;
                    }
                    else if (webCallStat == -11)
                    {
                        // -11 means the decrypted reply was empty or an empty NewDataSet. Any
                        // other status, such as -1 or -999, leaves lblMessage as it was.
                        lblMessage.IsVisible = true;
                        lblMessage.Text = webRespStr; lblMessage.BackgroundColor = Color.Red;
                    }

                }
                else
                {
                    // No request runs in this branch, so webCallStat is the value left by an
                    // earlier GetPendingCount, or -1 if none has run.
                    if (webCallStat == -999)
                    {
                        lblMessage.IsVisible = true;
                        lblMessage.Text = webRespStr; lblMessage.BackgroundColor = Color.Red;
                    }
                }
            }
            else
            {
                lblMessage.IsVisible = true;
                lblMessage.Text = "No internet connection!"; lblMessage.BackgroundColor = Color.Red;
            }
        }

        public async Task<int> GetPendingCount(string srvcURL, string argEMPCode)
        {
            try
            {
                // The payload is DataSet-style XML with one Table row holding the employee code,
                // and it is encrypted by Commons before it goes into the DATA element.
                string xmlAsString = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlAsString += "<NewDataSet>";
                xmlAsString = xmlAsString + "<Table><EMP_CODE>" + argEMPCode + "</EMP_CODE></Table>";
                xmlAsString += "</NewDataSet>";

                // SOAP 1.1 envelope whose tem namespace comes from Commons; DEVICE_ID is sent
                // empty.
                string Envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:GET_PENDINGCOUNT>" + "<tem:DATA>" + commonCls.EncryptString(xmlAsString) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" + "</tem:GET_PENDINGCOUNT>" + "</soapenv:Body>" + "</soapenv:Envelope>";

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    // When the 200-second timeout elapses, PostAsync throws. That happens outside
                    // the inner try, so the outer catch turns it into -99 with the exception
                    // message.
                    httpClient.Timeout = TimeSpan.FromSeconds(200);
                    // The action value is wrapped in double quotes and built as the Commons prefix
                    // followed by GET_PENDINGCOUNT.
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_PENDINGCOUNT\"");
                    System.Net.Http.StringContent content = new System.Net.Http.StringContent(Envelope, Encoding.UTF8, "text/xml");

                    using (var responseData = await httpClient.PostAsync(srvcURL, content))
                    {
                        string xmlResponseString = await responseData.Content.ReadAsStringAsync();
                        string output = "";

                        try
                        {
                            using (var reader = XmlReader.Create(new StringReader(xmlResponseString)))
                            {
                                // If no GET_PENDINGCOUNTResult element follows, the reader ends at
                                // end of input and ReadInnerXml yields an empty string.
                                reader.ReadToFollowing("GET_PENDINGCOUNTResult");
                                string innerXml = reader.ReadInnerXml();
                                output = commonCls.DecryptString(innerXml);
                            }
                        }
                        catch (Exception wex)
                        {
                            // Only an exception whose message contains "task cancelled" returns
                            // here. Any other parse or decrypt exception is swallowed, output
                            // stays "", and the method later returns -11.
                            if (wex.Message.Contains("task cancelled")) { webRespStr = "Server was not connected!!"; webCallStat = -99; return -99; }
                        }

                        // An empty result and an empty dataset ("<NewDataSet />") both count as no
                        // record and lead to -11.
                        if ((output != null) && (!output.Equals("")) && (!output.Equals("<NewDataSet />")))
                        {
                            XmlDocument doc = new XmlDocument();
                            // A malformed decrypted string makes Load throw, and the outer catch
                            // returns -99 with the parser's message.
                            doc.Load(XmlReader.Create(new StringReader(output)));

                            XmlNodeList nodes = doc.GetElementsByTagName("NewDataSet");
                            int dataSetCount = nodes.Count;
                            if (dataSetCount > 0)
                            {
                                foreach (XmlElement node in nodes)
                                {
                                    XmlNodeList nodelist2 = node.GetElementsByTagName("Table1");
                                    if (nodelist2.Count >= 0)
                                    {
                                        // Every Table1 row overwrites the four fields, so with
                                        // several rows the last one wins. With no rows, the fields
                                        // keep their earlier values and the method still returns
                                        // 0.
                                        foreach (XmlNode recnode in nodelist2)
                                        {
                                            // An element that is present is trimmed, so " 3 "
                                            // becomes "3". A missing one resets its count to "0"
                                            // so an older value does not linger.
                                            if (commonCls.HasElement(recnode, "NewNonMov")) { this.NewAllo_Non_mov = ((XmlElement)recnode).GetElementsByTagName("NewNonMov")[0].InnerText.Trim(); } else { NewAllo_Non_mov = "0"; };
                                            if (commonCls.HasElement(recnode, "NowMov")) { this.NewAllo_Mov = ((XmlElement)recnode).GetElementsByTagName("NowMov")[0].InnerText.Trim(); } else { NewAllo_Mov = "0"; };
                                            if (commonCls.HasElement(recnode, "ExNonMov")) { this.EXchange_NON_mov = ((XmlElement)recnode).GetElementsByTagName("ExNonMov")[0].InnerText.Trim(); } else { EXchange_NON_mov = "0"; };
                                            if (commonCls.HasElement(recnode, "ExMov")) { this.EXchange_mov = ((XmlElement)recnode).GetElementsByTagName("ExMov")[0].InnerText.Trim(); } else { EXchange_mov = "0"; };
                                        }
                                    } else { webRespStr = "Invalid format of response from Server."; webCallStat = -999; return -999; }
                                }
                            }
                            else { webRespStr = "Invalid format of response from Server."; webCallStat = -99; return -99; }
                        }
                        else
                        {
                            webRespStr = "No Record Found.Pls Try again!!";
                            webCallStat = -11; return -11;
                        }
                    }
                }
                // Reached after any parsed reply, including one with no Table1 rows.
                webCallStat = 0; return 0;

            }
            catch (Exception ex)
            {
                // Covers failures outside the inner try, such as network errors, timeouts and XML
                // load errors.
                webRespStr = ex.Message;
                webCallStat = -99; return -99;
            }
        }

    }
}
