/*
 * Covers start-up and navigation: sign-in by mobile number and one-time code, the SMS auto-fill,
 * starting an already signed-in resident, the store-version prompt, the side menu and the Home
 * tiles. Besides Screen and NewOutput, tests inspect page objects through session.Phone and the
 * shared Helpers.Settings. The storeVersion passed to AppSession decides whether Start shows the
 * update popup or goes on to login.
 */
using System.IO;
using TOWNSHIP_APP.ContentPages;
using Xamarin.Forms;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignInWithTheCodeSentOpensTheMenuPageOnHome()
        {
            using (var session = new AppSession())
            {
                // SignIn runs the whole code exchange. Afterwards the main page is the
                // master-detail menu page with Home as its detail.
                session.SignIn("9876543210");

                Assert.IsType<MasterHome_Page>(session.Phone.App.MainPage);
                Assert.IsType<Home>(session.Phone.Page);
                Assert.Contains("== HOME [Home] ==", session.Screen);
            }
        }

        [Fact]
        public void SignInRefusesAWrongCodeAShortNumberAndANumberThatIsNoResidents()
        {
            using (var session = new AppSession())
            {
                session.Start();
                // Nine digits fail the number check at once. A ten-digit number that isn't a
                // resident's is refused as not allowed.
                session.Type("txtMobNo", "987654321");
                session.Tap("btnSend");
                Assert.Contains("toast: Please enter valid mobile number !", session.NewOutput());

                session.Type("txtMobNo", "9000000000");
                session.Tap("btnSend");
                Assert.Contains("toast: Mobile No is not allowed !", session.NewOutput());

                session.Type("txtMobNo", "9876543210");
                session.Tap("btnSend");
                // The code actually sent is read back, so whichever value is picked always differs
                // from it and the test cannot pass by a lucky guess.
                string wrongCode = session.LastCodeSent("9876543210") == "111111" ? "222222" : "111111";
                session.Type("txtOTP", wrongCode);
                session.Tap("btnVerify");

                Assert.Contains("toast:  'OTP' Verification failed !", session.NewOutput());
                // After a failed verification the login page stays in place.
                Assert.IsType<Login_Page>(session.Phone.Page);
            }
        }

        [Fact]
        public void AnIncomingSmsFillsTheCodeAndStopsTheSpinner()
        {
            using (var session = new AppSession())
            {
                session.Start();
                session.Type("txtMobNo", "9876543210");
                session.Tap("btnSend");
                // After Send the spinner runs until a code arrives.
                Assert.Contains("ActivityIndicator waitCycle: running", session.Screen);

                session.Do("sms Your OTP is 123456");

                // The incoming message's code ends up in the code entry, and the spinner is gone
                // from the screen.
                Assert.Contains("Entry txtOTP: \"123456\"", session.Screen);
                Assert.DoesNotContain("waitCycle", session.Screen);
            }
        }

        [Fact]
        public void ASignedInResidentStartsOnTheMenuPageAndTheProfileIsFetchedAgain()
        {
            using (var session = new AppSession())
            {
                // Sign-in stores the profile in Settings, here with site SAMUNDRA.
                session.SignIn("9876543212");
                Assert.Equal("SAMUNDRA", Helpers.Settings.SITENAME);
                // Overwriting EMPNAME with a stale value lets the next Start prove the profile is
                // fetched again rather than read back from Settings.
                Helpers.Settings.EMPNAME = "stale";

                session.Start();

                Assert.IsType<MasterHome_Page>(session.Phone.App.MainPage);
                Assert.Equal("Arjun Shah", Helpers.Settings.EMPNAME);
                Assert.Equal("E2048", Helpers.Settings.EMPCODE);
            }
        }

        [Fact]
        public void ANewerStoreVersionShowsTheUpdatePromptAndUpdateOpensTheStore()
        {
            // A store version of 2.0 makes Start show the update popup, and Update opens the store
            // page for the app's id. With 1.0 Start goes on to login.
            using (var session = new AppSession(storeVersion: "2.0"))
            {
                session.Start();
                Assert.IsType<VersionupdatePopup>(session.Phone.Page);

                session.Tap("btnUpdate");

                Assert.Contains("open: market://details?id=TOWNSHIP_APP", session.NewOutput());
            }
            using (var session = new AppSession(storeVersion: "1.0"))
            {
                session.Start();
                Assert.IsType<Login_Page>(session.Phone.Page);
            }
        }

        [Fact]
        public void EachMenuItemOpensItsPageAsTheDetail()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                // The array follows menu order. session.Row counts menu rows from 1, hence i + 1.
                var pages = new[] { typeof(Home), typeof(PassRequest), typeof(VehiclePassRequest), typeof(NewStockRequest), typeof(ExchangeStockRequest), typeof(StockRequestApproval), typeof(EventFeedBack), typeof(DoctorAppointment) };
                for (int i = 0; i < pages.Length; i++)
                {
                    session.Do("menu");
                    Assert.Contains("== Menu ==", session.Screen);
                    session.Do("tap " + session.Row(i + 1));

                    Assert.IsType(pages[i], session.Phone.Page);
                    // Every menu pick must leave the detail as a NavigationPage around the chosen
                    // page.
                    Assert.IsType<NavigationPage>(((MasterDetailPage)session.Phone.App.MainPage).Detail);
                }
                Assert.DoesNotContain("exception:", session.NewOutput());
            }
        }

        [Theory]
        [InlineData(false, typeof(VisitorRequestMob), typeof(ComplaintPageMob))]
        [InlineData(true, typeof(VisitorRequest), typeof(ComplaintPage))]
        public void EachVisibleHomeTileOpensItsPage(bool tablet, System.Type visitorPage, System.Type complaintPage)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                // The visitor and complaint tiles open different page types on a tablet than on a
                // phone. Back returns to Home before the next tile is tapped.
                var tiles = new[] { ("visitimg", visitorPage), ("infocirimg", typeof(InformationCircular)), ("foodorderimg", typeof(FoodOrder)), ("lostfoundimg", typeof(LostandFound)), ("complaintimg", complaintPage), ("emergencyimg", typeof(EmergencyNumber)) };
                foreach (var (tile, page) in tiles)
                {
                    session.Tap(tile);
                    Assert.IsType(page, session.Phone.Page);
                    session.Do("back");
                }
                Assert.DoesNotContain("exception:", session.NewOutput());
            }
        }
    }
}
