/*
 * Shows the shared food cart held in Helpers.Settings.SelectedfoodOrderList, lets the user delete
 * rows and submits the cart as a SOAP order. The constructor and OnDelImageTapped both rebuild
 * seven parallel F_ lists and the Total_amout sum from that order list, then bind a fresh
 * collection to the page. PlaceOrederButtonClicked reads those lists by the order list's index, so
 * they must be rebuilt after every change to the cart. The order becomes a NewDataSet XML string
 * posted on a worker task by CallPlaceOreder, which reports back through the WebStatCall and
 * WebResponse fields that the click handler branches on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Xml;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using TOWNSHIP_APP.Helpers;



namespace TOWNSHIP_APP.DataModel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenCartDetails : ContentPage
    {
        /// <summary>
        /// Parallel lists: index i in each list describes row i of SelectedfoodOrderList as it was
        /// at the last rebuild, and the order XML pairs them up by that index.
        /// </summary>
        List<string> F_Code = new List<string>();
        List<string> F_Name = new List<string>();
        List<string> F_Price = new List<string>();
        List<string> F_Qty = new List<string>();
        List<string> F_Tamt = new List<string>();
        List<string> F_Twnshipcode = new List<string>();
        List<string> F_Canteencode = new List<string>();
        /// <summary>
        /// Integer sum of every row's SelectedFood_Amount, shown as the subtotal and sent as
        /// BILL_AMOUNT; for example, rows with amounts "40" and "60" give 100.
        /// </summary>
        int Total_amout;

        Helpers.Commons commonCls = new Helpers.Commons();
        string Emp_code = "";
        /// <summary>
        /// Set while an order request is in flight so that repeated taps on the order button return
        /// early; every handled outcome resets it.
        /// </summary>
        bool orderflag;
        /// <summary>
        /// Result code written by CallPlaceOreder: 0 means success, -11 an empty reply, -99 a reply
        /// other than success or a cancelled read, and -999 any other failure. The -1 start value
        /// is matched by no branch, and the field is not reset before each call.
        /// </summary>
        int WebStatCall = -1;
        /// <summary>
        /// Message paired with WebStatCall and shown as a toast once the request finishes.
        /// </summary>
        string WebResponse = "";
        
        public OpenCartDetails()
        {
            InitializeComponent();

            this.Title = "Your Food Cart";

            OpenCartlistView.IsVisible = false;
            Lbl_subtotal.IsVisible = false;

            // With an empty cart the list stays hidden and only the empty-cart toast appears, so
            // the F_ lists stay empty and Total_amout stays 0.
            if (Helpers.Settings.SelectedfoodOrderList.Count != 0)
            {
                Emp_code = Helpers.Settings.EMPCODE;

                // Emp_code is replaced only when the BforeHyphen result is non-null and non-empty;
                // otherwise the full settings value is sent as EMP_CODE.
                if (Emp_code.Contains("-"))
                {
                    string emp_code_tmp = commonCls.BforeHyphen(Emp_code, "-");
                    if (emp_code_tmp != null && !emp_code_tmp.Equals(""))
                    {
                        Emp_code = emp_code_tmp;
                    }
                }

                OpenCartlistView.IsVisible = true;
                var OpenCartDetails = new ObservableCollection<SelectedFoodOrder_Model>();

                // The array snapshot supplies the same model instances that the loop indexes
                // through ElementAt, so bound rows and F_ entries line up one to one.
                SelectedFoodOrder_Model[] SelectedFood = Helpers.Settings.SelectedfoodOrderList.ToArray();

                for (int i = 0; i < (Helpers.Settings.SelectedfoodOrderList.Count); i++)
                {
                    // Convert.ToInt32 throws on an amount string that is not an integer, and
                    // nothing in the constructor catches that.
                    Total_amout += Convert.ToInt32(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Amount);
                    F_Code.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Code);
                    F_Name.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Name);
                    F_Price.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Price);
                    F_Qty.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Qty);
                    F_Tamt.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Amount);
                    F_Twnshipcode.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_TownshipCode);
                    F_Canteencode.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_CanteenCode);

                    OpenCartDetails.Add(SelectedFood[i]);
                }
                // The page itself takes the collection as its binding context, so the list view
                // and each row's delete image get their data through it.
                this.BindingContext = OpenCartDetails;


                Edt_Remarks.IsVisible = true;
                Lbl_subtotal.IsVisible = true;
                this.Lbl_subtotal_OC.IsVisible = true;
                this.Lbl_subtotal_OC.Text = Total_amout.ToString();
            }
            else
            {
                Edt_Remarks.IsVisible = false;
                Lbl_subtotal.IsVisible = false;
                this.Lbl_subtotal_OC.IsVisible = false;
                XFToast.ShortMessage("Your Cart is Empty !");
            }
        }



        public void OnDelImageTapped(object sender, EventArgs e)
        {
            try
            {
                // The tapped image's binding context is the row's model, so this deletes the exact
                // instance that is shown.
                var del_element = (sender as Image).BindingContext as SelectedFoodOrder_Model;
                string SelectedFood_code_tmp = del_element.SelectedFood_Code;
                string SelectedFood_qty_tmp = del_element.SelectedFood_Qty;
                string SelectedFood_amount_tmp = del_element.SelectedFood_Amount;

                // The row's quantity and amount are taken off the running per-food totals. For
                // example, dictQty of 3 minus a row quantity of 2 leaves 1 and the code stays; a
                // row quantity of 3 leaves 0 and the code is removed below. dictTAmount is read
                // under the same key without its own check.
                if (Helpers.Settings.dictQty.ContainsKey(SelectedFood_code_tmp))
                {
                    int temp = Helpers.Settings.dictQty[SelectedFood_code_tmp];
                    Helpers.Settings.dictQty[SelectedFood_code_tmp] = temp - Convert.ToInt32(SelectedFood_qty_tmp);

                    temp = Helpers.Settings.dictTAmount[SelectedFood_code_tmp];
                    Helpers.Settings.dictTAmount[SelectedFood_code_tmp] = temp - Convert.ToInt32(SelectedFood_amount_tmp);
                }
                
                // Only when the remaining quantity reaches exactly 0 is the food code dropped from
                // every shared dictionary.
                if (Helpers.Settings.dictQty.ContainsKey(SelectedFood_code_tmp) && Helpers.Settings.dictQty[SelectedFood_code_tmp] == 0)
                {
                    Helpers.Settings.dictQty.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictName.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictPrice.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictTAmount.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictCanttencode.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictSitecode.Remove(SelectedFood_code_tmp);
                    Helpers.Settings.dictcartitem.Remove(SelectedFood_code_tmp);
                }
                // The F_ lists are emptied before the rebuild below, so they keep one entry per
                // remaining row at the same index as the order list.
                F_Code = new List<string>();
                F_Name = new List<string>();
                F_Price = new List<string>();
                F_Qty = new List<string>();
                F_Tamt = new List<string>();
                F_Twnshipcode = new List<string>();
                F_Canteencode = new List<string>();

                // Removing the row from the shared list before the rebuild keeps the F_ lists and
                // the subtotal in step with the remaining rows.
                Helpers.Settings.SelectedfoodOrderList.Remove(del_element);
                OpenCartlistView.IsVisible = false;
                

                // The subtotal is summed again from scratch rather than reduced by the deleted
                // amount.
                this.Total_amout = 0;


                var OpenCartDetails = new ObservableCollection<SelectedFoodOrder_Model>();

                SelectedFoodOrder_Model[] SelectedFood = Helpers.Settings.SelectedfoodOrderList.ToArray();

                for (int i = 0; i < (Helpers.Settings.SelectedfoodOrderList.Count); i++)
                {
                    this.Total_amout += Convert.ToInt32(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Amount);
                    F_Code.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Code);
                    F_Name.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Name);
                    F_Price.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Price);
                    F_Qty.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Qty);
                    F_Tamt.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_Amount);
                    F_Twnshipcode.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_TownshipCode);
                    F_Canteencode.Add(Helpers.Settings.SelectedfoodOrderList.ElementAt(i).SelectedFood_CanteenCode);

                    OpenCartDetails.Add(SelectedFood[i]);
                }
                BindingContext = OpenCartDetails;
                OpenCartlistView.IsVisible = true;
                
                Edt_Remarks.IsVisible = true;
                Lbl_subtotal.IsVisible = true;
                this.Lbl_subtotal_OC.IsVisible = true;
                this.Lbl_subtotal_OC.Text = Total_amout.ToString();


                // After deleting the last row the rebuild produces an empty list, so the remarks
                // box and subtotal are hidden again.
                if (Helpers.Settings.SelectedfoodOrderList.Count == 0)
                {
                    Edt_Remarks.IsVisible = false;
                    Lbl_subtotal.IsVisible = false;
                    this.Lbl_subtotal_OC.IsVisible = false;
                    XFToast.ShortMessage("Your Cart is Empty !");
                }
            }
            catch (Exception ex)
            {
            }
        }




        public async void PlaceOrederButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // A second tap while a request is running returns here, before any XML is built or
                // sent.
                if (orderflag)
                    return;

                if (Helpers.Settings.SelectedfoodOrderList.Count != 0)
                {
                    orderflag = true;

                    waitCycleOpencart.IsVisible = true;
                    waitCycleOpencart.IsEnabled = true;
                    waitCycleOpencart.IsRunning = true;

                    lbl_wait.IsVisible = true;

                    string remarks_value = "";
                    if (Edt_Remarks.Text != null)
                    {
                        // SecurityElement.Escape replaces the XML special characters with
                        // entities, so the free-text remarks cannot break the document built
                        // below; the same remarks text is repeated in every row.
                        remarks_value = System.Security.SecurityElement.Escape(Edt_Remarks.Text);
                    }


                    string xmlStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                    xmlStr += "<NewDataSet>";
                    // Builds one Table element per cart row. Only the remarks and the food name
                    // are escaped; the codes, price, quantity and amounts are inserted as stored.
                    for (int i = 0; i < (Helpers.Settings.SelectedfoodOrderList.Count); i++)
                    {
                        xmlStr += "<Table>";
                        xmlStr += "<EMP_CODE>";
                        xmlStr += Emp_code;
                        xmlStr += "</EMP_CODE>";
                        xmlStr += "<CANTEEN_NO>";
                        xmlStr += F_Canteencode.ElementAt(i);
                        xmlStr += "</CANTEEN_NO>";
                        xmlStr += "<SITE_CODE>";
                        xmlStr += F_Twnshipcode.ElementAt(i);
                        xmlStr += "</SITE_CODE>";
                        xmlStr += "<FOOD_CODE>";
                        xmlStr += F_Code.ElementAt(i);
                        xmlStr += "</FOOD_CODE>";
                        xmlStr += "<FOODNAME>";
                        xmlStr += System.Security.SecurityElement.Escape(F_Name.ElementAt(i));
                        xmlStr += "</FOODNAME>";
                        xmlStr += "<FOOD_PRICE>";
                        xmlStr += F_Price.ElementAt(i);
                        xmlStr += "</FOOD_PRICE>";
                        xmlStr += "<FOOD_REMARKS>";
                        xmlStr += remarks_value;
                        xmlStr += "</FOOD_REMARKS>";
                        xmlStr += "<FOOD_COUNT>";
                        xmlStr += F_Qty.ElementAt(i);
                        xmlStr += "</FOOD_COUNT>";
                        xmlStr += "<FOOD_AMOUNT>";
                        xmlStr += F_Tamt.ElementAt(i);
                        xmlStr += "</FOOD_AMOUNT>";
                        xmlStr += "<BILL_AMOUNT>";
                        // The whole cart total is repeated in each row rather than a per-row
                        // value.
                        xmlStr += (Total_amout.ToString());
                        xmlStr += "</BILL_AMOUNT>";
                        xmlStr += "<CALL_FROM>";
                        xmlStr += "MOB";
                        xmlStr += "</CALL_FROM>";
                        xmlStr += "</Table>";
                    }
                    xmlStr += "</NewDataSet>";
                    
                    // Task.Run unwraps the async lambda, so the await lasts until CallPlaceOreder
                    // has set WebStatCall and WebResponse; the branches below read those fields
                    // rather than the returned value.
                    await Task.Run(() => CallPlaceOreder(commonCls.GetServiceLink(), xmlStr));

                    // Only a success clears the cart, since placing the order empties the shared
                    // list and gives every Settings dictionary a new empty instance.
                    if (WebStatCall == 0)
                    {
                        orderflag = false;

                        waitCycleOpencart.IsVisible = false;
                        waitCycleOpencart.IsEnabled = false;
                        waitCycleOpencart.IsRunning = false;

                        lbl_wait.IsVisible = false;

                        XFToast.ShortMessage(WebResponse);

                        OpenCartlistView.IsVisible = false;
                        Lbl_subtotal.IsVisible = false;
                        this.Lbl_subtotal_OC.IsVisible = false;
                        Edt_Remarks.IsVisible = false;

                        Helpers.Settings.SelectedfoodOrderList.Clear();
                        Helpers.Settings.dictQty = new Dictionary<string, int>();
                        Helpers.Settings.dictName = new Dictionary<string, string>();
                        Helpers.Settings.dictPrice = new Dictionary<string, string>();
                        Helpers.Settings.dictTAmount = new Dictionary<string, int>();
                        Helpers.Settings.dictCanttencode = new Dictionary<string, string>();
                        Helpers.Settings.dictSitecode = new Dictionary<string, string>();
                        Helpers.Settings.dictcartitem = new Dictionary<string, int>();

                        F_Code = new List<string>();
                        F_Name = new List<string>();
                        F_Price = new List<string>();
                        F_Qty = new List<string>();
                        F_Tamt = new List<string>();
                        F_Twnshipcode = new List<string>();
                        F_Canteencode = new List<string>();
                    }
                    else if (WebStatCall == -11)
                    {
                        orderflag = false;

                        waitCycleOpencart.IsVisible = false;
                        waitCycleOpencart.IsEnabled = false;
                        waitCycleOpencart.IsRunning = false;

                        lbl_wait.IsVisible = false;

                        XFToast.LongMessage(WebResponse);
                        OpenCartlistView.IsVisible = false;
                        Lbl_subtotal.IsVisible = false;
                        this.Lbl_subtotal_OC.IsVisible = false;
                        Edt_Remarks.IsVisible = false;

                    }
                    else if (WebStatCall == -99)
                    {
                        orderflag = false;

                        waitCycleOpencart.IsVisible = false;
                        waitCycleOpencart.IsEnabled = false;
                        waitCycleOpencart.IsRunning = false;

                        lbl_wait.IsVisible = false;

                        XFToast.LongMessage(WebResponse);
                        OpenCartlistView.IsVisible = false;
                        Lbl_subtotal.IsVisible = false;
                        this.Lbl_subtotal_OC.IsVisible = false;
                        Edt_Remarks.IsVisible = false;
                    }
                    else if (WebStatCall == -999)
                    {
                        orderflag = false;

                        waitCycleOpencart.IsVisible = false;
                        waitCycleOpencart.IsEnabled = false;
                        waitCycleOpencart.IsRunning = false;

                        lbl_wait.IsVisible = false;

                        XFToast.LongMessage(WebResponse);
                        OpenCartlistView.IsVisible = false;
                        Lbl_subtotal.IsVisible = false;
                        this.Lbl_subtotal_OC.IsVisible = false;
                        Edt_Remarks.IsVisible = false;
                    }
                }
                else
                {
                    orderflag = false;

                    waitCycleOpencart.IsVisible = false;
                    waitCycleOpencart.IsEnabled = false;
                    waitCycleOpencart.IsRunning = false;

                    lbl_wait.IsVisible = false;

                    XFToast.ShortMessage("Can't Order Your Cart is Empty !");
                    OpenCartlistView.IsVisible = false;
                    Lbl_subtotal.IsVisible = false;
                    this.Lbl_subtotal_OC.IsVisible = false;
                    Edt_Remarks.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                orderflag = false;

                waitCycleOpencart.IsVisible = false;
                waitCycleOpencart.IsEnabled = false;
                waitCycleOpencart.IsRunning = false;

                lbl_wait.IsVisible = false;

                XFToast.LongMessage(ex.Message);
            }
        }



        /// <summary>
        /// Wraps the order XML, passed through EncryptString, in a SOAP FOOD_ORDER_SAVE_MOBILE
        /// call, posts it and decrypts the result element. It records the outcome in WebStatCall
        /// and WebResponse as well as returning the same code.
        /// </summary>
        private async Task<int> CallPlaceOreder(string srvcURL, string xmlStr)
        {
            try
            {
                string SoapReq = "";
                // DEVICE_ID is sent as an empty element; the encrypted order text is the only
                // payload.
                SoapReq = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                           "<soapenv:Header/>" +
                           "<soapenv:Body>" +
                           "<tem:FOOD_ORDER_SAVE_MOBILE>" +
                           "<tem:DATA>" + commonCls.EncryptString(xmlStr) +
                           "</tem:DATA>" +
                           "<tem:DEVICE_ID>" +
                           "</tem:DEVICE_ID>" +
                           "</tem:FOOD_ORDER_SAVE_MOBILE>" +
                           "</soapenv:Body>" +
                           "</soapenv:Envelope>";


                using (var client = new HttpClient())
                {
                    // A request that runs past 200 seconds throws from PostAsync and is handled by
                    // the outer catch as -999.
                    client.Timeout = TimeSpan.FromSeconds(200);

                    // The SOAPAction value is the configured action prefix followed by the
                    // operation name, wrapped in double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "FOOD_ORDER_SAVE_MOBILE" + "\"");

                    var httpContent = new StringContent(SoapReq, Encoding.UTF8, "text/xml");

                    using (var responseData = await client.PostAsync(srvcURL, httpContent))
                    {
                        string responseString = await responseData.Content.ReadAsStringAsync();

                        string respValue = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(responseString)))
                            {
                                // ReadToFollowing moves to the first element with this name
                                // anywhere in the reply, and the markup inside that element is
                                // what gets decrypted.
                                reader.ReadToFollowing("FOOD_ORDER_SAVE_MOBILEResult");
                                string xmlInner = reader.ReadInnerXml();
                                respValue = commonCls.DecryptString(xmlInner);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebStatCall = -99;
                                return -99;
                            }
                        }

                        if (!(respValue.Equals("")))
                        {
                            // The comparison ignores case, and two exact spellings count as
                            // success; any other non-empty reply text is passed to the user as the
                            // message with code -99.
                            if ((respValue.ToUpper()).Equals("SUCCESS") || (respValue.ToUpper().Equals("SUCESS")))
                            {
                                WebResponse = "Order Placed Success.";
                                WebStatCall = 0;
                                return 0;
                            }
                            else
                            {
                                WebResponse = respValue;
                                WebStatCall = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            WebStatCall = -11;
                            WebResponse = "Order not processed pls try again!!";
                            return -11;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and failures while building the request all end here
                // with code -999 and the exception text as the message.
                WebStatCall = -999;
                WebResponse = ex.Message;
                return -999;
            }
        }

    }
}
