/*
 * Covers two pages whose buttons act without the township service: Buy and Sell's picture buttons
 * and the vehicle page's place-request button. Both pages are reached with TapHidden from a
 * signed-in Home.
 */
using System.IO;
using TOWNSHIP_APP.ContentPages;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class NoServicePagesTests
    {
        [Fact]
        public void GalleryThenCameraFillTheTwoPictureBoxesAndAPhoneWithoutPicturesSaysSo()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                session.TapHidden("buysellimg");
                Assert.IsType<BuyAndSell>(session.Phone.Page);
                session.Toggle("Sell_switch");

                // With no picture folders under session.Home, the gallery and camera buttons each
                // raise an alert, and each alert must be answered before the next step.
                session.Tap("Imagebutton");
                Assert.Contains("alert: Photos Not Supported", session.Screen);
                session.Do("answer");
                session.Tap("CameraButton");
                Assert.Contains("alert: No Camera", session.Screen);
                session.Do("answer");

                // A small file in each of the two folders lets the gallery fill the first image
                // box and the camera the second, one without touching the other.
                foreach (string folder in new[] { "Pictures", "Camera" })
                {
                    Directory.CreateDirectory(Path.Combine(session.Home, folder));
                    File.WriteAllBytes(Path.Combine(session.Home, folder, "a.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                }
                session.Tap("Imagebutton");
                Assert.Contains("Image Imageview1: (picture)", session.Screen);
                Assert.Contains("Image Imageview2: (none)", session.Screen);
                session.Tap("CameraButton");
                Assert.Contains("Image Imageview2: (picture)", session.Screen);
                // An exception thrown while picking or capturing would show up here as an
                // exception line.
                Assert.DoesNotContain("exception:", session.NewOutput());
            }
        }

        [Fact]
        public void PlaceRequestOnTheVehiclePageSaysWorkInProgress()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                session.TapHidden("vehicle");
                Assert.IsType<VehicleRequest>(session.Phone.Page);

                session.Tap("BtnPlaceReq");

                Assert.Contains("toast: Work in progress...", session.NewOutput());
            }
        }
    }
}
