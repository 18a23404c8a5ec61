/*
 * Runs a lost-and-found page that loads the user's sites, lets the user submit a lost or found
 * report, and lists the reports for a chosen site and type, all through encrypted SOAP calls. The
 * constructor starts InitSiteInfo, which fills the parallel township_Code and township_NameList
 * lists that both site pickers index into. Each request is a small XML dataset that is encrypted
 * into a SOAP envelope and posted; the reply is then decrypted and upper-cased before it is
 * parsed. The Get methods report through the shared webCallStat and webResponse fields, which each
 * caller reads after awaiting. In those fields 0 means success and negative values mean failure,
 * with -11 for no record, -99 for a malformed response and -999 mostly for exceptions. The entry
 * and view panels write the same selected-site and selected-type fields, so each action re-reads
 * its own pickers first.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace TOWNSHIP_APP.ContentPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LostandFound : ContentPage
	{
		Helpers.Commons commonCls = new Helpers.Commons();
		/// <summary>
		/// Selected site name, type label and site code. Both the entry pickers and the view
		/// pickers write these, so whichever panel changed last wins until an action re-reads its
		/// own pickers.
		/// </summary>
		string slectedTownship = "";
		string slectedLostfound = "";
		string slectedSitecode = "";

		/// <summary>
		/// Entry values captured by OnSaveButtonClick just before the save request is built;
		/// newslected_Date is in dd/MM/yyyy and newslected_Time is in HH:mm.
		/// </summary>
		string location = "";
		string materialInfo = "";
		string newslected_Date = "";
		string newslected_Time = "";
		string remarks = "";

		/// <summary>
		/// Result code and message of the last web call. They are set inside the Get methods on a
		/// worker thread and read by the UI handlers after their await completes. The code starts
		/// at -1, so a status that was never set counts as failure.
		/// </summary>
		int webCallStat = -1;
		string webResponse = "";
		/// <summary>
		/// Parallel lists filled by GetSiteInfo. Index i of the name list, which both site pickers
		/// show, matches index i of the code list, so a picker's SelectedIndex is used directly to
		/// look up the site code.
		/// </summary>
		List<String> township_Code = new List<string>();
		List<String> township_NameList = new List<string>();

		/// <summary>
		/// Rows of the last list request. The list is replaced with a new, empty one before each
		/// request and whenever a view picker changes, and GetAllLostFoundInfo then appends to it.
		/// </summary>
		List<DataModel.LostFound_Model> allLostfoundlist;
		string lostFoundFlag = "";
		/// <summary>
		/// Re-entry guards, set while a popup push or a save is running, so that a second tap
		/// returns at once.
		/// </summary>
		bool ListFlag;
		bool SaveFlag;

		public LostandFound()
		{
			InitializeComponent();
			Title = "Lost And Found";

			// Both entry pickers share one handler, which re-reads both pickers on every change;
			// the view pickers have their own handlers that also hide stale results.
			datepicker.DateSelected += Datechange;
			pick_TownShiplostfound.SelectedIndexChanged += OnPickervaluechanged;
			pick_LostFound.SelectedIndexChanged += OnPickervaluechanged;
			pick_TownShiplostfound_view.SelectedIndexChanged += OnPicTownship_view_Change;
			pick_LostFound_view.SelectedIndexChanged += OnPicLF_view_Change;

			LostFoundAlllistView.IsVisible = false;
			// These two labels are compared literally later: "Found list" maps to INFO_TYPE F and
			// anything else maps to L.
			List<String> lostFoundlist = new List<String> { "Lost list", "Found list" };
			pick_LostFound.ItemsSource = lostFoundlist;
			pick_LostFound_view.ItemsSource = lostFoundlist;
			// Started without awaiting, since a constructor cannot await; the site pickers stay
			// empty until the call finishes.
			InitSiteInfo();

			var device = Device.Idiom;
			if (device == TargetIdiom.Tablet)
			{
				Edt_Remarks.WidthRequest = 350;
			}
		}

		private async void InitSiteInfo()
		{
			try
			{
				if (commonCls.IsNetworkAvailable())
				{
					// When the employee code contains a hyphen, the part that BforeHyphen returns
					// is sent instead, but only if it is non-empty; otherwise the full code is
					// kept.
					string epcode = Helpers.Settings.EMPCODE;
					if (epcode.Contains("-"))
					{
						var epcd = commonCls.BforeHyphen(epcode, "-");
						if (epcd != null && !epcd.Equals(""))
						{
							epcode = epcd;
						}
					}
					// Task.Run with an async delegate returns a task that completes only when
					// GetSiteInfo itself completes, so webCallStat is final when the next line
					// reads it. The continuation returns to the calling context, where the pickers
					// are set. The returned int is ignored in favour of the shared status field.
					await Task.Run(() =>
					{
						return GetSiteInfo(commonCls.GetServiceLink(), epcode, "MOB");
					});

					if (webCallStat == 0)
					{
						// Both pickers share the same list instance, so their indexes line up with
						// township_Code.
						pick_TownShiplostfound.ItemsSource = township_NameList;
						pick_TownShiplostfound_view.ItemsSource = township_NameList;
					}
					else
					{
						Helpers.XFToast.ShortMessage(webResponse);
					}
				}
				else
				{
					Helpers.XFToast.ShortMessage("No Internet Connection!!");
				}
			}
			catch (Exception ex)
			{
				Helpers.XFToast.ShortMessage(ex.Message + "Err");
			}
		}

		/// <summary>
		/// Requests the sites available to the employee and appends each returned row's code and
		/// name to the parallel lists. It returns the status it also stores in webCallStat.
		/// </summary>
		private async Task<int> GetSiteInfo(string srvcURL, string epcode, string callfrm)
		{
			try
			{
				// Request dataset: one Table row naming the employee, the menu label, the app code
				// and the caller tag. The whole dataset is encrypted before it goes into the
				// envelope.
				string ARMXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
				ARMXML += "<NewDataSet>";
				ARMXML += "<Table>";
				ARMXML += "<EMP_CODE>";
				ARMXML += epcode;
				ARMXML += "</EMP_CODE>";
				ARMXML += "<MENU_LABEL>";
				ARMXML += "Lost and Found Entry%";
				ARMXML += "</MENU_LABEL>";
				ARMXML += "<APP_CODE>";
				ARMXML += "LF";
				ARMXML += "</APP_CODE>";
				ARMXML += "<CALL_FROM>";
				ARMXML += callfrm;
				ARMXML += "</CALL_FROM>";
				ARMXML += "</Table>";
				ARMXML += "</NewDataSet>";

				// The namespace, the SOAP action prefix and the service URL all come from Commons.
				// The operation name SITE_MST_MOBILE must match in the body element, the
				// SOAPAction header and the result element read below.
				string strsoapenv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" +
					"<soapenv:Body>" + "<tem:SITE_MST_MOBILE>" +
					"<tem:DATA>" + commonCls.EncryptString(ARMXML) + "</tem:DATA>" + "<tem:DEVICE_ID>" +
					Helpers.Settings.DEVICE_ID + "</tem:DEVICE_ID>" + "</tem:SITE_MST_MOBILE>" +
					"</soapenv:Body>" + "</soapenv:Envelope>";
				// A new HttpClient is created for each call and disposed with the using block. The
				// 200-second timeout covers the post and the buffered read of the reply.
				using (var client = new HttpClient())
				{
					//timeout
					client.Timeout = TimeSpan.FromSeconds(200);

					//generate soap action
					client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "SITE_MST_MOBILE" + "\"");
					var content = new StringContent(strsoapenv, Encoding.UTF8, "text/xml");

					//api call
					using (var responseData = await client.PostAsync(srvcURL, content))
					{
						//response
						string result = await responseData.Content.ReadAsStringAsync();
						string decodeConString = "";
						try
						{
							// The response is scanned for the result element and its inner XML is
							// decrypted. Upper-casing the plaintext is why every tag name below,
							// and every site name shown in the pickers, is in capitals.
							using (XmlReader reader = XmlReader.Create(new StringReader(result)))
							{
								reader.ReadToFollowing("SITE_MST_MOBILEResult");
								string rowdata = reader.ReadInnerXml();
								decodeConString = commonCls.DecryptString(rowdata).ToUpper();

							}
						}
						catch (Exception ex)
						{
							// Only an exception whose message contains this text stops here; it
							// returns -1 without changing webCallStat. Any other parse or decrypt
							// failure leaves decodeConString empty, which the next check reports
							// as No Record Found with -11.
							if (ex.Message.Contains("task cancelled"))
							{
								webResponse = "Server was not connected!!";
								return -1;
							}
						}

						// An empty decrypt result, or an empty dataset that reads exactly
						// <NEWDATASET /> once upper-cased, counts as no record.
						if (decodeConString != null && !decodeConString.Equals("") && !decodeConString.Equals("<NEWDATASET />"))
						{
							XmlDocument docNode = new XmlDocument();
							docNode.Load(XmlReader.Create(new StringReader(decodeConString)));
							XmlNodeList nl = docNode.GetElementsByTagName("NEWDATASET");
							if (nl.Count > 0)
							{
								foreach (XmlNode nde in nl)
								{
									// GetElementsByTagName searches all descendants, so TABLE rows
									// at any depth under this NEWDATASET are read.
									XmlNodeList tabNodelst = ((XmlElement)nde).GetElementsByTagName("TABLE");
									if (tabNodelst.Count > 0)
									{
										foreach (XmlNode inrtab in tabNodelst)
										{
											// A row missing SITE_CODE or SITE_NAME still adds an
											// empty string to both lists. This keeps the two lists
											// the same length and their indexes aligned.
											string saveSitecode = "";
											string saveTownship = "";

											if (commonCls.HasElement(inrtab, "SITE_CODE"))
											{
												saveSitecode = ((XmlElement)inrtab).GetElementsByTagName("SITE_CODE")[0].InnerText.Trim();
											}
											else
											{
												saveSitecode = "";
											}

											if (commonCls.HasElement(inrtab, "SITE_NAME"))
											{
												saveTownship = ((XmlElement)inrtab).GetElementsByTagName("SITE_NAME")[0].InnerText.Trim();
											}
											else
											{
												saveTownship = "";
											}

											township_Code.Add(saveSitecode);
											township_NameList.Add(saveTownship);
										}

										// The first NEWDATASET that yields rows ends the call with
										// success.
										if (township_Code.Count == 0 || township_NameList.Count == 0)
										{
											continue;
										}
										else
										{
											webCallStat = 0;
											return 0;
										}
									}
									else
									{
										// A NEWDATASET with no TABLE rows fails the whole call
										// with -99.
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
							webResponse = "No Record Found!!";
							webCallStat = -11;
							return -11; //no record found
						}
					}
				}

				// Reached only when no NEWDATASET node yielded rows.
				if (township_Code.Count == 0 || township_NameList.Count == 0)
				{
					webCallStat = -1;
					return -1;
				}
				else
				{
					webCallStat = 0;
					return 0;
				}
			}
			catch (Exception ex)
			{
				// Exceptions, including an HTTP failure or the client timeout, store their message
				// for the caller to toast.
				webResponse = ex.Message;
				webCallStat = -999;
				return -999;
			}
		}

		/// <summary>
		/// Turning entry on shows its panel, hides the view panel and the result list, and switches
		/// the view toggle off. That switch fires Info_view_switch with false, which only hides the
		/// view panel again. Turning entry off hides just its own panel, so both panels can be
		/// hidden at once.
		/// </summary>
		void Info_entry_switch(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
		{
			if (e.Value == true)
			{
				InfoEntryStack.IsVisible = true;
				InfoViewStack.IsVisible = false;
				if (Infoview.IsToggled == true)
				{
					Infoview.IsToggled = false;
				}
				LostFoundAlllistView.IsVisible = false;
			}
			else
			{
				InfoEntryStack.IsVisible = false;
			}
		}

		/// <summary>
		/// Mirror of Info_entry_switch for the view panel: showing it forces the entry toggle off
		/// and hides the result list.
		/// </summary>
		void Info_view_switch(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
		{
			if (e.Value == true)
			{
				InfoViewStack.IsVisible = true;
				InfoEntryStack.IsVisible = false;
				if (Infoentry.IsToggled == true)
				{
					Infoentry.IsToggled = false;
				}
				LostFoundAlllistView.IsVisible = false;
			}
			else
			{
				InfoViewStack.IsVisible = false;
			}
		}

		/// <summary>
		/// A negative index means nothing is selected, as after Clear, and the stored value is then
		/// left unchanged. Example: choosing the third site sets slectedSitecode to
		/// township_Code[2].
		/// </summary>
		void OnPickervaluechanged(object sender, EventArgs e)
		{
			if (pick_TownShiplostfound.SelectedIndex >= 0)
			{
				var selectedIndex = pick_TownShiplostfound.SelectedIndex;
				slectedTownship = pick_TownShiplostfound.SelectedItem.ToString();
				slectedSitecode = township_Code.ElementAt(selectedIndex);
			}

			if (pick_LostFound.SelectedIndex >= 0)
			{
				slectedLostfound = pick_LostFound.SelectedItem.ToString();
			}
		}


		/// <summary>
		/// The format's "/" follows the device culture's date separator here. OnSaveButtonClick
		/// recomputes newslected_Date from the picker with the invariant culture before sending, so
		/// this value is replaced on save. Parse errors are swallowed.
		/// </summary>
		void Datechange(object sender, Xamarin.Forms.DateChangedEventArgs e)
		{
			try
			{
				newslected_Date = DateTime.Parse(e.NewDate.ToShortDateString()).ToString("dd/MM/yyyy");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The flag is cleared once PushAsync finishes, so taps made during the push are ignored.
		/// </summary>
		protected async void OnLFListButtonClick(object sender, EventArgs e)
		{
			if (ListFlag)
				return;
			try
			{
				ListFlag = true;
				await PopupNavigation.Instance.PushAsync(new LostFoundselfDetail(), true);
				ListFlag = false;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Validates the entry panel, builds the save dataset and sends it. Every early return
		/// resets SaveFlag so the button works again.
		/// </summary>
		protected async void OnSaveButtonClick(object sender, EventArgs e)
		{
			if (SaveFlag)
				return;
			try
			{
				SaveFlag = true;
				if (pick_TownShiplostfound.SelectedIndex < 0)
				{
					Helpers.XFToast.ShortMessage("Please select township");
					SaveFlag = false;
					return;
				}

				if (pick_LostFound.SelectedIndex < 0)
				{
					Helpers.XFToast.ShortMessage("Please select lost or found?");
					SaveFlag = false;
					return;
				}
				// The view panel shares the selection fields, so this panel's pickers are read again.
				OnPickervaluechanged(sender, e);

				// Location must be non-empty, but material info and remarks are only checked for
				// null. An empty string passes here and is caught by the combined check below,
				// which shows Pls enter Valid Fields instead.
				if (Edt_Location.Text != null && Edt_Location.Text != "")
				{
					location = Edt_Location.Text;
				}
				else
				{
					Helpers.XFToast.ShortMessage("Please enter location");
					SaveFlag = false;
					return;
				}

				if (Edt_MatInfo.Text != null)
				{
					materialInfo = Edt_MatInfo.Text;
				}
				else
				{
					Helpers.XFToast.ShortMessage("Please enter material info");
					SaveFlag = false;
					return;
				}

				if (Edt_Remarks.Text != null)
				{
					remarks = Edt_Remarks.Text;
				}
				else
				{
					Helpers.XFToast.ShortMessage("Please enter remarks");
					SaveFlag = false;
					return;
				}

				// The invariant culture keeps "/" as the separator whatever the device culture, for
				// example 05/03/2024.
				newslected_Date = datepicker.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

				// timepicker.Time is a TimeSpan whose ToString gives, for example, 14:05:00.
				// Parsing that yields today at that time, which is formatted as 14:05.
				newslected_Time = DateTime.Parse(timepicker.Time.ToString()).ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);

				// Rejects any field left empty, including the shared site and type selections.
				if (!slectedTownship.Equals("") && !slectedLostfound.Equals("")
					&& !location.Equals("") && !materialInfo.Equals("")
					&& !newslected_Date.Equals("") && !newslected_Time.Equals("") && !remarks.Equals(""))
				{

					// The full stored EMPCODE is sent here, without the hyphen trimming that
					// InitSiteInfo applies.
					string epcode = Helpers.Settings.EMPCODE;
					string mobileno = Helpers.Settings.mobileNoKeySettings;

					if (slectedLostfound.Equals("Found list"))
					{
						lostFoundFlag = "F";
					}
					else
					{
						lostFoundFlag = "L";
					}

					string ARMXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
					ARMXML += "<NewDataSet>";
					ARMXML += "<Table>";
					ARMXML += "<EMP_CODE>";
					ARMXML += epcode;
					ARMXML += "</EMP_CODE>";
					ARMXML += "<INFO_TYPE>";
					ARMXML += lostFoundFlag;
					ARMXML += "</INFO_TYPE>";
					ARMXML += "<INFO>";
					// Free-text fields are escaped so that characters such as < or & in user input
					// keep the dataset well-formed.
					ARMXML += System.Security.SecurityElement.Escape(materialInfo);
					ARMXML += "</INFO>";
					ARMXML += "<INFO_DATE>";
					ARMXML += newslected_Date;
					ARMXML += "</INFO_DATE>";
					ARMXML += "<LOCATION>";
					ARMXML += System.Security.SecurityElement.Escape(location);
					ARMXML += "</LOCATION>";
					ARMXML += "<MATERIAL_REMARK>";
					ARMXML += System.Security.SecurityElement.Escape(remarks);
					ARMXML += "</MATERIAL_REMARK>";
					ARMXML += "<MOBILENO>";
					ARMXML += mobileno;
					ARMXML += "</MOBILENO>";
					ARMXML += "<SITE_CODE>";
					ARMXML += slectedSitecode;
					ARMXML += "</SITE_CODE>";
					ARMXML += "<INFO_TIME>";
					ARMXML += newslected_Time;
					ARMXML += "</INFO_TIME>";
					ARMXML += "<CALL_FROM>";
					ARMXML += "MOB";
					ARMXML += "</CALL_FROM>";
					ARMXML += "</Table>";
					ARMXML += "</NewDataSet>";

					// As in InitSiteInfo, the await waits for GetSaveLostFoundInfo to finish, and
					// the outcome is read from webCallStat.
					await Task.Run(() =>
					{
						return GetSaveLostFoundInfo(commonCls.GetServiceLink(), ARMXML);
					});

					if (webCallStat == 0)
					{
						Helpers.XFToast.ShortMessage("Request successfully sent!");
						// Only a successful save clears the form; on failure the entered values
						// stay so the user can retry.
						Clear();
						SaveFlag = false;
					}
					else if (webCallStat == -11 || webCallStat == -99)
					{
						Helpers.XFToast.LongMessage(webResponse);
						SaveFlag = false;
					}
					else
					{
						Helpers.XFToast.LongMessage(webResponse);
						SaveFlag = false;
					}
				}
				else
				{
					Helpers.XFToast.ShortMessage("Pls enter Valid Fields !!");
					SaveFlag = false;
				}
			}
			catch (Exception ex)
			{
				Helpers.XFToast.ShortMessage(ex.Message);
			}
		}

		/// <summary>
		/// Posts the prepared dataset. Because the reply is upper-cased, a decrypted reply of
		/// success in any case matches SUCCESS and gives 0. Any other non-empty reply becomes the
		/// toast text, with -1.
		/// </summary>
		private async Task<int> GetSaveLostFoundInfo(string srvcURL, string xmlval)
		{
			try
			{
				string strsoapenv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" +
					"<soapenv:Body>" + "<tem:LOST_AND_FOUND_INFO_ENTRY_MOBILE>" +
					"<tem:DATA>" + commonCls.EncryptString(xmlval) + "</tem:DATA>" + "<tem:DEVICE_ID>" +
					Helpers.Settings.DEVICE_ID + "</tem:DEVICE_ID>" + "</tem:LOST_AND_FOUND_INFO_ENTRY_MOBILE>" +
					"</soapenv:Body>" + "</soapenv:Envelope>";

				using (var client = new HttpClient())
				{
					//timeout
					client.Timeout = TimeSpan.FromSeconds(200);

					//generate soap action
					client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "LOST_AND_FOUND_INFO_ENTRY_MOBILE" + "\"");
					var content = new StringContent(strsoapenv, Encoding.UTF8, "text/xml");

					//api call
					using (var responseData = await client.PostAsync(srvcURL, content))
					{
						//response
						string result = await responseData.Content.ReadAsStringAsync();
						string decodeConString = "";
						try
						{
							using (XmlReader reader = XmlReader.Create(new StringReader(result)))
							{
								reader.ReadToFollowing("LOST_AND_FOUND_INFO_ENTRY_MOBILEResult");
								string rowdata = reader.ReadInnerXml();
								decodeConString = commonCls.DecryptString(rowdata).ToUpper();
							}
						}
						catch (Exception ex)
						{
							// Unlike GetSiteInfo, a cancelled read here also sets webCallStat, to
							// -999.
							if (ex.Message.Contains("task cancelled"))
							{
								webResponse = "Server was not connected!!";
								webCallStat = -999;
								return -999;
							}
						}

						if (decodeConString != null && !decodeConString.Equals("") && !decodeConString.Equals("<NEWDATASET />"))
						{
							if (decodeConString.Equals("SUCCESS"))
							{
								webCallStat = 0;
								return 0;
							}
							else
							{
								webCallStat = -1;
								webResponse = decodeConString;
								return -1;
							}
						}
						else
						{
							webResponse = "No Record Found!!";
							webCallStat = -11;
							return -11; //no record found
						}
					}
				}
			}
			catch (Exception ex)
			{
				webResponse = ex.Message;
				webCallStat = -999;
				return -999;
			}
		}

		/// <summary>
		/// Picking a site in the view panel hides the result list and starts a new, empty row list,
		/// so rows for the previous site are no longer shown.
		/// </summary>
		void OnPicTownship_view_Change(object sender, EventArgs e)
		{
			if (pick_TownShiplostfound_view.SelectedIndex >= 0)
			{
				var selectedIndex = pick_TownShiplostfound_view.SelectedIndex;
				slectedTownship = pick_TownShiplostfound_view.SelectedItem.ToString();
				slectedSitecode = township_Code.ElementAt(selectedIndex);

				LostFoundAlllistView.IsVisible = false;
				allLostfoundlist = new List<DataModel.LostFound_Model>();
			}
		}

		/// <summary>
		/// Same reset as the site handler, applied when the lost/found type in the view panel
		/// changes.
		/// </summary>
		void OnPicLF_view_Change(object sender, EventArgs e)
		{
			if (pick_LostFound_view.SelectedIndex >= 0)
			{
				slectedLostfound = pick_LostFound_view.SelectedItem.ToString();
				LostFoundAlllistView.IsVisible = false;
				allLostfoundlist = new List<DataModel.LostFound_Model>();
			}
		}

		/// <summary>
		/// Validates the view pickers with alerts, requests every report of the chosen type for the
		/// chosen site, and on success binds the rows to the page.
		/// </summary>
		protected async void OnListButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (commonCls.IsNetworkAvailable())
				{
					if (pick_TownShiplostfound_view.SelectedIndex < 0)
					{
						await DisplayAlert("Alert", "Please select township", "OK");
						return;
					}


					if (pick_LostFound_view.SelectedIndex < 0)
					{
						await DisplayAlert("Alert", "Please select lost list or found list", "OK");
						return;
					}

					// The entry panel shares the selection fields, so this panel's pickers are read
					// again.
					slectedTownship = pick_TownShiplostfound_view.SelectedItem.ToString();
					// Same index lookup into township_Code as the entry picker handler.
					slectedSitecode = township_Code.ElementAt(pick_TownShiplostfound_view.SelectedIndex);
					slectedLostfound = pick_LostFound_view.SelectedItem.ToString();
					// When this check fails, nothing is shown and no request is made. Example: for
					// a site whose row had no SITE_CODE, the code here is empty, so the request is
					// skipped without a message.
					if (!slectedTownship.Equals("") && !slectedLostfound.Equals("") && !slectedSitecode.Equals(""))
					{

						string epcode = Helpers.Settings.EMPCODE;

						//lostfound
						if (slectedLostfound.Equals("Found list"))
						{
							lostFoundFlag = "F";
						}
						else
						{
							lostFoundFlag = "L";
						}

						// Carries the site code, the employee, the menu and app identifiers, and
						// the L or F flag derived just above.
						string ARMXML = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
						ARMXML += "<NewDataSet>";
						ARMXML += "<Table>";
						ARMXML += "<SITE_CODE>";
						ARMXML += slectedSitecode;
						ARMXML += "</SITE_CODE>";
						ARMXML += "<EMP_CODE>";
						ARMXML += epcode;
						ARMXML += "</EMP_CODE> ";
						ARMXML += "<MENU_LABEL>";
						ARMXML += "MENU_LABEL-Lost and Found Entry%";
						ARMXML += "</MENU_LABEL>";
						ARMXML += "<APP_CODE>";
						ARMXML += "LF";
						ARMXML += "</APP_CODE>";
						ARMXML += "<INFO_TYPE>";
						ARMXML += lostFoundFlag;
						ARMXML += "</INFO_TYPE>";
						ARMXML += "<CALL_FROM>";
						ARMXML += "MOB";
						ARMXML += "</CALL_FROM>";
						ARMXML += "</Table>";
						ARMXML += "</NewDataSet>";


						// Reset before the call because GetAllLostFoundInfo only appends to this
						// list.
						allLostfoundlist = new List<DataModel.LostFound_Model>();

						// The spinner is stopped again in each of the three result branches below.
						waitCycleLostFound.IsEnabled = true;
						waitCycleLostFound.IsVisible = true;
						waitCycleLostFound.IsRunning = true;
						await Task.Run(() =>
						{
							return GetAllLostFoundInfo(commonCls.GetServiceLink(), ARMXML);
						});


						if (webCallStat == 0)
						{
							LostFoundAlllistView.IsVisible = true;
							// The rows are copied into an ObservableCollection that becomes the
							// page's BindingContext, so bindings on the page read the new rows.
							ObservableCollection<DataModel.LostFound_Model> obsallLostfoundlist = new ObservableCollection<DataModel.LostFound_Model>();
							var lostfoundlist = allLostfoundlist.ToArray();
							for (int i = 0; i < allLostfoundlist.Count; i++)
							{
								obsallLostfoundlist.Add(lostfoundlist[i]);
							}
							this.BindingContext = obsallLostfoundlist;

							waitCycleLostFound.IsEnabled = false;
							waitCycleLostFound.IsVisible = false;
							waitCycleLostFound.IsRunning = false;
						}
						else if (webCallStat == -11 || webCallStat == -99)
						{
							Helpers.XFToast.LongMessage(webResponse);
							waitCycleLostFound.IsEnabled = false;
							waitCycleLostFound.IsVisible = false;
							waitCycleLostFound.IsRunning = false;
						}
						else
						{
							Helpers.XFToast.LongMessage(webResponse);
							waitCycleLostFound.IsEnabled = false;
							waitCycleLostFound.IsVisible = false;
							waitCycleLostFound.IsRunning = false;
						}
					}
				}
				else
				{
					Helpers.XFToast.LongMessage("No Internet Connection!!");
				}
			}
			catch (Exception ex)
			{
				Helpers.XFToast.LongMessage(ex.Message);
			}
		}

		/// <summary>
		/// Parses every TABLE row into a LostFound_Model appended to allLostfoundlist, and sets the
		/// status from the final row count.
		/// </summary>
		private async Task<int> GetAllLostFoundInfo(string srvcURL, string xmlval)
		{
			try
			{
				string strsoapenv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"" + commonCls.GetNamespace() + "\">" + "<soapenv:Header/>" +
					"<soapenv:Body>" + "<tem:LOST_AND_FOUND_ALL_ENTRY_MOBILE>" +
					"<tem:DATA>" + commonCls.EncryptString(xmlval) + "</tem:DATA>" + "<tem:DEVICE_ID>" +
					Helpers.Settings.DEVICE_ID + "</tem:DEVICE_ID>" + "</tem:LOST_AND_FOUND_ALL_ENTRY_MOBILE>" +
					"</soapenv:Body>" + "</soapenv:Envelope>";
				using (var client = new HttpClient())
				{
					//timeout
					client.Timeout = TimeSpan.FromSeconds(200);

					//generate soap action
					client.DefaultRequestHeaders.Add("SOAPAction", "\"" + commonCls.GetSoapAction() + "LOST_AND_FOUND_ALL_ENTRY_MOBILE" + "\"");
					var content = new StringContent(strsoapenv, Encoding.UTF8, "text/xml");

					//api call
					using (var responseData = await client.PostAsync(srvcURL, content))
					{
						//response
						string result = await responseData.Content.ReadAsStringAsync();
						string decodeConString = "";
						try
						{
							using (XmlReader reader = XmlReader.Create(new StringReader(result)))
							{
								reader.ReadToFollowing("LOST_AND_FOUND_ALL_ENTRY_MOBILEResult");
								string rowdata = reader.ReadInnerXml();
								decodeConString = commonCls.DecryptString(rowdata).ToUpper();
							}
						}
						catch (Exception ex)
						{
							if (ex.Message.Contains("task cancelled"))
							{
								webResponse = "Server was not connected!!";
								webCallStat = -999;
								return -999;
							}
						}

						if (decodeConString != null && !decodeConString.Equals("") && !decodeConString.Equals("<NEWDATASET />"))
						{
							XmlDocument docNode = new XmlDocument();
							docNode.Load(XmlReader.Create(new StringReader(decodeConString)));
							XmlNodeList nl = docNode.GetElementsByTagName("NEWDATASET");
							if (nl.Count > 0)
							{
								// Unlike GetSiteInfo, this loop goes on through every NEWDATASET
								// instead of returning after the first.
								foreach (XmlNode nde in nl)
								{
									XmlNodeList tabNodelst = ((XmlElement)nde).GetElementsByTagName("TABLE");
									if (tabNodelst.Count > 0)
									{
										foreach (XmlNode inrtab in tabNodelst)
										{
											// Every field defaults to "-" when its element is
											// missing, so a row is kept even when fields are
											// absent. Values arrive upper-cased from the decrypt
											// step.
											string empname_lf = "";
											string mobileno_lf = "";
											string reqtype_lf = "";
											string info_lf = "";
											string date_lf = "";
											string time_lf = "";
											string location_lf = "";
											string remarks_lf = "";
											string township_lf = "";

											if (commonCls.HasElement(inrtab, "USERNAME"))
											{
												empname_lf = ((XmlElement)inrtab).GetElementsByTagName("USERNAME")[0].InnerText.Trim();
											}
											else
											{
												empname_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "USERMOBILENO"))
											{
												mobileno_lf = ((XmlElement)inrtab).GetElementsByTagName("USERMOBILENO")[0].InnerText.Trim();
											}
											else
											{
												mobileno_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "REQTYPE"))
											{
												reqtype_lf = ((XmlElement)inrtab).GetElementsByTagName("REQTYPE")[0].InnerText.Trim();
											}
											else
											{
												reqtype_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "INFORMATION"))
											{
												info_lf = ((XmlElement)inrtab).GetElementsByTagName("INFORMATION")[0].InnerText.Trim();
											}
											else
											{
												info_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "DATE"))
											{
												date_lf = ((XmlElement)inrtab).GetElementsByTagName("DATE")[0].InnerText.Trim();
											}
											else
											{
												date_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "TIME"))
											{
												time_lf = ((XmlElement)inrtab).GetElementsByTagName("TIME")[0].InnerText.Trim();
											}
											else
											{
												time_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "LOCATION"))
											{
												location_lf = ((XmlElement)inrtab).GetElementsByTagName("LOCATION")[0].InnerText.Trim();
											}
											else
											{
												location_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "REMARKS"))
											{
												remarks_lf = ((XmlElement)inrtab).GetElementsByTagName("REMARKS")[0].InnerText.Trim();
											}
											else
											{
												remarks_lf = "-";
											}

											if (commonCls.HasElement(inrtab, "TOWNSHIP"))
											{
												township_lf = ((XmlElement)inrtab).GetElementsByTagName("TOWNSHIP")[0].InnerText.Trim();
											}
											else
											{
												township_lf = "-";
											}


											// Runs on the worker thread started by Task.Run;
											// OnListButtonClick reads the list only after its
											// await completes.
											allLostfoundlist.Add(new TOWNSHIP_APP.DataModel.LostFound_Model
											{
												EMP_NAME_LF = empname_lf,
												MobileNo_LF = mobileno_lf,
												Request_Type_LF = reqtype_lf,
												Info_LF = info_lf,
												Date_LF = date_lf,
												Time_LF = time_lf,
												Location_LF = location_lf,
												Remarks_LF = remarks_lf,
												Township_LF = township_lf
											});
										}
									}
									else
									{
										// A NEWDATASET without TABLE rows fails the call with -99,
										// even if earlier datasets already added rows.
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
							webResponse = "No Record Found!!";
							webCallStat = -11;
							return -11; //no record found
						}
					}
				}

				// Example: a reply with three TABLE rows leaves three models in the list and
				// returns 0.
				if (allLostfoundlist.Count == 0)
				{
					webCallStat = -1;
					return -1;
				}
				else
				{
					webCallStat = 0;
					return 0;
				}
			}
			catch (Exception ex)
			{
				webResponse = ex.Message;
				webCallStat = -999;
				return -999;
			}
		}

		/// <summary>
		/// Resets the entry panel after a successful save. Setting the pickers to -1 fires
		/// OnPickervaluechanged, which ignores negative indexes, so the shared selection fields
		/// keep their last values until the next pick. The date goes back to now and the time to
		/// midnight.
		/// </summary>
		private void Clear()
		{
			pick_TownShiplostfound.SelectedIndex = -1;
			pick_LostFound.SelectedIndex = -1;
			Edt_Location.Text = "";
			Edt_MatInfo.Text = "";
			datepicker.Date = DateTime.Now;
			timepicker.Time = TimeSpan.Parse("00:00");
			Edt_Remarks.Text = "";
		}
	}
}
