/*
 * Drives the lost-and-found page through an AppSession. Each test signs a resident in by mobile
 * number, taps the Home tile and switches on one panel, then reads toasts from NewOutput and
 * rendered text from Screen. The first test walks the entry form through its refusals (no
 * township, an empty field, an unknown employee code) to a successful save. It then checks that
 * the form is reset and that the household list shows the report upper-cased. The other tests
 * cover the household list page and the view panel's search by township and kind.
 */
using TOWNSHIP_APP.ContentPages;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class LostAndFoundTests
    {
        /// <summary>
        /// Every test opens the page here, so the named panel is switched on before any control in
        /// it is used. Infoentry is the entry form and Infoview the search. The caller owns the
        /// returned session and disposes it.
        /// </summary>
        static AppSession OpenLostAndFound(string mobileNo, string panel)
        {
            var session = new AppSession();
            session.StartSignedIn(mobileNo);
            session.Tap("lostfoundimg");
            session.Toggle(panel);
            return session;
        }

        [Fact]
        public void ASavedReportIsSentAsPickedEvenOnASecondSaveAndTheFormIsCleared()
        {
            using (var session = OpenLostAndFound("9876543212", "Infoentry"))
            {
                // A save with nothing picked fails on the township before any other field is
                // checked.
                session.Tap("ButtunSave");
                Assert.Contains("toast: Please select township", session.NewOutput());

                session.Pick("pick_TownShiplostfound", 0);
                session.Pick("pick_LostFound", 1);
                session.Type("Edt_Location", "Pool side");
                // Material info is left empty so the next save fails field validation even though
                // township, kind, location, date and time are all set.
                session.Type("Edt_MatInfo", "");
                session.Do("date " + session.N("datepicker") + " 10/03/2024");
                session.Do("time " + session.N("timepicker") + " 14:30");
                session.Type("Edt_Remarks", "At <gate>");
                session.Tap("ButtunSave");
                Assert.Contains("toast: Pls enter Valid Fields !!", session.NewOutput());
                session.Type("Edt_MatInfo", "Bottle & cap");
                // EMPCODE is shared settings state read at save time. An unknown code gets the
                // invalid-employee toast, and it is put back to this resident's code before the
                // final save so the report is accepted.
                Helpers.Settings.EMPCODE = "X9";
                session.Tap("ButtunSave");
                Assert.Contains("toast: INVALID EMPLOYEE", session.NewOutput());
                Helpers.Settings.EMPCODE = "E2048";
                session.Tap("ButtunSave");

                Assert.Contains("toast: Request successfully sent!", session.NewOutput());
                // After a successful save the township picker has no selection and the location
                // entry is empty, so the form starts blank again.
                Assert.Contains("Picker pick_TownShiplostfound \"Select Township\": (none)", session.Screen);
                Assert.Contains("Entry Edt_Location: \"\"", session.Screen);
                session.Tap("ButtunLFList");
                // The list shows every saved value upper-cased, ampersand and angle brackets
                // included, so markup characters travel as text. Kind index 1 was saved as FOUND
                // and township index 0 as SHANTIVAN.
                Assert.Matches(@"reqfor_: FOUND\s.*\s.*Township: SHANTIVAN\s.*\s.*Date: 10/03/2024\s.*\s.*Time: 14:30\s.*\s.*Info: BOTTLE & CAP\s.*\s.*location: POOL SIDE\s.*\s.*Remarks: AT <GATE>", session.Screen);
            }
        }

        [Fact]
        public void YourDetailsListsTheHouseholdsOwnReportsAndCloseClosesIt()
        {
            using (var session = OpenLostAndFound("9876543211", "Infoentry"))
            {
                session.Tap("ButtunLFList");
                // Your Details opens its own page. This household already has one seeded report.
                Assert.IsType<LostFoundselfDetail>(session.Phone.Page);
                Assert.Contains("1 row", session.Screen);
                Assert.Contains("Info: CAR KEYS", session.Screen);

                session.Tap("btn_close_LFSelf");
                Assert.IsType<LostandFound>(session.Phone.Page);
            }
            // A resident with no reports gets a toast instead of the list.
            using (var session = OpenLostAndFound("9876543213", "Infoentry"))
            {
                session.Tap("ButtunLFList");
                Assert.Contains("toast: No Record Found!!", session.NewOutput());
            }
        }

        [Fact]
        public void ListShowsEveryResidentsReportsOfTheTownshipAndKind()
        {
            using (var session = OpenLostAndFound("9876543210", "Infoview"))
            {
                session.Tap("findlist_info");
                // Searching with no township raises an alert, which must be answered before the
                // session can go on.
                Assert.Contains("alert: Alert: Please select township", session.Screen);
                session.Do("answer yes");

                session.Pick("pick_TownShiplostfound_view", 0);
                session.Pick("pick_LostFound_view", 1);
                session.Tap("findlist_info");
                // The one row found was filed by a different mobile number than the signed-in one,
                // so the search covers every resident of the township.
                Assert.Contains("List LostFoundAlllistView: 1 row", session.Screen);
                Assert.Contains("empname_: ARJUN SHAH", session.Screen);
                Assert.Contains("mobileno: 9876543212", session.Screen);
                Assert.Contains("Info: BLACK UMBRELLA", session.Screen);
                Assert.Contains("Remarks: KEPT AT THE GATE", session.Screen);

                session.Pick("pick_LostFound_view", 0);
                session.Tap("findlist_info");
                // Kind index 0 finds nothing. The toast appears and the earlier list is taken off
                // the screen rather than left showing old rows.
                Assert.Contains("toast: No Record Found!!", session.NewOutput());
                Assert.DoesNotContain("LostFoundAlllistView", session.Screen);
            }
        }
    }
}
