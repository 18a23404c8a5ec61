/*
 * Shows a popup where the user acknowledges a complaint opened from ComplaintPage, and posts that
 * acknowledgement to a SOAP service. The complaint number and remarks come from ComplaintPage's
 * static fields. OnSaveButton checks the resolved status and feedback, then runs
 * SaveAcknowledgement on a background task. SaveAcknowledgement reports its outcome through the
 * shared WebCallstat and WebResponse fields, which OnSaveButton reads instead of the returned
 * value. On success the page refreshes ComplaintPage and pops itself, and AckFlag blocks a second
 * save while one is still running.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComplaintAckShow : Rg.Plugins.Popup.Pages.PopupPage	{

        #region Global Variables

        Helpers.Commons commonCls = new Helpers.Commons();
        /// <summary>
        /// Result code of the latest save: 0 for success, -11 for an empty reply, -99 for any other
        /// reply text or a read cancelled during parsing, and -999 for a thrown exception; it
        /// starts at -1 before any call.
        /// </summary>
        private int WebCallstat = -1;
        /// <summary>
        /// Message toasted to the user whenever WebCallstat is not 0 after a save.
        /// </summary>
        private String WebResponse = "";

        #endregion

        #region Constructor

        public ComplaintAckShow () {

			InitializeComponent ();
            // These statics are read only here at construction, so ComplaintPage has to set CompNo
            // and Remarks before it creates this popup.
            CompNo_.Text = ComplaintPage.CompNo;
            Remarks_.Text = ComplaintPage.Remarks;
        }

        #endregion

        #region Events Handling

        /// <summary>
        /// Flag for check save acknowledgement was clicked or not
        /// </summary>
        bool AckFlag = false;

        private void OnCloseButton(object sender, EventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// Using PopNavigation, Lets pop up page go back to a place from where it came
        /// </summary>
        private async void ClosePage()
        {
            try
            {
                await Navigation.PopPopupAsync();
                // The flag is cleared only after the pop completes; if PopPopupAsync throws, the
                // exception is swallowed and IsPopUp keeps its old value.
                Settings.IsPopUp = false;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// On clicking save button form form method SaveAcknowledgement called and saved the data on server
        /// Popup closed and form refreshed
        /// </summary>
        private async void OnSaveButton(object sender, EventArgs e)
        {
            // Ignores repeated taps while a save is awaited; every early return and the catch
            // reset AckFlag so the button works again.
            if(AckFlag == true)
            {
                return;
            }
            try
            {
                AckFlag = true;
                String resolveAck = "";
                String feedbackAck = "";

                // Picker index 0 is sent as "Y" and index 1 as "N", while -1 means nothing was
                // chosen and stops the save.
                if (Pick_Resolved.SelectedIndex == -1)
                {
                    XFToast.ShortMessage("Resolved status cannot be blank");
                    AckFlag = false;
                    return;
                }
                else if (Pick_Resolved.SelectedIndex == 0)
                {
                    resolveAck = "Y";
                }
                else if (Pick_Resolved.SelectedIndex == 1)
                {
                    resolveAck = "N";
                }

                if (Edt_Feedback.Text == null || Edt_Feedback.Text == "")
                {
                    XFToast.ShortMessage("Feedback cannot be blank");
                    AckFlag = false;
                    return;
                }

                feedbackAck = Edt_Feedback.Text;

                if (CompNo_.Text == null || CompNo_.Text == "")
                {
                    XFToast.ShortMessage("Error in complaint no.");
                    AckFlag = false;
                    return;
                }

                if (ComplaintPage.sitecode == null || ComplaintPage.sitecode == "")
                {
                    XFToast.ShortMessage("Error in site code");
                    AckFlag = false;
                    return;
                }

                String emp_code = Settings.EMPCODE;
                // Only the part of the employee code before the last hyphen is sent, for example
                // "E123-2" becomes "E123". The full code is kept if that part is empty.
                if (emp_code.Contains("-"))
                {
                    String before = commonCls.BforeHyphen(emp_code, "-");
                    if (before != null && !before.Equals(""))
                    {
                        emp_code = before;
                    }
                }

                // Task.Run unwraps the returned Task<int>, so this await ends only after the HTTP
                // call inside SaveAcknowledgement has finished.
                await Task.Run(() => SaveAcknowledgement(commonCls.GetServiceLink(), CompNo_.Text, ComplaintPage.sitecode, emp_code, resolveAck, feedbackAck , "MOB"));

                // Every return path of SaveAcknowledgement sets WebCallstat together with its
                // return value, so reading the field gives the same result.
                if (WebCallstat == 0)
                {
                    XFToast.ShortMessage("Acknowledgement saved!");
                    // ClosePage is async void and is not awaited, so AckFlag can be reset before
                    // the popup has actually closed.
                    ComplaintPage.Refresh();
                    ClosePage();
                }
                else
                {
                    XFToast.ShortMessage(WebResponse);
                }

                AckFlag = false;
            }
            catch(Exception)
            {
                // Exceptions here are dropped without a toast; only the guard flag is reset.
                AckFlag = false;
            }
        }


        /// <summary>
        /// Saving acknowledgement on server
        /// </summary>
        private async Task<int> SaveAcknowledgement(string srvcURL, string CompNo ,string SiteCode, string EmpCode, string Resolved, string Feedback , string callFrom)
        {
            try
            {
                ///Creating XML table for calling webservice
                string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                // SecurityElement.Escape turns &, <, >, " and ' into entities, so feedback text
                // such as "a<b" cannot break the XML table.
                strXml += "<NewDataSet>";
                strXml += "<Table>";
                strXml += "<COMP_NO>";
                strXml += SecurityElement.Escape(CompNo);
                strXml += "</COMP_NO>";
                strXml += "<SITE_CODE>";
                strXml += SecurityElement.Escape(SiteCode);
                strXml += "</SITE_CODE>";
                strXml += "<EMP_CODE>";
                strXml += SecurityElement.Escape(EmpCode);
                strXml += "</EMP_CODE>";
                strXml += "<RESOLVED>";
                strXml += SecurityElement.Escape(Resolved);
                strXml += "</RESOLVED>";
                strXml += "<FEEDBACK>";
                strXml += SecurityElement.Escape(Feedback);
                strXml += "</FEEDBACK>";
                strXml += "<CALL_FROM>";
                strXml += SecurityElement.Escape(callFrom);
                strXml += "</CALL_FROM>";
                strXml += "</Table>";
                strXml += "</NewDataSet>";

                ///Calling WebServices
                string soapRequest =
                    "" +
                    "<soapenv:Envelope " +
                    "xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                    "xmlns:tem=\"" + commonCls.GetNamespace()+"\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<tem:COMPL_RESOLVE_MOBILE>" +
                    "<tem:DATA>" +
                    commonCls.EncryptString(strXml) +
                    "</tem:DATA>" +
                    "<tem:DEVICE_ID>" +
                    "" + "</tem:DEVICE_ID>" +
                    "</tem:COMPL_RESOLVE_MOBILE>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                using (HttpClient client = new HttpClient())
                {
                    // If no reply arrives within 200 seconds, HttpClient throws
                    // TaskCanceledException, which the catch below turns into -999.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction value is wrapped in quotes and built from the GetSoapAction
                    // prefix followed by the operation name COMPL_RESOLVE_MOBILE.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction()+"COMPL_RESOLVE_MOBILE\"");

                    var stringContent = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
                    using (var responseData = await client.PostAsync(srvcURL, stringContent))
                    {
                        var pageContents = await responseData.Content.ReadAsStringAsync();
                        String lst_result = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(pageContents)))
                            {
                                // ReadToFollowing moves to the first element with this name, and
                                // ReadInnerXml returns its content as text, which holds the
                                // encrypted reply to be decrypted.
                                reader.ReadToFollowing("COMPL_RESOLVE_MOBILEResult");
                                var inner = reader.ReadInnerXml();
                                lst_result = commonCls.DecryptString(inner);
                            }
                        }
                        catch (Exception exs)
                        {
                            // Only a message containing "task cancelled" returns early; any other
                            // parse or decrypt failure leaves lst_result empty and falls through
                            // to the "Blank response!" branch (-11).
                            if (exs.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }

                        if (lst_result != null && !lst_result.Equals(""))
                        {
                            // Because of ToUpper, "success", "Success" and "SUCCESS" all count as
                            // success, and any other non-empty text is reported as -99.
                            if (lst_result.ToUpper().Equals("SUCCESS"))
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
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                // The exception's own text is replaced by a fixed connection message when it
                // mentions cancellation, as it does for a timeout.
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error, is shown with its raw exception
                // message.
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }
        #endregion
    }
}
