/*
 * Runs a two-step phone login against a SOAP service. OnSendOTP checks the mobile number and posts
 * a GET_OTP request; OnVerifyOTP then posts the typed code with the saved number as SET_OTP. Each
 * request runs on a worker task and reports its outcome through a shared field (0 success, -1
 * refused, -99 exception), which the handler reads after the await. A code delivered through the
 * static SetOTPStr reaches the visible box through a hidden Entry's TextChanged event. A
 * successful verification stores the number in Settings and replaces the app's main page.
 */
using System;
using System.Net.Http;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using Xamarin.Forms;
using System.Threading.Tasks;

using TOWNSHIP_APP.Helpers;

namespace TOWNSHIP_APP
{
    public partial class Login_Page : ContentPage
    {
        /// <summary>
        /// The Entry is never placed in the layout and only passes a code to the page. Each
        /// constructor replaces it, so SetOTPStr reaches the most recently built page, and it is
        /// null until a page exists.
        /// </summary>
        public static Entry receivedOTPEntry = null;

        public static string otpRecvStr = "";

        Helpers.Commons commonCls = new Helpers.Commons();

        /// <summary>
        /// These codes are set by SendOTPRequest and VerifyOTPRequest and read by the click
        /// handlers after their awaits; -1 is also the value before any request.
        /// </summary>
        int otpSentSucc = -1;
        int otpVerifSucc = -1;
        /// <summary>
        /// Saved when the code is sent and reused by OnVerifyOTP, so verification always uses the
        /// number from the last send.
        /// </summary>
        string mobileNo = "";

        public Login_Page()
        {
            InitializeComponent();
            // Only the number box and send button start visible; the code box and verify button
            // appear after a send succeeds.
            txtOTP.IsVisible = false;
            btnVerify.IsVisible = false;
            txtMobNo.IsVisible = true;
            btnSend.IsVisible = true;


            receivedOTPEntry = new Entry();
            receivedOTPEntry.TextChanged += OnReceivedOTPChanged;

            btnSend.Clicked += OnSendOTP;
            btnVerify.Clicked += OnVerifyOTP;

            waitCycle.IsRunning = false;
            waitCycle.IsVisible = false;
            OTPDetectLbl.IsVisible = false;
        }

        /// <summary>
        /// Setting the text raises OnReceivedOTPChanged on the page, which copies the code into the
        /// visible box.
        /// </summary>
        public static void SetOTPStr(string argVal) {
            receivedOTPEntry.Text = argVal;
        }

        protected void OnReceivedOTPChanged(object sender, TextChangedEventArgs e)
        {
            // Copying the code also ends the wait that OnSendOTP started after a successful send.
            txtOTP.Text = receivedOTPEntry.Text;

            waitCycle.IsVisible = false;
            waitCycle.IsRunning = false;
            OTPDetectLbl.IsVisible = false;
        }


        public async void OnSendOTP(object o, EventArgs e)
        {
            try
            {
                // Only the trimmed length is checked, so any ten characters pass, including
                // non-digits; " 1234567890 " becomes "1234567890".
                if (txtMobNo.Text != null && !txtMobNo.Text.Trim().Equals("") && txtMobNo.Text.Trim().Length == 10)
                {
                    mobileNo = txtMobNo.Text.Trim();

                    waitCycle.IsVisible = true;
                    waitCycle.IsRunning = true;

                    // Task.Run unwraps the returned Task<int>, so the await ends only when the
                    // request has finished. The result is discarded, and otpSentSucc is read
                    // instead.
                    await Task.Run(() =>
                    {
                        return SendOTPRequest(commonCls.GetServiceLink(), mobileNo);
                    });

                    waitCycle.IsRunning = false;
                    waitCycle.IsVisible = false;

                    if (otpSentSucc == 0)
                    {
                        XFToast.ShortMessage(" 'OTP' Sent Success");
                        btnSend.Text = "RESEND OTP";
                        btnVerify.IsVisible = true;
                        txtOTP.IsVisible = true;

                        OTPDetectLbl.IsVisible = true;
                        // The spinner is restarted on purpose to show the page is waiting for the
                        // code to arrive. It stops in OnReceivedOTPChanged.
                        waitCycle.IsVisible = true;
                        waitCycle.IsRunning = true;
                    }
                    else if (otpSentSucc == -1)
                    {
                        XFToast.ShortMessage("Mobile No is not allowed !");
                    }
                    else if (otpSentSucc == -99)
                    {
                        XFToast.ShortMessage("Error while connecting to server !");
                    }
                }
                else
                {
                    XFToast.ShortMessage("Please enter valid mobile number !");
                }
                
            }
            catch (Exception ex)
            {
                // An exception thrown here is shown to the user as its message.
                XFToast.ShortMessage(ex.Message);
               
            }
        }

        public async void OnVerifyOTP(object o, EventArgs e)
        {
            try
            {
                // The trimmed code must be exactly six characters long; its content is not
                // checked.
                if (txtOTP.Text != null && !txtOTP.Text.Trim().Equals("") && txtOTP.Text.Trim().Length == 6)
                {
                    string otpStr;
                    otpStr = txtOTP.Text.Trim();

                    waitCycle.IsVisible = true;
                    waitCycle.IsRunning = true;

                    await Task.Run(() =>
                    {
                        return VerifyOTPRequest(commonCls.GetServiceLink(), mobileNo, otpStr);
                    });

                    waitCycle.IsRunning = false;
                    waitCycle.IsVisible = false;

                    if (otpVerifSucc == 0)
                    {
                        Settings.IsOtpVerifyKeySettings = "TRUE";
                        Settings.mobileNoKeySettings = mobileNo;

                        // Replacing MainPage drops this page, so the login flow is not reached
                        // again by going back.
                        Application.Current.MainPage = new MasterHome_Page();
                    }
                    else if (otpVerifSucc == -1)
                    {
                        Settings.IsOtpVerifyKeySettings = "FALSE";
                        Settings.mobileNoKeySettings = "";
                        XFToast.ShortMessage(" 'OTP' Verification failed !");
                    }
                    else if (otpVerifSucc == -99)
                    {
                        Settings.IsOtpVerifyKeySettings = "FALSE";
                        Settings.mobileNoKeySettings = "";
                        XFToast.ShortMessage("Error while connecting to server !");
                    }
                }
                else
                {
                    XFToast.ShortMessage("Please enter valid 'OTP' !");
                }
                
            }
            catch (Exception ex)
            {
                // Any exception leaves the stored login state cleared, with no message shown.
                Settings.IsOtpVerifyKeySettings = "FALSE";
                Settings.mobileNoKeySettings = "";
            }
        }

        /// <summary>
        /// Builds the request in two layers. The inner NewDataSet document is encrypted and sent as
        /// DATA inside a GET_OTP SOAP envelope, with DEVICE_ID empty. The result is both returned
        /// and written to otpSentSucc.
        /// </summary>
        public async Task<int> SendOTPRequest(string srvcURL, string argMobileNo)
        {
            try
            {
                string requestData = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                requestData = requestData + "<NewDataSet>";
                requestData = requestData + "<Table>";
                // SecurityElement.Escape turns characters such as & and < into entities, so the
                // number cannot break the inner XML.
                requestData = requestData + "<CONTACT_NO>" + System.Security.SecurityElement.Escape(argMobileNo) + "</CONTACT_NO>";
                requestData = requestData + "</Table>";
                requestData = requestData + "</NewDataSet>";

                var apiData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                "<soapenv:Header/>" +
                "<soapenv:Body>" +
                "<tem:GET_OTP>" +
                "<tem:DATA>" + commonCls.EncryptString(requestData) + "</tem:DATA>" +
                "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>" +
                "</tem:GET_OTP>" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";

                using (var client = new HttpClient())
                {
                    // The header value is the service's action prefix followed by GET_OTP, wrapped
                    // in double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "GET_OTP\"");

                    var content = new StringContent(apiData, Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        // A new HttpClient is created and disposed for each call, and the whole
                        // response body is read into a string before parsing.
                        using (XmlReader reader = XmlReader.Create(new StringReader((await responseData.Content.ReadAsStringAsync()))))
                        {
                            // The reader moves to the first element named GET_OTPResult, and its
                            // inner content is the encrypted status text.
                            reader.ReadToFollowing("GET_OTPResult");
                            string xmlResult = reader.ReadInnerXml();

                            // The decrypted text is upper-cased before the comparison, so
                            // "Success" also counts as sent; any other text means refused.
                            if (commonCls.DecryptString(xmlResult).ToUpper().Equals("SUCCESS"))
                            {
                                otpSentSucc = 0;
                            }
                            else
                            {
                                otpSentSucc = -1;
                            }
                        }
                    }
                }

                return otpSentSucc;
            }
            catch (Exception ex)
            {
                // Network, XML and decryption failures all fall through to -99, which OnSendOTP
                // reports as a connection error.
                otpSentSucc = -99;
                return otpSentSucc;
            }
        }

        /// <summary>
        /// Works like SendOTPRequest but adds the OTP to the inner document, calls SET_OTP, and
        /// records the outcome in otpVerifSucc.
        /// </summary>
        public async Task<int> VerifyOTPRequest(string srvcURL, string argMobileNo, string argOTP)
        {
            try
            {
                string requestData = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                requestData = requestData + "<NewDataSet>";
                requestData = requestData + "<Table>";
                requestData = requestData + "<CONTACT_NO>" + System.Security.SecurityElement.Escape(argMobileNo) + "</CONTACT_NO>";
                requestData = requestData + "<OTP>" + System.Security.SecurityElement.Escape(argOTP) + "</OTP>";
                requestData = requestData + "</Table>";
                requestData = requestData + "</NewDataSet>";

                var apiData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" +
                "<soapenv:Header/>" +
                "<soapenv:Body>" +
                "<tem:SET_OTP>" +
                "<tem:DATA>" + commonCls.EncryptString(requestData) + "</tem:DATA>" +
                "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>" +
                "</tem:SET_OTP>" +
                "</soapenv:Body>" +
                "</soapenv:Envelope>";

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SET_OTP\"");

                    var content = new StringContent(apiData, Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, content))
                    {
                        using (XmlReader reader = XmlReader.Create(new StringReader((await responseData.Content.ReadAsStringAsync()))))
                        {
                            // The result element is looked for by the SET_OTP name, which matches
                            // the action in the envelope and header.
                            reader.ReadToFollowing("SET_OTPResult");
                            string xmlResult = reader.ReadInnerXml();

                            if (commonCls.DecryptString(xmlResult).ToUpper().Equals("SUCCESS"))
                            {
                                otpVerifSucc = 0;
                            }
                            else
                            {
                                otpVerifSucc = -1;
                            }
                        }
                    }
                }

                return otpVerifSucc;
            }
            catch (Exception ex)
            {
                // Any exception is reported as -99, which OnVerifyOTP treats as a connection error
                // and answers by clearing the stored login.
                otpVerifSucc = -99;
                return otpVerifSucc;
            }
        }

    }
}
