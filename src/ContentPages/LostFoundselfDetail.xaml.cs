/*
 * Shows the signed-in employee's own lost-and-found entries in a popup. The entries come from a
 * SOAP service. The constructor starts InitlostFound, which checks connectivity, prepares the
 * employee code and runs GetLostFoundInfo on a worker thread. That method posts an encrypted XML
 * request, decrypts and parses the reply into selfLostfoundlist, and reports its outcome through
 * the shared fields webCallStat and webResponse. InitlostFound reads those fields afterwards to
 * either bind the entries or show a toast.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using TOWNSHIP_APP.DataModel;
using TOWNSHIP_APP.Helpers;
namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LostFoundselfDetail : Rg.Plugins.Popup.Pages.PopupPage
    {
		List<LostFound_Model> selfLostfoundlist;
	    Commons commonCls = new Commons();
		/// <summary>
		/// Only GetLostFoundInfo writes this, and InitlostFound reads it only after awaiting that
		/// method.
		/// </summary>
		int webCallStat = -1;       // web call result status: -1: no data, 0: success, -11: no record, -99: invalid response, -999: exception
		String webResponse = "";   // web call response message
		public LostFoundselfDetail()
		{
			InitializeComponent();
			// InitlostFound is async void, so the constructor continues at its first await:
			// IsPopUp is set before the entries arrive, and any exception is swallowed inside it.
			InitlostFound();
            Settings.IsPopUp = true;
        }

        private async void InitlostFound()
        {
			try
			{
				if (commonCls.IsNetworkAvailable())
				{
					selfLostfoundlist = new List<LostFound_Model>();
					// The uppercased code is replaced by what BforeHyphen returns only when that
					// result is non-empty; otherwise the full code is sent.
					string epcode = Settings.EMPCODE.ToUpper();
					if (epcode.Contains("-"))
					{
						string epcd = commonCls.BforeHyphen(epcode, "-");
						if (epcd != null && !epcd.Equals(""))
						{
							epcode = epcd;
						}
					}
					// Task.Run unwraps the async lambda's Task<int>, so this await lasts until the
					// reply is parsed and the status fields are set; the returned int itself is
					// discarded.
					await Task.Run(() => GetLostFoundInfo(commonCls.GetServiceLink(), epcode, "MOB"));
					if (webCallStat == 0)       // successfully data get
					{
						SelfLostFoundlistView.IsVisible = true;
						ObservableCollection<LostFound_Model> obslostlist = new ObservableCollection<LostFound_Model>();
						LostFound_Model[] selfLostfoundArray = selfLostfoundlist.ToArray();
						// Copies the parsed entries into an ObservableCollection; the array and
						// the list have the same count.
						for (int mi = 0; mi < selfLostfoundlist.Count; mi++)
						{
							obslostlist.Add(selfLostfoundArray[mi]);
						}


						this.BindingContext = obslostlist;
					}
					else if (webCallStat == -11 || webCallStat == -99)      // data not found/web exception
					{

						// The -11 and -99 branches both toast whatever message GetLostFoundInfo
						// stored.
						XFToast.LongMessage(webResponse);
					}
					else       // data not found/web exception
					{

						XFToast.LongMessage(webResponse);
					}
				}
				else
				{

					XFToast.LongMessage("No Internet Connection !!");
				}
			}
			catch (Exception ex) { }
        }

        /// <summary>
        /// Returns the same code it writes to webCallStat: 0 with entries, -1 with none, -11 for an
        /// empty reply, -99 for an unexpected shape, -999 for any thrown exception.
        /// </summary>
        private async Task<int> GetLostFoundInfo(String srvcURL, String epcode, String callfrom)
		{
			try
			{
				string sr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
				sr += "<NewDataSet>";
				sr += "<Table>";
				sr += "<EMP_CODE>";
				sr += epcode;
				sr += "</EMP_CODE>";
				sr += "<CALL_FROM>";
				sr += callfrom;
				sr += "</CALL_FROM>";
				sr += "</Table>";
				sr += "</NewDataSet>";
				// The inner XML is encrypted with commonCls.EncryptString and sent as the DATA
				// element; DEVICE_ID is left empty.
				string PostData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" + "<soapenv:Body>" + "<tem:LOST_AND_FOUND_SELF_ENTRY_MOBILE>" + "<tem:DATA>" + commonCls.EncryptString(sr) + "</tem:DATA>" + "<tem:DEVICE_ID>" + "</tem:DEVICE_ID>" + "</tem:LOST_AND_FOUND_SELF_ENTRY_MOBILE>" + "</soapenv:Body>" + "</soapenv:Envelope>";
				using (var client = new HttpClient())
				{
					client.Timeout = TimeSpan.FromSeconds(200);
					client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "LOST_AND_FOUND_SELF_ENTRY_MOBILE" + "\"");
					var content = new StringContent(PostData, Encoding.UTF8, "text/xml");
					// A timeout or connection failure here escapes to the outer catch and becomes
					// -999, with the exception message shown.
					using (var responseData = await client.PostAsync(srvcURL, content))
					{
						string data = await responseData.Content.ReadAsStringAsync();
						String resulval = "";
						// If reading or decrypting fails, resulval stays empty, so flow reaches
						// the no-record branch, which sets webResponse to "No Record Found!!".
						try
						{

							using (XmlReader reader = XmlReader.Create(new StringReader(data)))
							{
								reader.ReadToFollowing("LOST_AND_FOUND_SELF_ENTRY_MOBILEResult");
								String str = reader.ReadInnerXml();
								// The decrypted reply is uppercased, so every tag lookup below
								// uses upper-case names such as NEWDATASET and TABLE.
								resulval = commonCls.DecryptString(str).ToUpper();
							}
						}
						catch (Exception E)
						{
							if(E.Message.Contains("task cancelled"))
							{
								webResponse = "Server was not connected!!";
							}
						}
						// An empty decrypted reply, or the self-closing "<NEWDATASET />", counts
						// as no rows and yields -11.
						if (resulval != null && !resulval.Equals("") && !resulval.Equals("<NEWDATASET />"))
						{
							XmlDocument docNode = new XmlDocument();
							docNode.Load(XmlReader.Create(new StringReader(resulval)));
							XmlNodeList cdNodes = docNode.GetElementsByTagName("NEWDATASET");
							if (cdNodes.Count > 0)
							{
								foreach (XmlNode node in cdNodes)
								{
									// A NEWDATASET node without TABLE children returns -99 at
									// once, even if rows from an earlier node were already added
									// to the list.
									XmlNodeList ctNl = ((XmlElement)node).GetElementsByTagName("TABLE");
									if (ctNl.Count > 0)
									{
										foreach (XmlNode ctNode in ctNl)
										{
											// Each field defaults to "-" when its element is
											// missing, so a TABLE with no known children still
											// adds an entry of all dashes.
											String reqtype = "", inform = "", dated = "", timed = "", location = "", township = "", remarks = "";
											if (commonCls.HasElement(ctNode, "REQTYPE"))
											{
												reqtype = ((XmlElement)ctNode).GetElementsByTagName("REQTYPE")[0].InnerText.Trim();
											}                                                                  
											else
											{
												reqtype = "-";
											}
											if (commonCls.HasElement(ctNode, "INFORMATION"))
											{
												inform = ((XmlElement)ctNode).GetElementsByTagName("INFORMATION")[0].InnerText.Trim();
											}
											else
											{
												inform = "-";
											}
											if (commonCls.HasElement(ctNode, "DATE"))
											{
												dated = ((XmlElement)ctNode).GetElementsByTagName("DATE")[0].InnerText.Trim();
											}
											else
											{
												dated = "-";
											}
											if (commonCls.HasElement(ctNode, "TIME"))
											{
												timed = ((XmlElement)ctNode).GetElementsByTagName("TIME")[0].InnerText.Trim();
											}
											else
											{
												timed = "-";
											}
											if (commonCls.HasElement(ctNode, "LOCATION"))
											{
												location = ((XmlElement)ctNode).GetElementsByTagName("LOCATION")[0].InnerText.Trim();
											}
											else
											{
												location = "-";

											}
											if (commonCls.HasElement(ctNode, "REMARKS"))
											{
												remarks = ((XmlElement)ctNode).GetElementsByTagName("REMARKS")[0].InnerText.Trim();
											}
											else
											{
												remarks = "-";
											}
											if (commonCls.HasElement(ctNode, "TOWNSHIP"))
											{
												township = ((XmlElement)ctNode).GetElementsByTagName("TOWNSHIP")[0].InnerText.Trim();
											}
											else
											{
												township = "-";
											}
											selfLostfoundlist.Add(new LostFound_Model()
											{
												Request_Type_LF = reqtype,
												Info_LF = inform,
												Date_LF = dated,
												Time_LF = timed,
												Location_LF = location,
												Remarks_LF = remarks,
												Township_LF = township
											});
										}
									}
									else
									{
										//failure
										webResponse = "Invalid format of response from Server.";
										webCallStat = -99;
										return -99;
									}
								}
							}
							else
							{
								//failure
								webResponse = "Invalid format of response from Server.";
								webCallStat = -99;
								return -99;
							}
						}
						else
						{
							//failure
							webResponse = "No Record Found!!";
							webCallStat = -11;
							return -11;
						}
					}
				}
				// A reply whose rows gave no items leaves the status at -1; the caller's toast then
				// shows whatever webResponse already holds.
				if (selfLostfoundlist.Count != 0)
				{
					webCallStat = 0;
					return 0;
				}
				webCallStat = -1;
				return -1;
			}
			catch (Exception ex)
			{
				// Covers failed requests and malformed decrypted XML passed to docNode.Load.
				webResponse = ex.Message;
				webCallStat = -999;
				return -999;
			}
		}
		/// <summary>
		/// Clears IsPopUp only after the pop succeeds; if PopPopupAsync throws, the flag stays
		/// true.
		/// </summary>
		async void OnClose_self(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PopPopupAsync();
                Settings.IsPopUp = false;
            }
			catch(Exception ex){ }
		}
    }

  
}
