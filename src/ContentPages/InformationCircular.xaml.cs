/*
 * Loads a list of circulars from a SOAP web service and shows it on this page. Tapping a row saves
 * that row's picture and opens its PDF link. The constructor starts InitEventInfo, which checks
 * the network and the rights flag and then runs GetEventInfo on a background task. GetEventInfo
 * clears the EVENT_PHOTOS folder, sends an encrypted request, decrypts and parses the reply,
 * writes each row's image to that folder and fills EventInfo_list. It reports its outcome through
 * the shared fields webCallStat and webRespStr, which InitEventInfo reads after the await to
 * either bind the rows or show a toast.
 */
using System;
using TOWNSHIP_APP.Helpers;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using PCLStorage;
using System.Text;
using TOWNSHIP_APP.Interface;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationCircular : ContentPage
    {
        /// <summary>
        /// Rows parsed by GetEventInfo. InitEventInfo creates a new list before each fetch and
        /// reads it only after the background task has finished.
        /// </summary>
        List<DataModel.Eventinfo_Model> EventInfo_list;
        /// <summary>
        /// Outcome of the last fetch: 0 means rows were parsed, -11 means the service returned no
        /// records, and -99 means an unreadable reply or an exception. The value -1 is seen only
        /// before the first fetch finishes.
        /// </summary>
        int webCallStat = -1;
        /// <summary>
        /// Message that goes with a non-zero webCallStat; InitEventInfo shows it as a long toast.
        /// </summary>
        string webRespStr = "";

        Commons commonCls = new Commons();
        Checkstorage ch;

        /// <summary>
        /// Scratch values for the Table row being parsed. Each is overwritten on every row and set
        /// to "" when its element is missing, so no value carries over from the previous row.
        /// </summary>
        string ev_No = "";
        string ev_Name = "";
        string ev_Type = "";
        string ev_Date = "";
        string ev_StartDate = "";
        string ev_EndDate = "";
        string ev_Township = "";
        string ev_Image = "";
        string ev_Imagevalue = "";
        string ev_Facility = "";
        string ev_Remarks = "";
        string ev_PdfPath = "";


        /// <summary>
        /// Hold the parts of ENTRY_DATE while it is reordered into day/month/year.
        /// </summary>
        string day;
        string month;
        string year="";
        int count;

        /// <summary>
        /// The list stays hidden until a fetch succeeds. InitEventInfo is async void, so the
        /// constructor returns without waiting for the fetch to finish.
        /// </summary>
        public InformationCircular()
        {
            InitializeComponent();

            this.Title = "Information Circular";

            EventlistView.IsVisible = false;

            InitEventInfo();

        }
        /// <summary>
        /// Runs only when the network is available; without it a short toast is shown. When the
        /// rights flag is false nothing happens and no message is shown.
        /// </summary>
        private async void InitEventInfo()
        {
            if (commonCls.IsNetworkAvailable())
            {
                if (Settings.isKey_Rights_Status)
                {
                    EventInfo_list = new List<DataModel.Eventinfo_Model>();
                    var siteName = Settings.SITENAME.ToUpper();
                    // The site code is the first three characters of the upper-cased site name, so
                    // "NORTHFIELD" becomes "NOR". A name shorter than three characters makes
                    // Substring throw here, outside any try block.
                    string strsite = siteName.Substring(0, 3);
                    waitCycleInfo.IsVisible = true;
                    waitCycleInfo.IsRunning = true;
                    // Task.Run keeps the parsing and file writes off the UI thread. The returned
                    // code is not used; the branches below read webCallStat, which GetEventInfo
                    // sets before it returns.
                    await Task.Run(() => GetEventInfo(commonCls.GetServiceLink(), strsite));
                    waitCycleInfo.IsRunning = false;
                    waitCycleInfo.IsVisible = false;
                    // Both non-zero branches do the same thing: they show webRespStr as a long
                    // toast.
                    if (webCallStat == 0)
                    {
                        EventlistView.IsVisible = true;

                        // The rows are copied into an ObservableCollection, and that collection
                        // becomes the page's BindingContext.
                        var Eventlist = new ObservableCollection<DataModel.Eventinfo_Model>();

                        for (int i = 0; i < EventInfo_list.Count; i++)
                        {
                            Eventlist.Add(EventInfo_list.ToArray()[i]);
                        }

                        BindingContext = Eventlist;
                    }
                    else if (webCallStat == -11 || webCallStat == -99)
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
                XFToast.ShortMessage("No Internet Connection !!");
            }
        }
        /// <summary>
        /// Builds the request, posts it, and turns each Table element of the decrypted reply into
        /// an Eventinfo_Model in EventInfo_list. It sets webCallStat and webRespStr on every path
        /// and returns the same code.
        /// </summary>
        private async Task<int> GetEventInfo(string srvcURL, string Sitename_)
        {
            try
            {
                // The photo folder is deleted and created again on each fetch, so it holds only
                // images from the current reply.
                var folderName = "EVENT_PHOTOS";
                var folder = FileSystem.Current.LocalStorage;

                if (await folder.CheckExistsAsync(folderName) == ExistenceCheckResult.FolderExists)
                {
                    var existingFolder = await folder.GetFolderAsync(folderName);
                    await existingFolder.DeleteAsync();
                }

                folder = await folder.CreateFolderAsync(folderName, CreationCollisionOption.ReplaceExisting);


                // The inner request names the site and marks the call as coming from mobile. It is
                // encrypted by Commons.EncryptString and carried as the DATA element of the SOAP
                // envelope, with an empty DEVICE_ID.
                string req = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                req += "<NewDataSet>";
                req += "<Table>";
                req += "<SITE_CODE>" + Sitename_ + "</SITE_CODE>";
                req += "<CALL_FROM>" + "MOB" + "</CALL_FROM>";
                req += "</Table>";
                req += "</NewDataSet>";
                string str;
                str = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">"
                    + "<soapenv:Header/>"
                    + "<soapenv:Body>"
                    + "<tem:EVENT_INFO_VIEW_MOBILE>"
                    + "<tem:DATA>"
                    + commonCls.EncryptString(req)
                    + "</tem:DATA>"
                    + "<tem:DEVICE_ID>"
                    + ""
                    + "</tem:DEVICE_ID>"
                    + "</tem:EVENT_INFO_VIEW_MOBILE>"
                    + "</soapenv:Body>"
                    + "</soapenv:Envelope>";

                using (var client = new HttpClient())
                {
                    // The request may wait up to 200 seconds. A timeout or network failure in
                    // PostAsync is caught by the outer catch and reported as -99 with the
                    // exception's message.
                    client.Timeout = TimeSpan.FromSeconds(200);

                    // The SOAPAction header is the service's action prefix followed by the
                    // operation name, wrapped in double quotes.
                    client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "EVENT_INFO_VIEW_MOBILE\"");
                    var content = new StringContent(str, Encoding.UTF8, "text/xml");
                    using (var res = await client.PostAsync(srvcURL, content))
                    {
                        // The body is read whatever the HTTP status is, so an error page also goes
                        // through the parsing below.
                        string data = await res.Content.ReadAsStringAsync();
                        string svcrespo = "";
                        try
                        {
                            using (XmlReader svcRes = XmlReader.Create(new StringReader(data)))
                            {
                                // The reader moves to the first element named
                                // EVENT_INFO_VIEW_MOBILEResult. The element's inner XML is the
                                // encrypted payload, and Commons.DecryptString turns it back into
                                // a NewDataSet document.
                                svcRes.ReadToFollowing("EVENT_INFO_VIEW_MOBILEResult");
                                string responseString = svcRes.ReadInnerXml();
                                svcrespo = commonCls.DecryptString(responseString);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A reply that cannot be read is reported as -99, not as "No Record Found".
                            if (ex.Message.Contains("task cancelled"))
                            {
                                webRespStr = "Server was not connected!!";
                            }
                            else
                            {
                                webRespStr = "Invalid format of response from Server.";
                            }
                            webCallStat = -99;
                            return webCallStat;
                        }
                        // A null or empty reply, an empty "<NewDataSet />", or any reply
                        // containing a MSG element is treated as having no records and gives -11.
                        if (svcrespo != null && !svcrespo.Equals("") && !svcrespo.Equals("<NewDataSet />") && !svcrespo.Contains("<MSG>"))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(XmlReader.Create(new StringReader(svcrespo)));
                            // GetElementsByTagName matches NewDataSet elements at any depth,
                            // including the root.
                            XmlNodeList data_collection = doc.GetElementsByTagName("NewDataSet");
                            if (data_collection.Count > 0)
                            {
                                foreach (XmlNode dataSetNode in data_collection)
                                {
                                    XmlElement dataSet = (XmlElement)dataSetNode;
                                    XmlNodeList tableNodes = dataSet.GetElementsByTagName("Table");
                                    if (tableNodes.Count >= 0)
                                    {
                                        // Each Table element becomes one model row, in document
                                        // order. For each field the code checks HasElement and
                                        // then takes the trimmed text of the first matching
                                        // descendant.
                                        foreach (XmlNode tableNode in tableNodes)
                                        {
                                            if (commonCls.HasElement(tableNode, "EventNo"))
                                            {
                                                ev_No = ((XmlElement)tableNode).GetElementsByTagName("EventNo")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_No = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "InfoName"))
                                            {
                                                ev_Name = ((XmlElement)tableNode).GetElementsByTagName("InfoName")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_Name = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "InfoType"))
                                            {
                                                ev_Type = ((XmlElement)tableNode).GetElementsByTagName("InfoType")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_Type = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "ENTRY_DATE"))
                                            {
                                                ev_Date = ((XmlElement)tableNode).GetElementsByTagName("ENTRY_DATE")[0].InnerText.Trim();
                                                // ENTRY_DATE is read by position: characters 0–3 are
                                                // the year, 5–6 the month and 8–9 the day. A value
                                                // in the form YYYY-MM-DD... becomes DD/MM/YYYY. A
                                                // value shorter than ten characters throws, and the
                                                // outer catch turns that into -99.
                                                day = (ev_Date).Substring(8, 2);
                                                month = (ev_Date).Substring(5, 2);
                                                year = (ev_Date).Substring(0, 4);
                                                ev_Date = day + "/" + month + "/" + year;
                                            }
                                            else
                                            {
                                                ev_Date = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "InfoStartDate"))
                                            {
                                                // Start and end dates are kept exactly as the
                                                // service sends them. MyItemTapped later uses the
                                                // start date in the saved image's file name.
                                                ev_StartDate = ((XmlElement)tableNode).GetElementsByTagName("InfoStartDate")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_StartDate = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "InfoEndDate"))
                                            {
                                                ev_EndDate = ((XmlElement)tableNode).GetElementsByTagName("InfoEndDate")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_EndDate = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "Township"))
                                            {
                                                ev_Township = ((XmlElement)tableNode).GetElementsByTagName("Township")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_Township = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "Facility"))
                                            {
                                                // Facility and remarks get a trailing "*" when
                                                // present, so an element that is present but empty
                                                // yields "*", while a missing element yields "".
                                                ev_Facility = ((XmlElement)tableNode).GetElementsByTagName("Facility")[0].InnerText.Trim() + "*";
                                            }
                                            else
                                            {
                                                ev_Facility = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "InfoRemarks"))
                                            {
                                                ev_Remarks = ((XmlElement)tableNode).GetElementsByTagName("InfoRemarks")[0].InnerText.Trim() + "*";
                                            }
                                            else
                                            {
                                                ev_Remarks = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "DOC"))
                                            {
                                                // DOC holds base64 image data. It is decoded and
                                                // written to IMG_<EventNo>.png in the fresh folder.
                                                // Two rows with the same EventNo share one file, and
                                                // the later row's image replaces the earlier one.
                                                // Data that is not valid base64 throws
                                                // FormatException, which ends the fetch with -99.
                                                ev_Image = ((XmlElement)tableNode).GetElementsByTagName("DOC")[0].InnerText.Trim();
                                                ev_Imagevalue = ev_Image;
                                                string filename = "IMG_" + ev_No + ".png";

                                               var  file= await folder.CreateFileAsync(filename, CreationCollisionOption.ReplaceExisting);

                                                using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                                {
                                                    stream.Write(Convert.FromBase64String(ev_Image), 0, Convert.FromBase64String(ev_Image).Length);
                                                }

                                                
                                                // Event_Image now points at the cached file for
                                                // display, while Event_ImageValue keeps the base64
                                                // text for MyItemTapped.
                                                ev_Image= file.Path;

                                            }
                                            else
                                            {
                                                // Rows without DOC show this bundled placeholder
                                                // and have no image value to save.
                                                ev_Image = "BlankImg.png";
                                                ev_Imagevalue = "";
                                            }
                                            if (commonCls.HasElement(tableNode, "PDF_PATH"))
                                            {
                                                // PDF_PATH is stored unchanged; MyItemTapped opens
                                                // it as a URI.
                                                ev_PdfPath = ((XmlElement)tableNode).GetElementsByTagName("PDF_PATH")[0].InnerText.Trim();
                                            }
                                            else
                                            {
                                                ev_PdfPath = "";
                                            }
                                            // Rows are added as they are parsed. If a later row
                                            // throws, the rows already added stay in the list, but
                                            // the status becomes -99 and InitEventInfo does not
                                            // show them.
                                            EventInfo_list.Add(new DataModel.Eventinfo_Model
                                            {
                                                Event_No = ev_No,
                                                Event_Name = ev_Name,
                                                Event_Type = ev_Type,
                                                Event_Date = ev_Date,
                                                Event_StartDate = ev_StartDate,
                                                Event_EndDate = ev_EndDate,
                                                Event_Town = ev_Township,
                                                Event_Image = ev_Image,
                                                Event_ImageValue = ev_Imagevalue,
                                                Event_Facility = ev_Facility,
                                                Event_Remarks = ev_Remarks,
                                                Event_PDFLink = ev_PdfPath,
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // Same -99 outcome as a reply that fails to decode.
                                        webRespStr = "Invalid format of response from Server.";
                                        webCallStat = -99;
                                        return webCallStat;
                                    }
                                }
                            }
                            else
                            {
                                // A decrypted reply with no NewDataSet element gives -99.
                                webRespStr = "Invalid format of response from Server.";
                                webCallStat = -99;
                                return webCallStat;
                            }
                        }
                        else
                        {
                            // Reported with its own code so that an empty result can be told apart
                            // from a failure.
                            webRespStr = "No Record Found!!";
                            webCallStat = -11;
                            return webCallStat;
                        }
                    }
                }
                // Success is reported only after every NewDataSet and Table element has been
                // processed without an exception.
                webCallStat = 0;
                return webCallStat;
            }
            catch (Exception ex)
            {
                // Any other exception, including XML load errors, file system errors and
                // HttpClient failures, ends up here. Its message is what the user sees.
                webCallStat = -99;
                webRespStr = ex.Message;
                return webCallStat;
            }
        }
        /// <summary>
        /// Handles a tap on a list row. It first tries to save the row's picture through the
        /// platform's IFiles service and then opens the row's PDF link.
        /// </summary>
        private void MyItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The tapped item must be an Eventinfo_Model; any other item throws
                // InvalidCastException, which the catch below reports.
                var viewmodel = (DataModel.Eventinfo_Model)e.Item;

                string imageValue = viewmodel.Event_ImageValue;

                string event_No = viewmodel.Event_No;

                string event_StartDate = viewmodel.Event_StartDate;

                // The file name is the event number plus the start date with its slashes removed.
                // The image data passed is the raw base64 value, not the cached file path. A row
                // without a picture saves nothing.
                if (!imageValue.Equals(""))
                {
                    // When WriteImgefile returns false, a toast is shown and the link is still
                    // opened. When it throws, the link step is skipped. For event number E7 with
                    // start date dd/mm/yyyy, the file name is E7_ddmmyyyy.png.
                    if (DependencyService.Get<IFiles>().WriteImgefile(event_No + "_" + event_StartDate.Replace("/", "") + ".png", imageValue))
                    {
                        XFToast.ShortMessage("Event Image saved in 'TOWNSHIP_DOWNLOADS'");
                    }
                    else
                    {
                        XFToast.ShortMessage("Unable to save Event Image");
                    }
                }

                var link = viewmodel.Event_PDFLink;
                // A blank PDF_PATH means the row has no document to open. A value that is not an
                // absolute URI makes System.Uri throw, and the catch below shows its message.
                if (!link.Equals(""))
                {
                    // Device.OpenUri hands the link to the platform, which opens it outside the
                    // app.
                    Device.OpenUri(new System.Uri(link));
                }



            }
            catch (Exception exc)
            {
                // Every tap failure, such as a missing IFiles implementation or a bad link, is
                // shown to the user.
                XFToast.ShortMessage(exc.Message);
            }
        }

    }
}
