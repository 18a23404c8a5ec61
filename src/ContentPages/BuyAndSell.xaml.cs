/*
 * Lets the user choose between a buy view and a sell view, fill in an ad, and attach up to two
 * photos from the gallery or the camera. The Buy and Sell switches exclude each other, and turning
 * either one on hides the buy list. Both photo handlers share OneImgselected: the first photo goes
 * to AdImg_1 and Imageview1 and sets the flag, and every later photo overwrites AdImg_2 and
 * Imageview2. Each photo is read into a byte array from its file path before its preview is set.
 * Saving copies the five form entries into the Ad* fields only when none of them is null.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using TOWNSHIP_APP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyAndSell : ContentPage
    {
        /// <summary>
        /// False until the first photo is stored. While false, photos fill slot 1; once true, every
        /// further photo replaces slot 2.
        /// </summary>
        bool OneImgselected;
        string AdType, AdFor, AdQty, AdDescription, AdPrice_fees, AdContactno;
        /// <summary>
        /// Raw bytes of the two chosen photos, filled by ReadImageFile.
        /// </summary>
        Byte[] AdImg_1, AdImg_2;
        public BuyAndSell()
        {
            InitializeComponent();
            Title = "Buy & Sell";
            CameraButton.Clicked += CameraButton_Clicked;
            Imagebutton.Clicked += PickImage_clicked;
            pick_AdType.SelectedIndexChanged += OnAdTypeChanged;

            // These strings must match the "SERVICE" comparison in OnAdTypeChanged.
            List<string> adTypes = new List<string>{    "PRODUCT", "SERVICE"
            };
            pick_AdType.ItemsSource = adTypes;
        }

        private void OnAdTypeChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is chosen, so this guard keeps SelectedItem
                // from being read as null.
                if (pick_AdType.SelectedIndex >= 0)
                {
                    AdType = pick_AdType.SelectedItem.ToString();
                    if (AdType.Equals("SERVICE"))
                    {
                        // A service has no quantity, so a placeholder fills the field, which also
                        // keeps it non-null for the save check. Choosing PRODUCT clears it to an
                        // empty string.
                        Edt_qty.Text = "-NA-";
                    }
                    else
                    {
                        Edt_qty.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        void Buy_switch_Toggle(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Buyview_stack.IsVisible = true;
                Sellview_stack.IsVisible = false;
                // Setting IsToggled raises the other switch's Toggled event. If Sell_switch_Toggle
                // handles it, its false branch only hides the sell stack, so the two handlers
                // don't toggle each other back.
                if (Sell_switch.IsToggled)
                {
                    Sell_switch.IsToggled = false;
                }
                BuylistView.IsVisible = false;
            }
            else
            {
                Buyview_stack.IsVisible = false;
            }

        }
        void Sell_switch_Toggle(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Sellview_stack.IsVisible = true;
                Buyview_stack.IsVisible = false;
                if (Buy_switch.IsToggled)
                {
                    Buy_switch.IsToggled = false;
                }
                BuylistView.IsVisible = false;
            }
            else
            {
                Sellview_stack.IsVisible = false;
            }
        }
        void OnFindButtonClick(object sender, System.EventArgs e)
        {

        }
        void OnPic1Tapped(object sender, System.EventArgs e)
        {

        }
        void OnPic2Tapped(object sender, System.EventArgs e)
        {

        }
        async void PickImage_clicked(object obj, EventArgs e)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }
            // PickPhotoAsync returns null when the user cancels. The handler then returns without
            // touching either slot.
            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
            });

            if (file == null)
                return;

            if (!OneImgselected)
            {
                // The bytes come from file.Path. The stream factory below opens the file's stream
                // and then disposes the MediaFile before returning that stream.
                AdImg_1 = ReadImageFile(file.Path);
                Imageview1.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();

                    file.Dispose();
                    return stream;
                });
                OneImgselected = true;
            }
            else
            {
                AdImg_2 = ReadImageFile(file.Path);
                Imageview2.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();

                    file.Dispose();
                    return stream;
                });
            }
        }

        async void CameraButton_Clicked(object obj, EventArgs e)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }

            // The photo is also saved to the device album. The slot logic that follows is the same
            // as in PickImage_clicked.
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "Test",
                SaveToAlbum = true,
                CompressionQuality = 75,
                CustomPhotoSize = 50,
                PhotoSize = PhotoSize.Medium,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Front
            });

            if (file == null)
                return;

            if (!OneImgselected)
            {
                AdImg_1 = ReadImageFile(file.Path);
                Imageview1.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();

                    file.Dispose();
                    return stream;
                });
                OneImgselected = true;
            }
            else
            {
                AdImg_2 = ReadImageFile(file.Path);
                Imageview2.Source = ImageSource.FromStream(() =>
                {
                    var stream = file.GetStream();

                    file.Dispose();
                    return stream;
                });
            }
        }
        void OnTapped(System.Object sender, System.EventArgs e)
        {
        }
        private void OnSaveSell_Button(System.Object sender, System.EventArgs e)
        {
            try
            {
                // All five entries must be non-null, but an empty string passes. If any entry is
                // null, nothing is copied and the earlier Ad* values stay.
                if (Edt_AdFor.Text != null && Edt_qty.Text != null && Edt_Descrip.Text != null && Edt_price.Text != null && Edt_Contact.Text != null)
                {
                    AdFor = Edt_AdFor.Text;
                    AdQty = Edt_qty.Text;
                    AdDescription = Edt_Descrip.Text;
                    AdPrice_fees = Edt_price.Text;
                    AdContactno = Edt_Contact.Text;
                }
            }
            catch (Exception)
            {
            }

        }
        public static Byte[] ReadImageFile(String imageLocation)
        {
            // The file's length sizes a single read. For example, a 48,000-byte file gives one
            // ReadBytes(48000). The cast to int assumes the file is under 2 GiB.
            FileInfo fileInfo = new FileInfo(imageLocation);
            long imageFileLength = fileInfo.Length;
            // Disposing the reader at the end of the using block also closes the FileStream it
            // wraps.
            using (BinaryReader br = new BinaryReader(new FileStream(imageLocation, FileMode.Open, FileAccess.Read)))
            {
                Byte[] imageData = br.ReadBytes((int)imageFileLength);
                return imageData;
            }
        }
    }
}
