/*
 * Shows a popup where the user acknowledges a complaint by choosing whether it was resolved and
 * entering feedback, with the complaint number and remarks filled in from static values on
 * ComplaintPageMob. On save, the inputs are checked, packed into an XML dataset, encrypted through
 * the Commons helper and posted as a SOAP request on a background task. The reply's result element
 * is decrypted and compared with SUCCESS. The outcome comes back through the WebCallstat and
 * WebResponse fields, which the save handler reads after the await to show a toast and, on
 * success, refresh the complaint page and close the popup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplaintAckShowMob : Rg.Plugins.Popup.Pages.PopupPage
    {
        Helpers.Commons commonCls = new Helpers.Commons();
        /// <summary>
        /// Set while a save is running so that a second tap returns at once; each exit from
        /// OnSaveButton that set it clears it again.
        /// </summary>
        bool AckFlag;
        /// <summary>
        /// Outcome of the last web call: 0 for success, -11 for a blank result, -99 for a
        /// non-success result or a matched cancellation message, and -999 for an exception. It
        /// starts at -1.
        /// </summary>
        int WebCallstat = -1;
        /// <summary>
        /// Message shown in a toast when WebCallstat is not 0.
        /// </summary>
        string WebResponse = "";

        public ComplaintAckShowMob()
        {
            InitializeComponent();
            
            // Copied once from static members of ComplaintPageMob when the popup is built, so they
            // reflect whatever that page held at that moment.
            CompNo_.Text = ComplaintPageMob.CompNo;
            Remarks_.Text = ComplaintPageMob.Remarks;
        }
                
        private void OnCloseButton(object sender, EventArgs e)
        {
            ClosePage();
        }

        async void ClosePage()
        {
            try
            {
                // Removes the topmost popup and then clears the IsPopUp setting; any exception is
                // swallowed, so the setting stays unchanged if the pop fails.
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation);
                Helpers.Settings.IsPopUp = false;
            }
            catch (Exception)
            {
            }

        }

        async void OnSaveButton(object sender, EventArgs e)
        {
            if (AckFlag == true)
            {
                return;
            }
            try
            {
                AckFlag = true;
                string resolveAck = "";
                string feedbackAck = "";

                if (Pick_Resolved.SelectedIndex == -1)
                {
                    Helpers.XFToast.ShortMessage("Resolved status cannot be blank");
                    AckFlag = false;
                    return;
                }
                // Picker index 0 is sent as "Y" and index 1 as "N"; any other index leaves
                // resolveAck empty.
                if (Pick_Resolved.SelectedIndex == 0)
                {
                    resolveAck = "Y";
                }
                else if (Pick_Resolved.SelectedIndex == 1)
                {
                    resolveAck = "N";
                }

                if (Edt_Feedback.Text == null || Edt_Feedback.Text == "")
                {
                    Helpers.XFToast.ShortMessage("Feedback cannot be blank");
                    AckFlag = false;
                    return;
                }
                feedbackAck = Edt_Feedback.Text;

                if (CompNo_.Text == null || CompNo_.Text == "")
                {
                    Helpers.XFToast.ShortMessage("Error in complaint no.");
                    AckFlag = false;
                    return;
                }
                if (ComplaintPageMob.sitecode == null || ComplaintPageMob.sitecode == "")
                {
                    Helpers.XFToast.ShortMessage("Error in site code");
                    AckFlag = false;
                    return;
                }

                // The lambda returns the Task<int> from SaveAcknowledgement, and Task.Run unwraps
                // it, so the await ends only when the web call finishes. The returned number is
                // ignored, and the fields set by the call are read instead.
                await Task.Run(() =>
                {
                    return SaveAcknowledgement(commonCls.GetServiceLink(), CompNo_.Text, ComplaintPageMob.sitecode, Helpers.Settings.EMPCODE, resolveAck, feedbackAck, "MOB");

                });
                if (WebCallstat == 0)
                {
                    Helpers.XFToast.ShortMessage("Acknowledgement saved!");
                    ComplaintPageMob.Refresh();
                    ClosePage();
                }
                else
                {
                    Helpers.XFToast.ShortMessage(WebResponse);
                }
                AckFlag = false;
            }
            catch (Exception)
            {
                AckFlag = false;
            }
        }

        private async Task<int> SaveAcknowledgement(string srvcURL, string CompNo, string SiteCode, string EmpCode, string Resolved, string Feedback, string callFrom)
        {
            try
            {

                // The dataset is built by string concatenation. The free-text feedback goes
                // through SecurityElement.Escape, so characters such as < and & become entities
                // and do not break the XML.
                string inputText = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                inputText += "<NewDataSet>";
                inputText += "<Table>";
                inputText += "<COMP_NO>"; inputText += CompNo; inputText += "</COMP_NO>";
                inputText += "<SITE_CODE>"; inputText += SiteCode; inputText += "</SITE_CODE>";
                inputText += "<EMP_CODE>"; inputText += EmpCode; inputText += "</EMP_CODE>";
                inputText += "<RESOLVED>"; inputText += Resolved; inputText += "</RESOLVED>";
                inputText += "<FEEDBACK>"; inputText += System.Security.SecurityElement.Escape(Feedback); inputText += "</FEEDBACK>";
                inputText += "<CALL_FROM>"; inputText += callFrom; inputText += "</CALL_FROM>";
                inputText += "</Table>";
                inputText += "</NewDataSet>";
                
                // The encrypted dataset travels as the DATA parameter of the COMPL_RESOLVE_MOBILE
                // operation, in the namespace supplied by Commons.
                string _body = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                                     + "<soapenv:Header/>"
                                     + "<soapenv:Body>"
                                        + "<tem:COMPL_RESOLVE_MOBILE>"
                                            + "<tem:DATA>" + commonCls.EncryptString(inputText) + "</tem:DATA>"
                                            + "<tem:DEVICE_ID>" + "" + "</tem:DEVICE_ID>"
                                            + "</tem:COMPL_RESOLVE_MOBILE>"
                                     + "</soapenv:Body>"
                                     + "</soapenv:Envelope>";


                using (HttpClient client = new HttpClient())
                {
                    // If a request runs past 200 seconds, HttpClient throws TaskCanceledException,
                    // which the outer handler turns into -999.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction value is the Commons prefix with the operation name appended,
                    // wrapped in literal double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "COMPL_RESOLVE_MOBILE\"");
                    var content = new StringContent(_body, System.Text.Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string returnedData = await responseData.Content.ReadAsStringAsync();

                        String result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(returnedData)))
                            {

                                // Moves to the first element named COMPL_RESOLVE_MOBILEResult,
                                // whose inner text is the encrypted reply that is then decrypted.
                                reader.ReadToFollowing("COMPL_RESOLVE_MOBILEResult");

                                string innerXml = reader.ReadInnerXml();
                                result = commonCls.DecryptString(innerXml);

                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other parse or decrypt failure is dropped here and leaves result
                            // empty. For example, malformed XML ends in the blank-response branch
                            // with -11.
                            if (ex.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if ((result != null) && (!result.Equals("")))
                        {
                            // The comparison ignores case through ToUpper, so "success" or
                            // "Success" also yields 0.
                            if (result.ToUpper().Equals("SUCCESS"))
                            {
                                WebCallstat = 0;
                                return 0;
                            }
                            else
                            {
                                WebResponse = "Invalid format of response from Server.";
                                WebCallstat = -99;
                                return -99;
                            }
                        }
                        else
                        {
                            WebResponse = "Blank response!";
                            WebCallstat = -11;
                            return -11;
                        }

                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException wme)
            {
                WebResponse = wme.Message;
                // A cancellation, such as the 200-second timeout, gets a fixed connection message
                // when its text contains "canceled"; otherwise the exception message is kept.
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception w)
            {
                // Any other failure, such as a network or decryption error outside the inner try,
                // shows its own message and sets -999.
                WebResponse = w.Message;
                WebCallstat = -999;
                return -999;
            }
        }
    }
}
