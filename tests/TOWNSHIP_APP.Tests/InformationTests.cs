/*
 * Tests the information pages: circulars, event feedback and emergency numbers. Each test signs a
 * resident in on a new AppSession and opens a page from its Home tile or from a menu row. It then
 * taps list rows by their screen number. It checks the page type shown, the toasts and opened
 * links read from NewOutput, and the files saved under the session's storage folder.
 */
using System.IO;
using TOWNSHIP_APP.ContentPages;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class InformationTests
    {
        [Fact]
        public void TappingACircularSavesItsPictureAndOpensItsDocument()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn("9876543210");
                session.Tap("infocirimg");
                Assert.Contains("edt_eventname: Water supply shutdown", session.Screen);
                Assert.Contains("edt_eventremarks: Store water in advance*", session.Screen);

                // Tapping a circular both saves its picture and opens its document link.
                session.Do("tap " + session.Row(1));

                string output = session.NewOutput();
                Assert.Contains("toast: Event Image saved in 'TOWNSHIP_DOWNLOADS'", output);
                Assert.Contains("open: http://127.0.0.1:8085/circulars/101.pdf", output);
                // The picture must be saved under the storage folder's TOWNSHIP_DOWNLOADS, 73
                // bytes long.
                Assert.Equal(73, new FileInfo(Path.Combine(session.Home, "TOWNSHIP_DOWNLOADS", "101_05062024.png")).Length);

                // A circular without a picture, after one with a picture, saves none.
                session.Do("tap " + session.Row(3));
                Assert.DoesNotContain("Event Image saved", session.NewOutput());
                Assert.False(File.Exists(Path.Combine(session.Home, "TOWNSHIP_DOWNLOADS", "103_15062024.png")));
            }
        }

        [Fact]
        public void CircularsAreThoseOfTheResidentsSiteAndNoneWithoutRights()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn("9876543212");
                session.Tap("infocirimg");
                Assert.Contains("edt_eventname: Road repair", session.Screen);
                Assert.DoesNotContain("Water supply", session.Screen);

                // Restarts the phone on the same storage folder as a resident without rights.
                session.StartSignedIn("9876543213");
                // Drops the start-up output so only the tap's output is checked.
                session.NewOutput();
                session.Tap("infocirimg");
                // The page still opens, but with no rows and no toast.
                Assert.IsType<InformationCircular>(session.Phone.Page);
                Assert.DoesNotContain("row 1", session.Screen);
                Assert.DoesNotContain("toast:", session.NewOutput());
            }
        }

        [Fact]
        public void FeedbackOnAnEventIsSentAndTheListReloads()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn("9876543211");
                OpenEventFeedback(session);
                // The resident is shown only the Diwali mela event, not Beach cleanup.
                Assert.Contains("edt_eventname: Diwali mela", session.Screen);
                Assert.DoesNotContain("Beach cleanup", session.Screen);

                session.Pick("pick_EventRate", 4);
                session.Type("edt_remarks", "Well organised");
                Send(session);

                Assert.Contains("toast: Feedback added successfully", session.NewOutput());
                // After sending, the list reloads and the typed remarks are gone.
                Assert.DoesNotContain("Well organised", session.Screen);
            }
        }

        [Fact]
        public void FeedbackNeedsARatingAndRemarks()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                OpenEventFeedback(session);

                session.Pick("pick_EventRate", 1);
                // A rating alone fails on the missing remarks.
                Send(session);
                Assert.Contains("toast: Please enter remarks", session.NewOutput());

                // Index 0 counts as no rating, so remarks alone fail on the rating.
                session.Pick("pick_EventRate", 0);
                session.Type("edt_remarks", "Nice");
                Send(session);
                Assert.Contains("toast: Please select rating", session.NewOutput());
            }
        }

        [Fact]
        public void AnEmergencyNumberIsCalledOnlyAfterYesAndClosePopsThePopup()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                session.Tap("emergencyimg");
                session.Do("tap " + session.Row(1));
                Assert.IsType<CallMultiPopUpMob>(session.Phone.Page);
                // Row 1's popup has no third call button.
                Assert.DoesNotContain("Call3Btn", session.Screen);
                session.Tap("CloseBtn");

                session.Do("tap " + session.Row(2));
                session.Tap("Call3Btn");
                // The number is dialled only after the confirm is answered yes; answering no opens
                // nothing.
                session.Do("answer yes");
                Assert.Contains("open: tel:9000000002", session.NewOutput());
                session.Tap("Call1Btn");
                session.Do("answer no");
                Assert.DoesNotContain("open:", session.NewOutput());

                session.Tap("CloseBtn");
                // Close returns to the emergency number list.
                Assert.IsType<EmergencyNumber>(session.Phone.Page);
            }
        }

        [Fact]
        public void OnATabletTheTabletCallPopupCalls()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: true);
                session.Tap("emergencyimg");
                session.Do("tap " + session.Row(3));
                // On a tablet, rows open CallMultiPopUp instead of CallMultiPopUpMob.
                Assert.IsType<CallMultiPopUp>(session.Phone.Page);

                session.Tap("Call2Btn");
                session.Do("answer yes");
                Assert.Contains("open: tel:9000000003", session.NewOutput());
                session.Tap("CloseBtn");
                Assert.IsType<EmergencyNumber>(session.Phone.Page);
            }
        }

        static void OpenEventFeedback(AppSession session)
        {
            // Row 7 of the menu is Event Feedback.
            session.OpenMenuItem(7);
            Assert.IsType<EventFeedBack>(session.Phone.Page);
        }

        /// <summary>Taps the first row's Send button, the element after its remarks entry.</summary>
        static void Send(AppSession session)
        {
            // Relies on the Send button's screen number coming right after the first edt_remarks,
            // so a layout change that puts another element between them breaks this.
            session.Do("tap " + (session.N("edt_remarks") + 1));
        }
    }
}
