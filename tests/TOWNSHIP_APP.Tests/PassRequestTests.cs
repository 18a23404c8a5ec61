/*
 * Exercises the pass request and vehicle pass request pages, opened from menu rows 2 and 3. Pass
 * tests read rows through RowOf, which finds a row by a name it holds, so assertions don't depend
 * on row order. Submit, delete and a later Find show how a request changes a row's status.
 * Refusals (no type, no row switched on, a batch the service rejects, being offline) leave
 * statuses as they were. Other tests cover the pass-number lookup popup, what other residents see,
 * and the vehicle form's save, clear and close.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TOWNSHIP_APP.ContentPages;
using TownshipService;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class PassRequestTests
    {
        /// <summary>Signs the resident in and opens the menu's item (2 Pass Request, 3 Vehicle Pass Request).</summary>
        static AppSession Open(string mobileNo, int menuRow)
        {
            var session = new AppSession();
            session.StartSignedIn(mobileNo);
            session.OpenMenuItem(menuRow);
            return session;
        }

        /// <summary>The screen lines of the list row that shows that name.</summary>
        static string RowOf(AppSession session, string name)
        {
            // Screen marks each list row with a line such as "[4] row 2". Splitting on those
            // lines, anchored at line starts by Multiline, gives the text before the first row and
            // then one block per row, and Skip(1) drops that leading text. Single throws when no
            // block, or more than one, has a field ending in ": name", so a missing or repeated
            // name fails the test.
            return Regex.Split(session.Screen, @"^\[\d+\] +row \d+\n", RegexOptions.Multiline).Skip(1).Single(r => r.Contains(": " + name + "\n"));
        }

        [Fact]
        public void FindListsThePassesAndASubmittedRequestShowsInTheNextFind()
        {
            using (var session = Open("9876543210", 2))
            {
                Assert.IsType<PassRequest>(session.Phone.Page);
                // Each ".*\n.*" allows exactly one other line between two listed fields, so this
                // also pins their order within the row.
                Assert.Matches("edt_srno_: 2\n.*\n.*edt_reqtype_: Family\n.*\n.*edt_name_: Meena Patel\n.*\n.*edt_relation: Wife\n.*\n.*edt_mobile: 9876543211\n.*\n.*edt_status: Approved\n.*\n.*edt_passno: FP1001\n.*\n.*edt_passvalidity: Active", RowOf(session, "Meena Patel"));
                // A row with no pass number shows "--" rather than an empty value.
                Assert.Contains("edt_passno: --", RowOf(session, "Rohan Patel"));
                Assert.Contains("edt_reqtype_: Domestic", RowOf(session, "Sunita Devi"));

                // Turning on the second row's switch and picking type 0 gets that row New Pass
                // Requested at the next Find, while the other rows keep their status.
                session.Toggle("switch_check_P", 2);
                session.Pick("pick_Reqtype", 0);
                session.Tap("btn_submit");
                Assert.Contains("toast: Successfully Request Sent", session.NewOutput());

                // Request-for index 1 narrows Find, so the row whose type is Domestic drops out
                // and both family rows stay.
                session.Pick("pick_ReqFor", 1);
                session.Tap("btn_find");
                Assert.Contains("edt_status: New Pass Requested", RowOf(session, "Rohan Patel"));
                Assert.Contains("edt_status: Approved", RowOf(session, "Meena Patel"));
                Assert.DoesNotContain("Sunita Devi", session.Screen);
            }
        }

        [Fact]
        public void SubmitAsksForATypeAndARowAndARefusedBatchRecordsNothing()
        {
            using (var session = Open("9876543210", 2))
            {
                // Submit checks the request type before the row selection.
                session.Tap("btn_submit");
                Assert.Contains("toast: Please Select Request Type !", session.NewOutput());

                session.Pick("pick_Reqtype", 1);
                session.Tap("btn_submit");
                Assert.Contains("toast: Please select Data first !", session.NewOutput());

                // Re-issue of Meena's pass and of Rohan's, who has none: the service refuses the batch.
                session.Toggle("switch_check_P", 1);
                session.Toggle("switch_check_P", 2);
                session.Tap("btn_submit");
                // The toast names the member with no pass. The next Find shows both rows
                // unchanged, so no part of the refused batch was recorded.
                Assert.Contains("toast: No pass issued for Rohan Patel", session.NewOutput());

                session.Tap("btn_find");
                Assert.Contains("edt_status: Approved", RowOf(session, "Meena Patel"));
                Assert.Contains("edt_status: --", RowOf(session, "Rohan Patel"));
            }
            // The phone was offline when the page opened, so no search loaded rows.
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                // Disposing the service before the page opens makes the page's opening search fail
                // with the no-internet toast.
                session.Service.Dispose();
                session.OpenMenuItem(2);
                Assert.Contains("toast: No Internet Connection!", session.NewOutput());
                // A new server on the same URL and data file answers from here on. Submit still
                // reports no data, because no rows were loaded when the page opened.
                using (var service = new TownshipServer(session.Service.Url, AppSession.DataFile, TextWriter.Null))
                {
                    service.Start();
                    session.Pick("pick_Reqtype", 0);
                    session.Tap("btn_submit");
                    Assert.Contains("toast: Please select Data first !", session.NewOutput());
                }
            }
        }

        [Fact]
        public void TheDeleteImageSendsADeleteRequestForTheRowsSwitchedOn()
        {
            using (var session = Open("9876543210", 2))
            {
                // The first row's delete image refuses while no switch is on.
                session.Tap("PassDelRequest_", 1);
                Assert.Contains("toast: Please select Data first !", session.NewOutput());

                session.Toggle("switch_check_P", 3);
                // The same first-row image, tapped again, now sends a delete for the switched-on
                // third row. After a Find only that row is Delete Requested, and another row
                // checked still shows Approved.
                session.Tap("PassDelRequest_", 1);
                Assert.Contains("toast: Successfully Delete Request Sent!!", session.NewOutput());

                session.Tap("btn_find");
                Assert.Contains("edt_status: Delete Requested", RowOf(session, "Sunita Devi"));
                Assert.Contains("edt_status: Approved", RowOf(session, "Meena Patel"));
            }
        }

        [Fact]
        public void AnAdminLooksUpADomesticPassByNumberInThePopup()
        {
            using (var session = Open("9876543210", 2))
            {
                // Request-for index 2 turns the page into a lookup: Submit leaves the screen and
                // Find first asks for a pass number.
                session.Pick("pick_ReqFor", 2);
                Assert.DoesNotContain("btn_submit", session.Screen);
                session.Tap("btn_find");
                Assert.Contains("toast: Please enter pass no.", session.NewOutput());

                // A family pass number finds nothing and the page stays put. Only the domestic
                // pass number opens the details popup.
                session.Type("edt_passno", "FP1001");
                session.Tap("btn_find");
                Assert.Contains("toast: No Record Found", session.NewOutput());
                Assert.IsType<PassRequest>(session.Phone.Page);

                session.Type("edt_passno", "DP2001");
                session.Tap("btn_find");
                Assert.IsType<PassDomesticDetails>(session.Phone.Page);
                Assert.Matches("edt_scode: S101\n.*\n.*edt_staffname: Sunita Devi\n.*\n.*edt_staffgender: Female\n.*\n.*edt_mobno: 9876500101", session.Screen);

                session.Tap("btn_close_PDD");
                Assert.IsType<PassRequest>(session.Phone.Page);
            }
        }

        [Fact]
        public void OtherResidentsHaveNoDomesticChoiceAndFindTheirHouseholdsPasses()
        {
            // A family member's code is sent cut before its hyphen: the household's passes.
            using (var session = Open("9876543211", 2))
            {
                // This resident's picker offers only All and Family. Opening the page lists the
                // household's three passes without a Find.
                Assert.Contains("pick_ReqFor \"Select Request Type\": All [0 All | 1 Family]", session.Screen);
                Assert.Contains("List PSlistView: 3 rows", session.Screen);
            }
            using (var session = Open("9876543212", 2))
            {
                Assert.Contains("List PSlistView: 1 row", session.Screen);
                Assert.Contains("edt_passvalidity: Expired", RowOf(session, "Priya Shah"));
            }
            using (var session = Open("9876543213", 2))
            {
                // With no passes, opening the page shows a toast and disables Submit.
                Assert.Contains("toast: No Record Found. Please try again!!", session.NewOutput());
                Assert.Contains("Button btn_submit: Submit (disabled)", session.Screen);
            }
        }

        [Fact]
        public void AVehicleSavedInTheFormShowsInTheListAndTheChecksSwitchSections()
        {
            using (var session = Open("9876543210", 3))
            {
                Assert.IsType<VehiclePassRequest>(session.Phone.Page);
                // The checkbox reveals the add form. Picker indices show up in the saved row as
                // their display texts.
                session.Toggle("Addupdatevehicle_check");
                session.Pick("pick_VehicleType", 1);
                session.Type("edt_vehicleNO", "GJ01AB1234");
                session.Pick("pick_Vehiclecompny", 2);
                session.Type("edt_vehicleModel", "Activa");
                session.Type("edt_vehicleColor", "Red");
                session.Tap("ButtunSave");
                Assert.Matches("VehicleNo_: GJ01AB1234\n.*\n.*VehicleCompany_: Honda MotoCrop\n.*\n.*VehicleModel_: Activa\n.*\n.*VehicleType_: 2 Wheeler\n.*\n.*VehicleColor_: Red", session.Screen);

                // Clear resets the type picker to its placeholder and empties the vehicle number.
                session.Tap("ButtunClear");
                Assert.Contains("pick_VehicleType \"Select Vehicle Type\": Select Vehicle Type [", session.Screen);
                Assert.Contains("edt_vehicleNO: \"\"", session.Screen);

                // Close unchecks the box and hides the form.
                session.Tap("ButtunClose");
                Assert.Contains("CheckBox Addupdatevehicle_check: [ ]", session.Screen);
                Assert.DoesNotContain("ButtunSave", session.Screen);

                // The other checkbox shows the new-pass section, and the add form stays hidden.
                session.Toggle("vehiclepassReq_check");
                Assert.Contains("Button NewPa_button: New Pass", session.Screen);
                Assert.DoesNotContain("ButtunSave", session.Screen);
            }
        }
    }
}
