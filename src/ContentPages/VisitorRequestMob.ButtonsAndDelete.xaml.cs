/*
 * Handles the visitor request form's buttons and the deletion of a submitted request. Adding
 * validates the inputs into the Vi_ fields and stores the visitor in the parallel Settings.Dict_
 * dictionaries keyed by visitor name. It then rebuilds Settings.AddedVisitorReq_List from them and
 * clears the per-visitor inputs. Showing opens VisitorRequestShowMob over this page once that list
 * has entries. Deleting checks the tapped row, calls DeleteRequest, then reloads the list through
 * CallViewVisitorReq; both report through the shared WebCallstat and WebResponse fields, which are
 * read after each await.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TOWNSHIP_APP.Helpers;
using System.Threading.Tasks;
using PCLStorage;
using System.Net.Http;
using System.Xml;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TOWNSHIP_APP.DataModel;

namespace TOWNSHIP_APP.ContentPages
{
    public partial class VisitorRequestMob : ContentPage
    {
        /// <summary>
        /// Every refusal path resets AddReqFlag so the button stays usable; any exception ends in
        /// the catch, which resets the flag and shows no message.
        /// </summary>
        private void OnVRAddReqButtonClick(object sender, EventArgs e)
        {
            // A tap that arrives while an earlier add is still running in this method is ignored.
            if (AddReqFlag)
            {
                return;
            }

            try
            {
                AddReqFlag = true;
                // Site code and name are set elsewhere on the page; without them the entry is
                // refused before any field is read.
                if (Sitecode_ == "" || Sitename_ == "")
                {
                    XFToast.ShortMessage("Error fetching site name");
                    AddReqFlag = false;
                    return;
                }
                // The mobile number is optional: null or empty text leaves Vi_VMobile as it was,
                // which after a successful add is the empty string.
                if (Edt_visitmob.Text != null && !Edt_visitmob.Text.Equals(""))
                {
                    // Digits only: "98a" is refused, while leading zeros and any length pass.
                    if (IsNumeric(Edt_visitmob.Text))
                    {
                        Vi_VMobile = Edt_visitmob.Text;
                    }
                    else
                    {
                        XFToast.ShortMessage("Only Numeric value allow in Mob No!");
                        AddReqFlag = false;
                        return;
                    }
                }
                // Empty or non-numeric text such as "abc" gets the same message as an age out of
                // range. Accepted range is 1 to 115 despite the message saying 0.
                if (Edt_age.Text != null) {
                    int a;
                    if (!int.TryParse(Edt_age.Text, out a) || a <= 0 || a > 115) {
                        XFToast.ShortMessage("Set Age Between 0 to 115.");
                        AddReqFlag = false;
                        return;
                    }
                    Vi_Age = Edt_age.Text;
                }

                // VR_time.Time is a TimeSpan whose text, such as "14:05:00", is parsed as a time
                // of day and written back as "14:05".
                Vi_Time = DateTime.Parse(VR_time.Time.ToString()).ToString("HH:mm");
                
                // When dateFormatFlag is set, Vi_Date keeps the value assigned elsewhere. The
                // Replace turns a culture date separator such as "-", which the "/" in the format
                // string can produce, back into "/".
                if (!dateFormatFlag)
                {
                    Vi_Date = VR_date.Date.ToString("dd/MM/yyyy").Replace("-", "/");
                }
                // Duration, reason and name are required; a null or empty entry stops the add with
                // its own message.
                if (Edt_visitdays.Text != null && Edt_visitdays.Text != "")
                    Vi_DDays = Edt_visitdays.Text;
                else
                {
                    XFToast.ShortMessage("Please enter duration of visit");
                    AddReqFlag = false;
                    return;
                }
                if (Edt_Reasonvisit.Text != null && Edt_Reasonvisit.Text != "")
                    Vi_Reason = Edt_Reasonvisit.Text;
                else
                {
                    XFToast.ShortMessage("Please enter reason of visit");
                    AddReqFlag = false;
                    return;
                }
                if (Edt_visitname.Text != null && Edt_visitname.Text != "")
                    Vi_VName = Edt_visitname.Text;
                else
                {
                    XFToast.ShortMessage("Please enter visitor's name");
                    AddReqFlag = false;
                    return;
                }
                // Vehicle number is optional; null text leaves the previous Vi_VehicleNo, which is
                // upper-cased when it is stored.
                if (Edt_vehicleNo.Text != null)
                {
                    Vi_VehicleNo = Edt_vehicleNo.Text;
                }
                // Gender and relation are not read from the pickers here; they must already hold a
                // value, and this method only ever sets them to empty.
                if (Vi_Gender == null || Vi_Gender == "")
                {
                    XFToast.ShortMessage("Please select gender!");
                    AddReqFlag = false;
                    return;
                }


                if (Vi_Relation == null || Vi_Relation == "")
                {
                    XFToast.ShortMessage("Please select relation!");
                    AddReqFlag = false;
                    return;
                }

                // Repeats the emptiness checks on the stored values. Vi_Age is set only when the
                // age box is not null, so a null box leaves it at its previous value, which may be
                // empty.
                if (!Vi_Date.Equals("") && !Vi_Time.Equals("") && !Vi_DDays.Equals("") && !Vi_Reason.Equals("") && !Vi_VName.Equals("") && !Vi_Age.Equals("") && !Vi_Gender.Equals("") && !Vi_Relation.Equals(""))
                {
                    // All entries are keyed by the visitor's name; the reason is locked after the
                    // first add, so every visitor in the group shares it.
                    if (Settings.Dict_Reason.ContainsKey(Vi_VName))
                    {
                        // An identical name under the same reason is refused.
                        if (Vi_VName == Settings.Dict_VName[Vi_VName])
                        {
                            XFToast.ShortMessage("Visitor already added under same reason!");
                            AddReqFlag = false;
                            return;
                        }

                        // The update path rewrites all twelve dictionaries for this key, including
                        // the page's current site name and code.
                        Settings.Dict_Expdate[Vi_VName] = Vi_Date;
                        Settings.Dict_Arrtime[Vi_VName] = Vi_Time;
                        Settings.Dict_Dday[Vi_VName] = Vi_DDays;
                        Settings.Dict_Reason[Vi_VName] = Vi_Reason;
                        Settings.Dict_VName[Vi_VName] = Vi_VName;
                        Settings.Dict_VMob[Vi_VName] = Vi_VMobile;
                        Settings.Dict_Age[Vi_VName] = Vi_Age;
                        Settings.Dict_Gender[Vi_VName] = Vi_Gender;
                        Settings.Dict_Relation[Vi_VName] = Vi_Relation;
                        Settings.Dict_Vehicleno[Vi_VName] = Vi_VehicleNo.ToUpper();
                        Settings.Dict_Sitename[Vi_VName] = Sitename_;
                        Settings.Dict_Sitecode[Vi_VName] = Sitecode_;
                    }
                    else
                    {
                        // Add throws if the name is already a key in one of these dictionaries but
                        // not in Dict_Reason, which sends control to the catch; the two site
                        // dictionaries use the indexer and overwrite instead.
                        Settings.Dict_Expdate.Add(Vi_VName, Vi_Date);
                        Settings.Dict_Arrtime.Add(Vi_VName, Vi_Time);
                        Settings.Dict_Dday.Add(Vi_VName, Vi_DDays);
                        Settings.Dict_Reason.Add(Vi_VName, Vi_Reason);
                        Settings.Dict_VName.Add(Vi_VName, Vi_VName);
                        Settings.Dict_VMob.Add(Vi_VName, Vi_VMobile);
                        Settings.Dict_Age.Add(Vi_VName, Vi_Age);
                        Settings.Dict_Gender.Add(Vi_VName, Vi_Gender);
                        Settings.Dict_Relation.Add(Vi_VName, Vi_Relation);
                        Settings.Dict_Vehicleno.Add(Vi_VName, Vi_VehicleNo.ToUpper());
                        Settings.Dict_Sitename[Vi_VName] = Sitename_;
                        Settings.Dict_Sitecode[Vi_VName] = Sitecode_;
                    }
                    // The list is rebuilt with one entry per stored visitor on every successful
                    // add.
                    Settings.AddedVisitorReq_List.Clear();
                    // The list follows the dictionary's key order. Each key is used to read the
                    // same visitor from every other dictionary, so a key missing from any of them
                    // throws into the catch.
                    for (int p = 0; p < Settings.Dict_Reason.Keys.Count; p++)
                    {
                        string Rsnname = Settings.Dict_Reason.Keys.ToArray()[p];
                        // Added_VisitorCode carries the visitor name, since the name is the key.
                        Settings.AddedVisitorReq_List.Add(new VisitorRequestAddedList_Model
                        {
                            Added_VisitorCode = Rsnname,
                            Added_Expect_Date = Settings.Dict_Expdate[Rsnname],
                            Added_Arrival_Time = Settings.Dict_Arrtime[Rsnname],
                            Added_Duration_Day = Settings.Dict_Dday[Rsnname],
                            Added_Reason_ = Settings.Dict_Reason[Rsnname],
                            Added_Visitor_Name = Settings.Dict_VName[Rsnname],
                            Added_Visitor_MobileNo = Settings.Dict_VMob[Rsnname],
                            Added_Age_ = Settings.Dict_Age[Rsnname],
                            Added_Gender_ = Settings.Dict_Gender[Rsnname],
                            Added_Relation_ = Settings.Dict_Relation[Rsnname],
                            Added_VehicleNo_ = Settings.Dict_Vehicleno[Rsnname],
                            Added_Sitename_ = Settings.Dict_Sitename[Rsnname],
                            Added_Sitecode_ = Settings.Dict_Sitecode[Rsnname],
                        });
                    }
                    // After the store above, the list holds at least the visitor just added, so
                    // the confirmation shows and the flag is released.
                    if (Settings.AddedVisitorReq_List.Count > 0)
                    {
                        XFToast.ShortMessage("Your Data is Added.");
                        AddReqFlag = false;
                    }
                    // Date, time, duration and reason are locked so that every following visitor
                    // in the group is stored with the same values.
                    VR_date.IsEnabled = false;
                    VR_time.IsEnabled = false;
                    Edt_visitdays.IsEnabled = false;
                    Edt_Reasonvisit.IsEnabled = false;
                    // Only the per-visitor values and inputs are cleared; the locked ones keep
                    // their values for the next add.
                    Vi_VName = "";
                    Vi_VMobile = "";
                    Vi_Age = "";
                    Vi_Gender = "";
                    Vi_Relation = "";
                    Vi_VehicleNo = "";

                    Edt_visitname.Text = "";
                    Edt_visitmob.Text = "";
                    Edt_age.Text = "";
                    // An index of -1 leaves the picker with nothing selected.
                    Pick_genderVIR.SelectedIndex = -1;
                    Pick_relationVIR.SelectedIndex = -1;
                    Edt_vehicleNo.Text = "";

                }
                else
                {
                    // Reached when a stored value is empty even though the field checks above
                    // passed.
                    XFToast.ShortMessage("Enter Valid Values!!");
                    AddReqFlag = false;
                    return;
                }
            }
            catch (Exception)
            {
                AddReqFlag = false;
                return;
            }
        }
        /// <summary>
        /// Any exception from Clear is discarded without a message.
        /// </summary>
        private void OnVRClearButtonClick(object sender, EventArgs e)
        {
            try
            {
                Clear();
            }
            catch (Exception)
            {
                return;
            }
        }
        private async void OnVRShowReqButtonClick(object sender, EventArgs e)
        {
            // The flag blocks a second popup while the first push is still being awaited.
            if (ShowReqFlag)
            {
                return;
            }
            try
            {
                ShowReqFlag = true;
                // The popup opens only after at least one visitor has been added.
                if (Settings.AddedVisitorReq_List.Count > 0)
                {
                    // Half-typed visitor details are discarded before the popup opens, the same
                    // reset that follows a successful add.
                    Vi_VName = "";
                    Vi_VMobile = "";
                    Vi_Age = "";
                    Vi_Gender = "";
                    Vi_Relation = "";
                    Vi_VehicleNo = "";

                    Edt_visitname.Text = "";
                    Edt_visitmob.Text = "";
                    Edt_age.Text = "";
                    Edt_vehicleNo.Text = "";
                    Pick_genderVIR.SelectedIndex = -1;
                    Pick_relationVIR.SelectedIndex = -1;

                    // The page passes itself to the popup. The flag is released once the push
                    // completes, and on an exception the catch releases it.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new VisitorRequestShowMob(this), true);
                    ShowReqFlag = false;
                }
                else
                {
                    XFToast.ShortMessage("Please Add First Your Details!");
                    ShowReqFlag = false;
                }
            }
            catch (Exception)
            {
                ShowReqFlag = false;
                return;
            }
        }
        /// <summary>
        /// Checks each character against the ten digits. An empty string returns true, since All
        /// holds when there are no characters; null makes All throw, which the catch turns into
        /// false.
        /// </summary>
        public bool IsNumeric(string str)
        {
            try
            {
                return str.All(c => "0123456789".Contains(c));
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //// for delete request
        private async void OnDelRequest_Tapped(object sender, EventArgs e)
        {
            // Any failure, including a sender that is not an Image or a row whose binding context
            // is not a VisitorViewRequest_Model, is dropped by the empty catch with no message.
            try
            {
                var tappedRequest = (sender as Image).BindingContext as VisitorViewRequest_Model;

                string VisitorGrpNo = tappedRequest.Visitor_Group;
                string VisitorNo = tappedRequest.Visitor_Number;
                string VisitorStatus = tappedRequest.Visitor_Status;
                string ReqDelFlag = tappedRequest.Visitor_RequestDelete;

                // A code containing a hyphen is passed through commonCls.BforeHyphen. The result
                // is sent both as the deleting user and as the employee code.
                string EmpNo = Settings.EMPCODE;
                if (EmpNo.Contains("-"))
                {
                    EmpNo = commonCls.BforeHyphen(EmpNo, "-");
                }

                string siteCode = Sitecode_;

                // A delete flag of "Y" means the request was deleted before. Only the statuses
                // "REQUEST APPROVE" and "APPROVAL PENDING" go on to the server call; any other
                // status is refused.
                if (ReqDelFlag.Equals("Y"))
                {
                    XFToast.ShortMessage("Request already deleted!"); return;
                }
                else if(!VisitorStatus.Equals("REQUEST APPROVE") && !VisitorStatus.Equals("APPROVAL PENDING"))
                {
                    XFToast.ShortMessage("Only pending request can be deleted!"); return;
                }

                // Task.Run unwraps the Task<int> from DeleteRequest, so the await ends only when
                // the call is done. The outcome is read from WebCallstat, not from the return
                // value.
                await Task.Run(() => DeleteRequest(commonCls.GetServiceLink(), EmpNo, VisitorGrpNo, VisitorNo, EmpNo, siteCode, "MOB"));
                if (WebCallstat == 0)
                {
                    XFToast.ShortMessage("Request Deleted Successfully!");

                    if (EmpNo != null)
                    {
                        waitCycleVisitorReq.IsVisible = true;
                        waitCycleVisitorReq.IsRunning = true;
                        VisitorviewReqlistView.IsVisible = false;
                        // The list is replaced with an empty one before CallViewVisitorReq runs.
                        // Whatever it holds afterwards is copied into a new ObservableCollection
                        // bound to the list view.
                        visitorviewReq_list = new List<VisitorViewRequest_Model>();
                        await Task.Run(() => CallViewVisitorReq(commonCls.GetServiceLink(), EmpNo, "MOB"));
                        if (WebCallstat == 0)
                        {
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                            VisitorviewReqlistView.IsVisible = true;

                            ObservableCollection<VisitorViewRequest_Model> _visitorviewReqobj = new ObservableCollection<VisitorViewRequest_Model>();
                            var Visitorview_objt1 = visitorviewReq_list.ToArray();
                            for (int k = 0; k < visitorviewReq_list.Count; k++) { _visitorviewReqobj.Add(Visitorview_objt1[k]); }
                            VisitorviewReqlistView.BindingContext = _visitorviewReqobj;
                        }
                        else
                        {
                            // On a failed reload the spinner stops but the list view stays hidden.
                            XFToast.ShortMessage(WebResponse);
                            waitCycleVisitorReq.IsVisible = false;
                            waitCycleVisitorReq.IsRunning = false;
                        }
                    }
                }
                else
                {
                    // WebResponse holds the message DeleteRequest set for its failure code.
                    XFToast.ShortMessage(WebResponse);
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 0 when the reply decrypts to "SUCCESS" in any letter case, -11 when it is empty,
        /// and -999 for any other text or an exception. It returns -99 when the reply parse fails
        /// with a message containing "task cancelled". WebCallstat always gets the same code, and
        /// WebResponse gets a message on every failure.
        /// </summary>
        private async Task<int> DeleteRequest(string srvcURL, string ReqDelBy, string VGrpNum, string VNum, string EmpCode, string siteCode, string callFrom)
        {
            try
            {
                // Field values go into the XML as given. The whole table is encrypted with
                // commonCls.EncryptString and sent as the DATA element of the SOAP body, with
                // DEVICE_ID left empty.
                string xmlRequest = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                xmlRequest += "<NewDataSet>";
                xmlRequest += "<Table>";
                xmlRequest += "<REQUEST_DELETE_BY>";
                xmlRequest += ReqDelBy;
                xmlRequest += "</REQUEST_DELETE_BY>";
                xmlRequest += "<VISITOR_GROUP_NO>";
                xmlRequest += VGrpNum;
                xmlRequest += "</VISITOR_GROUP_NO>";
                xmlRequest += "<VISITOR_NO>";
                xmlRequest += VNum;
                xmlRequest += "</VISITOR_NO>";
                xmlRequest += "<EMP_CODE>";
                xmlRequest += EmpCode;
                xmlRequest += "</EMP_CODE>";
                xmlRequest += "<SITE_CODE>";
                xmlRequest += siteCode;
                xmlRequest += "</SITE_CODE>";
                xmlRequest += "<CALL_FROM>";
                xmlRequest += callFrom;
                xmlRequest += "</CALL_FROM>";
                xmlRequest += "</Table>";
                xmlRequest += "</NewDataSet>";
                string soapString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">";
                soapString += "<soapenv:Header/>";
                soapString += "<soapenv:Body>";
                soapString += "<tem:VISITOR_REQUEST_DELETE_MOBILE>";
                soapString += "<tem:DATA>";
                soapString += commonCls.EncryptString(xmlRequest);
                soapString += "</tem:DATA>";
                soapString += "<tem:DEVICE_ID>";
                soapString += "</tem:DEVICE_ID>";
                soapString += "</tem:VISITOR_REQUEST_DELETE_MOBILE>";
                soapString += "</soapenv:Body>";
                soapString += "</soapenv:Envelope>";
                using (var client = new HttpClient())
                {
                    // When the 200-second timeout runs out, PostAsync throws
                    // TaskCanceledException, which the outer catch handles.
                    client.Timeout = TimeSpan.FromSeconds(200);
                    // The SOAPAction header is the service prefix plus the operation name, wrapped
                    // in double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "VISITOR_REQUEST_DELETE_MOBILE\"");
                    var content = new StringContent(soapString, Encoding.UTF8, "text/xml");
                    using (HttpResponseMessage responseData = await client.PostAsync(srvcURL, content))
                    {
                        string xmlResult = await responseData.Content.ReadAsStringAsync();
                        string Strval = "";
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(new StringReader(xmlResult)))
                            {
                                // ReadToFollowing moves to the first element with this name;
                                // ReadInnerXml then returns its content, which is decrypted.
                                reader.ReadToFollowing("VISITOR_REQUEST_DELETE_MOBILEResult");
                                string element = reader.ReadInnerXml();
                                Strval = commonCls.DecryptString(element);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any other parse exception is swallowed and leaves Strval empty,
                            // which ends as -11.
                            if (e.Message.Contains("task cancelled"))
                            {
                                WebResponse = "Server was not connected!!";
                                WebCallstat = -99;
                                return -99;
                            }
                        }
                        if (Strval != null && !Strval.Equals(""))
                        {
                            // The text is upper-cased before comparing, so "success" and "Success"
                            // also count.
                            if (Strval.ToUpper().Equals("SUCCESS"))
                            {
                                WebCallstat = 0;
                                return 0;
                            }
                            else
                            {
                                WebResponse = "Invalid Response Format";
                                WebCallstat = -999;
                                return -999;
                            }
                        }
                        else
                        {
                            WebResponse = "Blank Response";
                            WebCallstat = -11;
                            return -11;
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                WebResponse = ex.Message;
                // A message mentioning cancellation, as from a timeout, is replaced with a fixed
                // connection message.
                if (WebResponse.Contains("canceled"))
                {
                    WebResponse = "Not Connect with Server!!";
                }
                WebCallstat = -999;
                return -999;
            }
            catch (Exception ex)
            {
                // Any other failure passes its own exception text on to the caller's toast.
                WebResponse = ex.Message;
                WebCallstat = -999;
                return -999;
            }
        }
        //// for delete request

    }
}
