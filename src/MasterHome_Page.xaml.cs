/*
 * Root master-detail page: a menu list opens pages in the detail area, and the constructor starts
 * fetching the signed-in resident's profile. InitEmpDetails runs GetEmpDetails on a worker task,
 * which parses the SOAP reply into this page's fields and reports through webCallStat. Only when
 * that code is 0 are the fields copied into Settings and the Home root refreshed. Choosing a menu
 * item replaces the detail with a new NavigationPage around a fresh instance of the item's page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.ContentPages;
using TOWNSHIP_APP.Helpers;
using TOWNSHIP_APP.MenuItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterHome_Page : MasterDetailPage
    {
        /// <summary>
        /// Name of the page the user is on, set by the pages that track it.
        /// </summary>
        public static string currentpage = "";

        /// <summary>
        /// webCallStat starts at -1 and GetEmpDetails sets it to 0, -11 or -99; the string fields
        /// hold the last parsed profile values and start empty.
        /// </summary>
        private Commons commonCls = new Commons();
        private int webCallStat = -1;
        private string EmpCode = "", EmpName = "", SiteName = "", UserType = "", RightsStatus = "";

        public MasterHome_Page()
        {
            InitializeComponent();

            // Home and the pages that no tile opens.
            MenuItemsListView.ItemsSource = new List<MasterPageMenuItem>
            {
                new MasterPageMenuItem { Title = "HOME", TargetType = typeof(Home) },
                new MasterPageMenuItem { Title = "Pass Request", TargetType = typeof(PassRequest) },
                new MasterPageMenuItem { Title = "Vehicle Pass Request", TargetType = typeof(VehiclePassRequest) },
                new MasterPageMenuItem { Title = "New Stock Request", TargetType = typeof(NewStockRequest) },
                new MasterPageMenuItem { Title = "Exchange Stock Request", TargetType = typeof(ExchangeStockRequest) },
                new MasterPageMenuItem { Title = "Stock Requests", TargetType = typeof(StockRequestApproval) },
                new MasterPageMenuItem { Title = "Event Feedback", TargetType = typeof(EventFeedBack) },
                new MasterPageMenuItem { Title = "Doctor Appointment", TargetType = typeof(DoctorAppointment) },
            };

            // InitEmpDetails is async void, so the constructor returns before the profile arrives.
            InitEmpDetails();
        }

        /// <summary>
        /// Fetches the signed-in resident's profile for the stored mobile number and keeps it in
        /// Settings; on an empty or failed reply the settings keep what they hold.
        /// </summary>
        private async void InitEmpDetails()
        {
            // Without a network nothing is fetched and Settings keep their stored values.
            if (commonCls.IsNetworkAvailable())
            {
                string mobileNo = Settings.mobileNoKeySettings;
                // Task.Run unwraps the returned Task<int>, so webCallStat is read only after the
                // call has finished.
                await Task.Run(() => GetEmpDetails(commonCls.GetServiceLink(), mobileNo));

                if (webCallStat == 0)
                {
                    Settings.EMPCODE = EmpCode;
                    Settings.EMPNAME = EmpName;
                    Settings.SITENAME = SiteName;
                    Settings.USERTYPE = UserType;
                    // Rights are on only for "Y" in either letter case; an empty or missing value
                    // gives false.
                    Settings.isKey_Rights_Status = RightsStatus.ToUpper().Equals("Y");

                    // The first Home was created before the profile came: it fetches its counts again.
                    ((Detail as NavigationPage)?.RootPage as Home)?.InitHomepage();
                }
            }
        }

        public async Task<int> GetEmpDetails(string srvcURL, string argMobileNo)
        {
            try
            {
                string xmlAsString = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlAsString += "<NewDataSet>";
                // Only the mobile number goes into the request, escaped so that characters such as
                // < and & reach the server as entities.
                xmlAsString = xmlAsString + "<Table><CONTACT_NO>" + System.Security.SecurityElement.Escape(argMobileNo) + "</CONTACT_NO></Table>";
                xmlAsString += "</NewDataSet>";

                string Envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:GET_EMP_DETAILS_MOBILE>" + "<tem:DATA>" + commonCls.EncryptString(xmlAsString) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" + "</tem:GET_EMP_DETAILS_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>";

                using (var httpClient = new System.Net.Http.HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(200);
                    httpClient.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_EMP_DETAILS_MOBILE\"");
                    System.Net.Http.StringContent content = new System.Net.Http.StringContent(Envelope, Encoding.UTF8, "text/xml");

                    using (var responseData = await httpClient.PostAsync(srvcURL, content))
                    {
                        string xmlResponseString = await responseData.Content.ReadAsStringAsync();
                        string output = "";
                        using (var reader = XmlReader.Create(new StringReader(xmlResponseString)))
                        {
                            reader.ReadToFollowing("GET_EMP_DETAILS_MOBILEResult");
                            output = commonCls.DecryptString(reader.ReadInnerXml());
                        }

                        // A reply that is an empty dataset, "<NewDataSet />", counts as empty and
                        // gives -11.
                        if ((output != null) && (!output.Equals("")) && (!output.Equals("<NewDataSet />")))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new StringReader(output)));

                            XmlNodeList nodelist = doc.GetElementsByTagName("Table");
                            // A reply without any Table element also gives -11.
                            if (nodelist.Count == 0) { webCallStat = -11; return -11; }
                            // Each Table overwrites the fields, so with several rows the last one
                            // wins. A missing element leaves the earlier value, which is empty on
                            // the first fetch.
                            foreach (XmlNode recnode in nodelist)
                            {
                                if (commonCls.HasElement(recnode, "EMP_CODE")) { EmpCode = ((XmlElement)recnode).GetElementsByTagName("EMP_CODE")[0].InnerText.Trim(); }
                                if (commonCls.HasElement(recnode, "EMP_NAME")) { EmpName = ((XmlElement)recnode).GetElementsByTagName("EMP_NAME")[0].InnerText.Trim(); }
                                if (commonCls.HasElement(recnode, "SITE_NAME")) { SiteName = ((XmlElement)recnode).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim(); }
                                if (commonCls.HasElement(recnode, "USER_TYPE")) { UserType = ((XmlElement)recnode).GetElementsByTagName("USER_TYPE")[0].InnerText.Trim(); }
                                if (commonCls.HasElement(recnode, "RIGHTS_STATUS")) { RightsStatus = ((XmlElement)recnode).GetElementsByTagName("RIGHTS_STATUS")[0].InnerText.Trim(); }
                            }
                        }
                        else
                        {
                            webCallStat = -11; return -11;
                        }
                    }
                }
                // Reached only after the reply had at least one Table.
                webCallStat = 0; return 0;
            }
            catch (Exception)
            {
                // Any exception, including the TaskCanceledException raised when the 200-second
                // timeout runs out, gives -99.
                webCallStat = -99; return -99;
            }
        }

        /// <summary>
        /// A new page instance is built on every selection. Clearing the selected item lets the
        /// same entry be picked again, and setting IsPresented to false closes the menu.
        /// </summary>
        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageMenuItem;
            if (item == null)
                return;

            // Activator.CreateInstance needs a public parameterless constructor on the target type
            // and throws otherwise; nothing here catches the exception.
            Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
            IsPresented = false;
            MenuItemsListView.SelectedItem = null;
        }
    }
}
