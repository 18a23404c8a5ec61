/*
 * Lets an employee pick a canteen, pick a food type, load that canteen's menu and add typed
 * quantities to a cart that lives in shared Settings rather than in the page. The constructor
 * starts the canteen fetch. Choosing a canteen loads its food types. Choosing a type records its
 * code, the Find button loads the menu, and the Add button merges quantities into the cart. The
 * three fetch methods share one pattern: build a one-row XML dataset, encrypt it through Commons,
 * wrap it in a SOAP envelope, post it, decrypt the result element and append the parsed Table rows
 * to page lists. They report back only through the shared webCallStat and webResponse fields,
 * which each handler reads right after awaiting its own call.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using TOWNSHIP_APP.Helpers;
using System.Net.Http;
using System.Xml;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using TOWNSHIP_APP.DataModel;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodOrder : ContentPage
    {
        #region "variable&object declaration Region"

        /// <summary>
        /// Menu rows for the current selection. GetFoodMenuAsync appends to it, so callers assign a
        /// new list before each fetch; otherwise rows from earlier fetches would pile up.
        /// </summary>
        List<FoodOrder_Model> foodOrderList;
        /// <summary>
        /// Starts at 0 for each page instance. AddtocartButtonClicked stores its current value in
        /// dictcartitem for each food code that is new to the cart, then adds one.
        /// </summary>
        int Cart_item;
        /// <summary>
        /// Helper that supplies the network check, the service link, the SOAP namespace and action
        /// prefix, encryption and decryption, and the element-presence test used by the parsers.
        /// </summary>
        Commons commonCls = new Commons();

        /// <summary>
        /// Status of the most recent web call, -1 until one finishes. The fetch methods set it to 0
        /// on success, -11 when no records come back, and -99 or -999 on failures. All three
        /// fetches write this one field, so a handler must read it straight after awaiting its own
        /// call.
        /// </summary>
        private Int32 webCallStat = -1;
        /// <summary>
        /// Message matching webCallStat that the handlers show in a toast when a call does not
        /// succeed.
        /// </summary>
        private String webResponse = "";

        /// <summary>
        /// Site codes and names from GetSitesAndCanteens, kept parallel with the canteen lists:
        /// index i in all four lists comes from the same Table row, so the canteen picker's index
        /// also finds the site code.
        /// </summary>
        List<String> township_codelist = new List<string>();
        List<String> township_list = new List<string>();

        /// <summary>
        /// Food-type codes and names for the selected canteen, appended in pairs. The names feed
        /// the picker, and the picker index finds the matching code.
        /// </summary>
        List<String> FoodType_Codelist = new List<string>();
        List<String> FoodType_Namelist = new List<string>();

        /// <summary>
        /// Canteen codes and names; the names are the canteen picker's items, and the codes are
        /// looked up by the picked index.
        /// </summary>
        List<String> canteen_codelist = new List<string>();
        List<String> canteen_list = new List<string>();

        /// <summary>
        /// Site of the chosen canteen. An empty string means nothing has been chosen yet, and
        /// OnFindButton refuses to fetch in that case.
        /// </summary>
        String SiteCode_ = "";
        /// <summary>
        /// CanteenNO_ and FoodType_ hold the current picks. CanteenNO_InCart is the canteen the
        /// cart's items came from. The Food* and FType_* fields are per-row scratch values that the
        /// menu and food-type parsers overwrite for every Table row.
        /// </summary>
        String CanteenNO_ = "",FoodType_ = "",
               CanteenNO_InCart = "", Foodcode_ ="" ,Foodtype_ ="", Foodname_ ="",
               Foodprice_ = "",FType_Code_ ="",FType_Name_ ="";
        /// <summary>
        /// Re-entry guards for the add, open-cart and history handlers. Each is set before the
        /// handler's first await, so a second tap while it runs returns at once.
        /// </summary>
        bool AddFlag, OpenCartFlag,CartHistoryFlag;

        #endregion
        //Intialization
        public FoodOrder()
        {
            // Must run first, because every control used below is created by the XAML load.
            InitializeComponent();
            Title = "Food Order";

            // The menu and the Add button stay hidden until a menu fetch succeeds, so Add can
            // never read a list that has not been bound.
            FoodOrderlistView.IsVisible = false; Addtocart_FO.IsVisible = false;

            FindButton_FO.Clicked += OnFindButton;

            cart_val.IsVisible = false;

            // The handlers are attached before InitSitesAndCanteens fills the canteen picker.
            pic_canteen_FO.SelectedIndexChanged += OnCanteenSelect;
            Pic_Foodtype_FO.SelectedIndexChanged += OnFoodtypSelect;

            // Not awaited, because a constructor cannot await. The page opens with an empty
            // canteen picker, and the picker fills once the request finishes.
            InitSitesAndCanteens();

            // The cart lives in shared Settings, not in this page, so its count and its canteen
            // come back when the page is opened again.
            if (TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList != null)
            {
                // An existing but empty cart hides the count badge and leaves CanteenNO_InCart
                // empty. That is what allows the first canteen pick to keep the cart untouched.
                if (TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Count > 0)
                {
                    cart_val.IsVisible = true; cart_val.Text = TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Count.ToString();
                    // The first entry stands for the whole cart, since every item in it is from
                    // one canteen.
                    CanteenNO_InCart = TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList[0].SelectedFood_CanteenCode;
                }
                else { cart_val.IsVisible = false; }
            }


        }

        #region "Start-region-getting siteCode,CanteenNO,FoodType codes and names intially"

        /// <summary>
        /// Loads the sites and canteens available to the signed-in employee and binds the canteen
        /// names to the picker. Being async void, it catches its own exceptions so that nothing
        /// escapes to the caller.
        /// </summary>
        async void InitSitesAndCanteens()
        {
            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    String Emp_Code = TOWNSHIP_APP.Helpers.Settings.EMPCODE;

                    // A code containing a hyphen is replaced by what commonCls.BforeHyphen returns
                    // for it. The full code is kept when that result is null or empty.
                    if (Emp_Code.Contains("-"))
                    {
                        var name = commonCls.BforeHyphen(Emp_Code, "-");
                        if (name != null && !name.Equals(""))
                        {
                            Emp_Code = name;
                        }
                    }

                    // The spinner is shown only for the duration of the request and is hidden
                    // again before the result is checked.
                    waitCycleFooDorder.IsVisible = true;
                    waitCycleFooDorder.IsRunning = true;
                    // Task.Run with an async lambda returns a task that waits for the whole fetch,
                    // so webCallStat is final when the await resumes. The returned int is ignored,
                    // and the field is read instead.
                    await Task.Run(() => GetSitesAndCanteens(commonCls.GetServiceLink(), Emp_Code, "MOB"));

                    waitCycleFooDorder.IsVisible = false;
                    waitCycleFooDorder.IsRunning = false;
                    // Only success binds the picker. canteen_list provides the display names,
                    // while codes and sites are later looked up by the same index.
                    if (webCallStat == 0)
                    {
                        pic_canteen_FO.ItemsSource = canteen_list;
                    }
                    else if (webCallStat == -11)
                    {
                        // -11 means the service returned no rows for this employee, and a short
                        // toast is enough.
                        XFToast.ShortMessage(webResponse);
                    }
                    else if (webCallStat == -99 || webCallStat == -999)
                    {
                        XFToast.LongMessage(webResponse);
                    }
                }
                else
                {
                    XFToast.ShortMessage(webResponse);
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion "End-region-getting siteCode,CanteenNO,FoodType codes and names intially"

        #region "Start-region-OnFoodtypSelect and OnCanteenSelect"

        /// <summary>
        /// Records the code of the picked food type. Any menu on screen belongs to the previous
        /// type, so it is hidden together with the Add button until Find is pressed again.
        /// </summary>
        void OnFoodtypSelect(Object sender, EventArgs e)
        {
            try
            {

                if (FoodOrderlistView.IsVisible)
                {
                    FoodOrderlistView.IsVisible = false; Addtocart_FO.IsVisible = false;
                }

                var selectedindex = Pic_Foodtype_FO.SelectedIndex;

                // SelectedIndex is -1 when nothing is selected, for example right after
                // OnCanteenSelect replaces the picker's items. FoodType_ then keeps the empty
                // value OnCanteenSelect already set.
                if (selectedindex > -1)
                {
                    FoodType_ = "";
                    // Codes and names were appended in pairs, so the picker index also points at
                    // the right code.
                    FoodType_ = FoodType_Codelist.ElementAt(selectedindex);
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Takes the canteen and its site from the picked index, clears the chosen food type and
        /// reloads the food types for the new canteen. It empties the cart first when the cart
        /// holds items from another canteen.
        /// </summary>
        async void OnCanteenSelect(Object sender, EventArgs e)
        {
            try
            {
                // A menu on screen belongs to the old canteen, so it and the Add button are
                // hidden.
                if (FoodOrderlistView.IsVisible)
                {
                    FoodOrderlistView.IsVisible = false; Addtocart_FO.IsVisible = false;
                }
                var selectedindex = pic_canteen_FO.SelectedIndex;

                if (selectedindex > -1)
                {
                    // Clearing FoodType_ makes Find ask for a food type again until one is picked
                    // from the new canteen's list.
                    CanteenNO_ = ""; SiteCode_ = ""; FoodType_ = "";

                    CanteenNO_ = canteen_codelist.ElementAt(selectedindex);
                    // Same index as the canteen, because the site and canteen lists were filled
                    // from the same rows.
                    SiteCode_ = township_codelist.ElementAt(selectedindex);

                    // The cart holds items from a single canteen. Choosing a different canteen
                    // than the one last added from empties the shared cart and replaces every
                    // per-item dictionary, so no item keeps a price or code from the old canteen.
                    // The first pick leaves the cart alone while the used canteen is still empty,
                    // which it is only when the page opened on an empty cart.
                    if (!CanteenNO_InCart.Equals("") && !CanteenNO_InCart.Equals(CanteenNO_) )
                    {
                        TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Clear();
                        TOWNSHIP_APP.Helpers.Settings.dictQty = new Dictionary<String, int>();
                        TOWNSHIP_APP.Helpers.Settings.dictName = new Dictionary<String, String>();
                        TOWNSHIP_APP.Helpers.Settings.dictPrice = new Dictionary<String, String>();
                        TOWNSHIP_APP.Helpers.Settings.dictTAmount = new Dictionary<String, Int32>();
                        TOWNSHIP_APP.Helpers.Settings.dictCanttencode = new Dictionary<String, String>();
                        TOWNSHIP_APP.Helpers.Settings.dictSitecode = new Dictionary<String, String>();
                        TOWNSHIP_APP.Helpers.Settings.dictcartitem = new Dictionary<String, Int32>();

                        // New list objects are needed because GetFoodTypeAsync only appends.
                        // Reusing the old lists would mix in the previous canteen's types.
                        FoodType_Codelist = new List<string>();
                        FoodType_Namelist = new List<string>();

                        await Task.Run(() => GetFoodTypeAsync(commonCls.GetServiceLink(), CanteenNO_, "MOB"));
                        if (webCallStat == 0)
                        {
                            // The picker gets the new list object only on success. On any other
                            // status no toast is shown, and the picker keeps its previous items.
                            Pic_Foodtype_FO.ItemsSource = FoodType_Namelist;
                        }
                    }
                    else
                    {
                        // Reached on the first pick of an empty cart or when the canteen matches
                        // the cart's. The cart is kept, and only the food types are reloaded.
                        FoodType_Codelist = new List<string>();
                        FoodType_Namelist = new List<string>();

                        await Task.Run(() => GetFoodTypeAsync(commonCls.GetServiceLink(), CanteenNO_, "MOB"));
                        if (webCallStat == 0)
                        {
                            Pic_Foodtype_FO.ItemsSource = FoodType_Namelist;
                        }
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion "End-region-OnFoodtypSelect and OnCanteenSelect"

        #region "Start-region FindFoodMenu (showing fitter list) on List Button Clicked"

        /// <summary>
        /// Fetches the menu for the chosen site, canteen and food type, then shows it with the Add
        /// button. If a choice is missing or the network is down, it shows a toast instead.
        /// </summary>
        async void OnFindButton(Object sender, EventArgs e)
        {

            try
            {
                if (commonCls.IsNetworkAvailable())
                {
                    // GetFoodMenuAsync appends, so a fresh list keeps earlier results out.
                    foodOrderList = new List<FoodOrder_Model>();

                    // All three codes are required. The site is set together with the canteen, so
                    // in practice the check is on the canteen and the food type.
                    if (!SiteCode_.Equals("") && !CanteenNO_.Equals("") && !FoodType_.Equals(""))
                    {
                        await Task.Run(() => GetFoodMenuAsync(commonCls.GetServiceLink(), SiteCode_, CanteenNO_, FoodType_, "MOB"));
                        if (webCallStat == 0)
                        {
                            FoodOrderlistView.IsVisible = true;  Addtocart_FO.IsVisible = true;

                            // The rows are copied into an ObservableCollection that becomes the
                            // page's BindingContext. The list view inherits it, and
                            // AddtocartButtonClicked casts the list view's BindingContext back to
                            // this collection type.
                            ObservableCollection<FoodOrder_Model> reslist = new ObservableCollection<FoodOrder_Model>();
                            FoodOrder_Model[] reslistArray = foodOrderList.ToArray();
                            for (int i = 0; i < foodOrderList.Count; i++)
                            {
                                reslist.Add(reslistArray[i]);
                            }

                            this.BindingContext = reslist;
                        }
                        else if (webCallStat == -11) {
                            XFToast.ShortMessage(webResponse);
                        }
                        else {
                            // Every status other than 0 and -11 gets the longer toast with the
                            // stored message.
                            XFToast.LongMessage(webResponse);
                        }
                    }
                    else
                    {
                        // A missing canteen is reported first. Otherwise a missing food type is
                        // what stopped the fetch.
                        if (CanteenNO_.Equals("")) {
                            XFToast.ShortMessage("Please select Cateen !!");
                        }
                        else {
                            XFToast.ShortMessage("Please select FoodType !!");
                        }
                    }
                }
                else
                {
                    XFToast.ShortMessage("No Internet Connection !!");
                }
            }
            catch (Exception ex) {

            }
        }


        #endregion "End-region FindFoodMenu (showing fitter list) on List Button Clicked"

        #region "Start-region-Dynamic Func call for FoodType fetch with webservice response "

        /// <summary>
        /// Asks the service for the food types of one canteen and appends each returned row's code
        /// and name to FoodType_Codelist and FoodType_Namelist. The outcome is written to
        /// webCallStat and webResponse, which the callers read.
        /// </summary>
        private async Task<Int32> GetFoodTypeAsync(String srvcURL, String canteenNO_, String Callfrm)
        {
            try
            {
                // The request is a one-row XML dataset. It is encrypted as a whole and sent as the
                // DATA element of the SOAP body.
                String Input = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                Input += "<NewDataSet>";
                Input += "<Table>";
                Input += "<CANTEEN_NO>"; Input += canteenNO_; Input += "</CANTEEN_NO>";
                Input += "<CALL_FROM>"; Input += Callfrm; Input += "</CALL_FROM>";
                Input += "</Table>";
                Input += "</NewDataSet>";

                // The operation element name must match both the SOAPAction header and the result
                // element read below, here FIND_CANTEEN_FOOD_TYPE_MOBILE. DEVICE_ID is sent empty.
                String srvcData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\""+commonCls.GetNamespace()+"\">" +
                          "<soapenv:Header/>" +
                          "<soapenv:Body>" +
                          "<tem:FIND_CANTEEN_FOOD_TYPE_MOBILE> " +
                          "<tem:DATA>" + commonCls.EncryptString(Input) + "</tem:DATA>" +
                          "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                          "</tem:FIND_CANTEEN_FOOD_TYPE_MOBILE>" +
                          "</soapenv:Body>" +
                          "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // The outer loop adds 1 to timeOut on each of its maxTimeout passes, while the
                    // inner while only counts minTimeout up to 31 and never touches timeOut. The
                    // result is timeOut = 200, a 200-second timeout.
                    Int32 loop; Int32 minTimeout = 00, maxTimeout = 200, timeOut = 0;
                    for (loop = 1; loop <= maxTimeout; loop++)
                    {
                        minTimeout = 0;
                        while (minTimeout <= 30) { minTimeout = minTimeout + 1; } timeOut += 1;
                    }

                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    // The header value is quoted and made of the Commons action prefix followed by
                    // the operation name.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction()  + "FIND_CANTEEN_FOOD_TYPE_MOBILE" + "\"");
                    var contentData = new StringContent(srvcData, Encoding.UTF8, "text/xml");

                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, contentData))
                    {
                        // The body is read whatever the HTTP status is; only its contents decide
                        // the outcome.
                        var DataVal = await responseData.Content.ReadAsStringAsync();
                       

                        String outData = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(DataVal)))
                            {
                                // Moves to the result element and takes its inner text, which is
                                // the encrypted reply. Decrypting it gives another NewDataSet
                                // document.
                                reader.ReadToFollowing("FIND_CANTEEN_FOOD_TYPE_MOBILEResult");
                                var EncryptedOutput = reader.ReadInnerXml();
                                outData = commonCls.DecryptString(EncryptedOutput);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only a failure whose message contains this text returns here. Any
                            // other failure while reading or decrypting leaves outData empty, so
                            // it falls into the no-record branch with -11.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            }
                        }

                        // An empty reply and an empty dataset element are both treated as no
                        // records rather than as errors.
                        if (outData != null && !outData.Equals("") && !outData.Equals("<NewDataSet />"))
                        {
                           
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.Load(XmlReader.Create(new StringReader(outData)));

                            XmlNodeList NewDataSetlst = xdoc.GetElementsByTagName("NewDataSet");

                            if (NewDataSetlst.Count > 0)
                            {
                                foreach (XmlNode xnode in NewDataSetlst)
                                {
                                    // Each Table element is one food type. A row missing either
                                    // element gets an empty string, so the two lists always grow
                                    // together and keep their indices aligned.
                                    XmlNodeList nodeList = ((XmlElement)xnode).GetElementsByTagName("Table");
                                    if (nodeList.Count >= 0)
                                    {
                                        foreach (XmlNode chnode in nodeList)
                                        {
                                            if (commonCls.HasElement(chnode, "TYPE_CODE"))
                                            {
                                                FType_Code_ = ((XmlElement)chnode).GetElementsByTagName("TYPE_CODE")[0].InnerText.Trim();
                                            }
                                            else { FType_Code_ = ""; }

                                            if (commonCls.HasElement(chnode, "TYPE_NAME"))
                                            {
                                                FType_Name_ = ((XmlElement)chnode).GetElementsByTagName("TYPE_NAME")[0].InnerText.Trim();
                                            }
                                            else { FType_Name_ = ""; }

                                            FoodType_Codelist.Add(FType_Code_);
                                            FoodType_Namelist.Add(FType_Name_);
                                        }
                                    }
                                    else
                                    {
                                        webResponse = "Invalid format of response from Server.";
                                        webCallStat = -99;
                                        return -99;
                                    }
                                }
                            }
                            else
                            {
                                webResponse = "Invalid format of response from Server.";
                                webCallStat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webResponse = "No Record Found.Pls Try again!!";
                            webCallStat = -11;
                            return -11;
                        }
                    }
                }
                // Reached only when no branch above returned, that is, after every Table row has
                // been appended.
                webCallStat = 0;
                return 0;
            }
            catch (Exception ex)
            {
                webCallStat = -999;
                return 999;
            }
        }
        #endregion "End-region-Dynamic Func call for FoodType fetch with webservice response "

        #region "Start-region-Dynamic Func call for FoodMenu fetch with webservice response "

        /// <summary>
        /// Asks the service for the menu of one site, canteen and food type and appends one
        /// FoodOrder_Model per returned row to foodOrderList, which the caller must have created.
        /// Any exception's message is kept in webResponse for the caller's toast.
        /// </summary>
        private async Task<Int32> GetFoodMenuAsync(String srvcURL,String siteCode_, String canteenNO_,String foodtype, String Callfrm)
        {
            try
            {
                // Same request shape as the food-type call, with the site, canteen and food type
                // in one Table row.
                String Input = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                Input += "<NewDataSet>";
                Input += "<Table>";
                Input += "<SITE_CODE>"; Input += siteCode_; Input += "</SITE_CODE>";
                Input += "<CANTEEN_NO>"; Input += canteenNO_; Input += "</CANTEEN_NO>";
                Input += "<FOOD_TYPE>"; Input += foodtype; Input += "</FOOD_TYPE>";
                Input += "<CALL_FROM>"; Input += Callfrm; Input += "</CALL_FROM>";
                Input += "</Table>";
                Input += "</NewDataSet>";

                String srvcData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                          "<soapenv:Header/>" +
                          "<soapenv:Body>" +
                          "<tem:FOOD_MENU_MOBILE>" +
                          "<tem:DATA>" + commonCls.EncryptString(Input) + "</tem:DATA>" +
                          "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                          "</tem:FOOD_MENU_MOBILE>" +
                          "</soapenv:Body>" +
                          "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // Same counting as in GetFoodTypeAsync: 200 passes give a 200-second timeout.
                    Int32 loop; Int32 minTimeout = 00, maxTimeout = 200, timeOut = 0;
                    for (loop = 1; loop <= maxTimeout; loop++)
                    {
                        minTimeout = 0;
                        while (minTimeout <= 30) { minTimeout = minTimeout + 1; } timeOut += 1;
                    }

                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FOOD_MENU_MOBILE" + "\"");
                    var contentData = new StringContent(srvcData, Encoding.UTF8, "text/xml");

                    // The reply is decoded as in GetFoodTypeAsync, but the result element is
                    // FOOD_MENU_MOBILEResult.
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, contentData))
                    {


                        var DataVal = await responseData.Content.ReadAsStringAsync();

                        String outData = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(DataVal)))
                            {
                                reader.ReadToFollowing("FOOD_MENU_MOBILEResult");
                                var EncryptedOutput = reader.ReadInnerXml();
                                outData = commonCls.DecryptString(EncryptedOutput);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            }
                        }

                        if (outData != null && !outData.Equals("") && !outData.Equals("<NewDataSet />"))
                        {

                            XmlDocument xdoc = new XmlDocument();
                            xdoc.Load(XmlReader.Create(new StringReader(outData)));

                            XmlNodeList NewDataSetlst = xdoc.GetElementsByTagName("NewDataSet");

                            if (NewDataSetlst.Count > 0)
                            {
                                foreach (XmlNode xnode in NewDataSetlst)
                                {
                                    XmlNodeList nodeList = ((XmlElement)xnode).GetElementsByTagName("Table");
                                    // Here, unlike the food-type and canteen parsers, a dataset
                                    // that has no Table rows is reported as an invalid format with
                                    // -99.
                                    if (nodeList.Count > 0)
                                    {
                                        foreach (XmlNode chnode in nodeList)
                                        {
                                            // Every field of the row passes through the page-level
                                            // scratch fields. A missing element becomes an empty
                                            // string rather than keeping the previous row's value.
                                            if (commonCls.HasElement(chnode, "FoodCode"))
                                            {
                                                Foodcode_ = ((XmlElement)chnode).GetElementsByTagName("FoodCode")[0].InnerText.Trim();
                                            }
                                            else { Foodcode_ = ""; }

                                            if (commonCls.HasElement(chnode, "FoodType"))
                                            {
                                                Foodtype_ = ((XmlElement)chnode).GetElementsByTagName("FoodType")[0].InnerText.Trim();
                                            }
                                            else { Foodtype_ = ""; }

                                            if (commonCls.HasElement(chnode, "FoodName"))
                                            {
                                                Foodname_ = ((XmlElement)chnode).GetElementsByTagName("FoodName")[0].InnerText.Trim();
                                            }
                                            else { Foodname_ = ""; }

                                            if (commonCls.HasElement(chnode, "FoodPrice"))
                                            {
                                                Foodprice_ = ((XmlElement)chnode).GetElementsByTagName("FoodPrice")[0].InnerText.Trim();
                                            }
                                            else { Foodprice_ = ""; }
                                         
                                            // Food_Qty is not set from the reply, so each row
                                            // starts with whatever quantity the model defaults to
                                            // until the user types one.
                                            foodOrderList.Add(new FoodOrder_Model { Food_Code = Foodcode_, Food_Type = Foodtype_, Food_Name = Foodname_, Food_Price = Foodprice_ });
                                        }
                                    }
                                    else
                                    {
                                        webResponse = "Invalid format of response from Server.";
                                        webCallStat = -99;
                                        return -99;
                                    }
                                }
                            }
                            else
                            {
                                webResponse = "Invalid format of response from Server.";
                                webCallStat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webResponse = "No Record Found.Pls Try again!!";
                            webCallStat = -11;
                            return -11;
                        }
                    }
                }
                webCallStat = 0;
                return 0;
            }
            catch (Exception ex)
            {
                webResponse = ex.Message;
                webCallStat = -999;
                return -999;
            }
        }
        #endregion "End-region-Dynamic Func call for FoodMenu fetch with webservice response "

        #region "Start-region-Dynamic Func call for Township and canteen codes,names  fetch with webservice response "

        /// <summary>
        /// Asks the service for the sites and canteens open to one employee and appends each row to
        /// the four parallel site and canteen lists. It also reports through webCallStat and
        /// webResponse, replacing the message of a cancelled request with a readable one.
        /// </summary>
        private async Task<Int32> GetSitesAndCanteens(String srvcURL, String argEMPCode, String Callfrm)
        {
            try
            {
                String Input = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                Input += "<NewDataSet>";
                Input += "<Table>";
                Input += "<EMP_CODE>"; Input += argEMPCode; Input += "</EMP_CODE>";
                Input += "<CALL_FROM>"; Input += Callfrm; Input += "</CALL_FROM>";
                Input += "</Table>";
                Input += "</NewDataSet>";

                String srvcData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                          "<soapenv:Header/>" +
                          "<soapenv:Body>" +
                          "<tem:FIND_CANTEEN_MOBILE>" +
                          "<tem:DATA>" + commonCls.EncryptString(Input) + "</tem:DATA>" +
                          "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" +
                          "</tem:FIND_CANTEEN_MOBILE>" +
                          "</soapenv:Body>" +
                          "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // With maxTimeout set to 100, the counting loop below gives a 100-second
                    // timeout, half that of the other two calls.
                    Int32 loop; Int32 minTimeout = 00, maxTimeout = 100, timeOut = 0;
                    for (loop = 1; loop <= maxTimeout; loop++)
                    {
                        minTimeout = 0;
                        while (minTimeout <= 30) { minTimeout = minTimeout + 1; } timeOut += 1;
                    }

                    client.Timeout = TimeSpan.FromSeconds(timeOut);

                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction()  + "FIND_CANTEEN_MOBILE" + "\"");
                    var contentData = new StringContent(srvcData, Encoding.UTF8, "text/xml");

                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, contentData))
                    {
                        var DataVal = await responseData.Content.ReadAsStringAsync();
                       

                        String outData = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(DataVal)))
                            {
                                reader.ReadToFollowing("FIND_CANTEEN_MOBILEResult");
                                var EncryptedOutput = reader.ReadInnerXml();
                                outData = commonCls.DecryptString(EncryptedOutput);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webResponse = "Server was not connected!!";
                                webCallStat = -99;
                                return -99;
                            }
                        }

                        if (outData != null && !outData.Equals("") && !outData.Equals("<NewDataSet />"))
                        {
                           
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.Load(XmlReader.Create(new StringReader(outData)));

                            XmlNodeList NewDataSetlst = xdoc.GetElementsByTagName("NewDataSet");

                            if (NewDataSetlst.Count > 0)
                            {
                                foreach (XmlNode xnode in NewDataSetlst)
                                {
                                    XmlNodeList nodeList = ((XmlElement)xnode).GetElementsByTagName("Table");
                                    if (nodeList.Count >= 0)
                                    {
                                        
                                        foreach (XmlNode chnode in nodeList)
                                        {
                                            // The locals are reset for every row, so a missing
                                            // element yields an empty string instead of the
                                            // previous row's value.
                                            String Sitecode = "", Sitename = "", canteennumber = "", canteenname = ""; ;
                                            if (commonCls.HasElement(chnode, "SITE_CODE"))
                                            {
                                                Sitecode = ((XmlElement)chnode).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
                                            }
                                            else { Sitecode = ""; }

                                            if (commonCls.HasElement(chnode, "SITE_NAME"))
                                            {
                                                Sitename = ((XmlElement)chnode).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
                                            }
                                            else { Sitename = ""; }

                                            if (commonCls.HasElement(chnode, "CANTEEN_NO"))
                                            {
                                                canteennumber = ((XmlElement)chnode).GetElementsByTagName("CANTEEN_NO")[0].InnerText.Trim();
                                            }
                                            else { canteennumber = ""; }

                                            if (commonCls.HasElement(chnode, "CANTEEN_NAME"))
                                            {
                                                canteenname = ((XmlElement)chnode).GetElementsByTagName("CANTEEN_NAME")[0].InnerText.Trim();
                                            }
                                            else { canteenname = ""; }

                                            // All four lists get an entry for every row, even a
                                            // partly empty one, so the picker index lines up with
                                            // the codes.
                                            township_codelist.Add(Sitecode);
                                            township_list.Add(Sitename);
                                            canteen_codelist.Add(canteennumber);
                                            canteen_list.Add(canteenname);
                                        }
                                    }
                                    else
                                    {
                                        webResponse = "Invalid format of response from Server.";
                                        webCallStat = -999;
                                        return -999;
                                    }
                                }
                            }
                            else
                            {
                                webResponse = "Invalid format of response from Server.";
                                webCallStat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            webResponse = "No Record Found.Pls Try again!!";
                            webCallStat = -11;
                            return -11;
                        }
                    }
                }
                webCallStat = 0;
                return 0;
            }
            catch (TaskCanceledException ex)
            {
                webResponse = ex.Message;
                if (webResponse.Contains("canceled"))
                { webResponse = "Not Connect with Server!!"; }
                webCallStat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                webResponse = ex.Message;
                webCallStat = -999;
                return -999;
            }
        }
        #endregion "End-region-Dynamic Func call for Township and canteen codes,names  fetch with webservice response "


        #region "Start-region-Addtocart"

        /// <summary>
        /// Adds every menu row with a positive quantity to the cart. The cart is a set of Settings
        /// dictionaries keyed by food code, and SelectedfoodOrderList is rebuilt from them
        /// afterwards. The menu is then fetched again so the typed quantities are cleared, and the
        /// cart badge is refreshed.
        /// </summary>
        async void AddtocartButtonClicked(Object sender, EventArgs e)
        {
            // AddFlag is set before the first await, and each exit path below clears it, including
            // the catch.
            if (AddFlag)
            {
                return;
            }
            try
            {
                
                AddFlag = true;

                if (commonCls.IsNetworkAvailable())
                {
                   
                    // The Add button is only visible after a successful fetch has bound this
                    // collection. The rows carry whatever quantities the user typed into the list.
                    FoodOrder_Model[] selectLIst = ((ObservableCollection<FoodOrder_Model>)FoodOrderlistView.BindingContext).ToArray();

                    // Every quantity and the price of each row being added are converted before
                    // the cart is touched. Text that is not a whole number throws here and ends up
                    // in the catch below, which clears the busy flag, so no row is stored twice.
                    foreach (FoodOrder_Model item in selectLIst)
                    {
                        if (Convert.ToInt32(item.Food_Qty) > 0) Convert.ToInt32(item.Food_Price);
                    }

                    int selectedItems = 0;
                    for (int i = 0; i < selectLIst.Length; i++)
                    {
                        FoodOrder_Model item = selectLIst[i];
                        // A blank quantity becomes 0 through Convert.ToInt32, so untouched rows
                        // are skipped.
                        int qty = Convert.ToInt32(item.Food_Qty);
                        if (qty > 0)
                        {
                            // The spinner is switched on only when some row has a positive
                            // quantity. It is switched off after the refetch or in the catch.
                            waitCycleFooDorder.IsVisible = true; waitCycleFooDorder.IsRunning = true;

                            selectedItems++;
                            String foodcode = item.Food_Code;
                            String foodname = item.Food_Name;
                            String foodprice = item.Food_Price;
                            // The line amount is whole units only. For example, a quantity of 3 at
                            // a price of "25" gives 75. A price with decimals was refused above.
                            int amt = qty * (Convert.ToInt32(foodprice));

                            // A food code already in the cart gets its quantity and amount added
                            // to. For example, 2 already held and 3 added at a price of "25" gives
                            // a quantity of 5 and an amount of 50 + 75 = 125. The name, price,
                            // canteen and site stay as they were first stored.
                            if (TOWNSHIP_APP.Helpers.Settings.dictQty.ContainsKey(foodcode))
                            {
                                int q = TOWNSHIP_APP.Helpers.Settings.dictQty[foodcode];
                                TOWNSHIP_APP.Helpers.Settings.dictQty[foodcode] = q + qty;
                                q = TOWNSHIP_APP.Helpers.Settings.dictTAmount[foodcode];
                                TOWNSHIP_APP.Helpers.Settings.dictTAmount[foodcode] = q + amt;
                            }
                            else
                            {
                           
                                // A new food code gets an entry in all seven dictionaries
                                // together, so the rebuild below finds every key in each one.
                                TOWNSHIP_APP.Helpers.Settings.dictQty.Add(foodcode, qty);
                                TOWNSHIP_APP.Helpers.Settings.dictName.Add(foodcode, foodname);
                                TOWNSHIP_APP.Helpers.Settings.dictPrice.Add(foodcode, foodprice);
                                TOWNSHIP_APP.Helpers.Settings.dictTAmount.Add(foodcode, amt);

                                TOWNSHIP_APP.Helpers.Settings.dictCanttencode.Add(foodcode, CanteenNO_);
                                TOWNSHIP_APP.Helpers.Settings.dictSitecode.Add(foodcode, SiteCode_);

                                TOWNSHIP_APP.Helpers.Settings.dictcartitem.Add(foodcode, Cart_item++);
                                // Recording the canteen here makes a later pick of a different
                                // canteen empty the cart.
                                CanteenNO_InCart = CanteenNO_;
                            }
                        }
                    }

                    // The list is rebuilt from the dictionaries, giving one entry per food code
                    // with its summed quantity and amount. This happens even when nothing was
                    // selected.
                    TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Clear();

                    for (int i = 0; i < (TOWNSHIP_APP.Helpers.Settings.dictQty.Keys).Count; i++)
                    {
                        var key = (TOWNSHIP_APP.Helpers.Settings.dictQty.Keys).ToArray()[i];
                        TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Add(
                        new SelectedFoodOrder_Model
                        {
                            SelectedFood_Code = key,
                            SelectedFood_Name = TOWNSHIP_APP.Helpers.Settings.dictName[key],
                            SelectedFood_Price = TOWNSHIP_APP.Helpers.Settings.dictPrice[key],
                            SelectedFood_Qty = (TOWNSHIP_APP.Helpers.Settings.dictQty[key]).ToString(),
                            SelectedFood_Amount = (TOWNSHIP_APP.Helpers.Settings.dictTAmount[key]).ToString(),
                            SelectedFood_CanteenCode = TOWNSHIP_APP.Helpers.Settings.dictCanttencode[key],
                            SelectedFood_TownshipCode = TOWNSHIP_APP.Helpers.Settings.dictSitecode[key],
                        }
                        );
                    }

                    // Fetching the menu again replaces every row with a fresh model, which clears
                    // the quantities just added.
                    if (selectedItems > 0)
                    {
                        foodOrderList = new List<FoodOrder_Model>();
                        await Task.Run(() => GetFoodMenuAsync(commonCls.GetServiceLink(), SiteCode_, CanteenNO_, FoodType_, "MOB"));

                        if (webCallStat == 0)
                        {
                            FoodOrderlistView.IsVisible = true; Addtocart_FO.IsVisible = true;

                            ObservableCollection<FoodOrder_Model> reslist = new ObservableCollection<FoodOrder_Model>();
                            FoodOrder_Model[] reslistArray = foodOrderList.ToArray();
                            for (int i = 0; i < foodOrderList.Count; i++)
                            {
                                reslist.Add(reslistArray[i]);
                            }

                            this.BindingContext = reslist;

                            TOWNSHIP_APP.Helpers.XFToast.ShortMessage("Your item added in cart.");
                        }
                        else
                        {
                            // The items are in the cart, but the menu still shows the quantities
                            // typed, so it is hidden until List is pressed again rather than let a
                            // second press add them twice.
                            FoodOrderlistView.IsVisible = false; Addtocart_FO.IsVisible = false;
                            XFToast.LongMessage(webResponse);
                        }
                        // The badge counts distinct food codes in the cart, not the total
                        // quantity.
                        cart_val.IsVisible = true;
                        cart_val.Text = TOWNSHIP_APP.Helpers.Settings.SelectedfoodOrderList.Count.ToString();
                        AddFlag = false;
                        waitCycleFooDorder.IsVisible = false; waitCycleFooDorder.IsRunning = false;

                    }
                    else
                    {
                        // No row had a positive quantity, so the cart dictionaries were not
                        // changed.
                        TOWNSHIP_APP.Helpers.XFToast.ShortMessage("Pls Select Any items.");
                        AddFlag = false;
                    }
                }
                else
                {
                    XFToast.LongMessage("No Internet Connection!!");
                    AddFlag = false;
                }
            }
            catch (Exception ex)
            {
                webResponse = ex.Message;
                waitCycleFooDorder.IsVisible = false; waitCycleFooDorder.IsRunning = false;
                AddFlag = false;
            }
        }
        #endregion "End-region-Addtocart"

        #region "Start-region-Open cart"
        /// <summary>
        /// Hides the cart badge and opens the cart page. OpenCartFlag blocks a second push while
        /// the first navigation is still running.
        /// </summary>
        async void OpencartButtonClicked(Object sender, EventArgs e)
        {
            if (OpenCartFlag)
            {
                return;
            }
            try
            {
                OpenCartFlag = true;
                cart_val.IsVisible = false;
                // PushAsync finishes once the new page is shown, not when it is closed, so the
                // flag is cleared as soon as the cart page appears.
                await Navigation.PushAsync(new DataModel.OpenCartDetails());
                OpenCartFlag = false;
            }
            catch (Exception ex)
            {

            }
        }
        #endregion "End-region-Open cart"

        #region "Start-region-OpenHistory cart"
        /// <summary>
        /// Opens the order history page, with CartHistoryFlag blocking a second push while the
        /// first is in progress.
        /// </summary>
        async void OpenHistorycartBtnClicked(Object sender, EventArgs e)
        {
            if (CartHistoryFlag)
            {
                return;
            }
            try
            {
                CartHistoryFlag = true;
                await Navigation.PushAsync(new OpenCartHistory());
                CartHistoryFlag = false;
            }
            catch (Exception ex)
            {

            }
        }
        #endregion "End-region-OpenHistory cart"



        /// <summary>
        /// Empty handler, so tapping a menu row has no effect.
        /// </summary>
        void MyItem_FoodTapped(Object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Empty handler, so toggling the switch has no effect.
        /// </summary>
        void SwitchToggled_FO(object sender, ToggledEventArgs e)
        {

        }
    }

}
