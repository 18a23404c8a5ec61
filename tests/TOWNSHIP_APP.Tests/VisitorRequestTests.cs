/*
 * Covers the visitor request page in its phone and tablet layouts. Visitors queue locally in
 * Settings.AddedVisitorReq_List and are shown in a popup where rows can be removed. Saving sends
 * the queue as one group, and the status list then shows saved requests and deletes pending ones.
 * OpenForm fills the visit once and AddVisitor adds one visitor and returns that tap's output, so
 * several visitors share one visit. Theories run with the tablet flag off and on, passing the page
 * and popup types each layout uses.
 */
using System;
using System.Globalization;
using System.Linq;
using TOWNSHIP_APP.ContentPages;
using TOWNSHIP_APP.Helpers;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class VisitorRequestTests
    {
        /// <summary>
        /// Three days ahead of today, written day-first in the invariant culture. The queue stores
        /// the date in the same form, so the two compare equal.
        /// </summary>
        static readonly string Expected = DateTime.Today.AddDays(3).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        /// <summary>Opens Visitor Request from Home and fills the visit: date, 14:30, 2 days, reason Wedding.</summary>
        static void OpenForm(AppSession session)
        {
            session.Tap("visitimg");
            session.Toggle("VisitReq_switch");
            session.Do("date " + session.N("VR_date") + " " + Expected);
            session.Do("time " + session.N("VR_time") + " 14:30");
            session.Type("Edt_visitdays", "2");
            session.Type("Edt_Reasonvisit", "Wedding");
        }

        /// <summary>
        /// Every visitor gets age 34, gender 0, relation 1 and a lower-case vehicle number. The
        /// queue stores these as 34, M, Friends and the number upper-cased.
        /// </summary>
        static string AddVisitor(AppSession session, string name, string mobile)
        {
            session.Type("Edt_visitname", name);
            session.Type("Edt_visitmob", mobile);
            session.Type("Edt_age", "34");
            session.Pick("Pick_genderVIR", 0);
            session.Pick("Pick_relationVIR", 1);
            session.Type("Edt_vehicleNo", "gj01ab1234");
            session.Tap("ButtunVRAddReq");
            return session.NewOutput();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AddRequestQueuesEachVisitorUnderTheSameReasonAndWantsAName(bool tablet)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                OpenForm(session);
                // Add with no name is refused first.
                session.Tap("ButtunVRAddReq");
                Assert.Contains("toast: Please enter visitor's name", session.NewOutput());

                Assert.Contains("toast: Your Data is Added.", AddVisitor(session, "Ramesh Shah", "9123456789"));
                // An add clears the visitor fields, so this attempt with only a name typed fails
                // on the now empty age.
                session.Type("Edt_visitname", "Gopal Shah");
                session.Tap("ButtunVRAddReq");
                Assert.Contains("toast: Set Age Between 0 to 115.", session.NewOutput());
                // An empty mobile number is accepted. A repeat of a queued visitor's name and
                // mobile under the same reason is refused.
                Assert.Contains("toast: Your Data is Added.", AddVisitor(session, "Sita Shah", ""));
                Assert.Contains("toast: Visitor already added under same reason!", AddVisitor(session, "Ramesh Shah", "9123456789"));

                // Only the two accepted visitors are queued, in the order they were added.
                Assert.Equal(new[] { "Ramesh Shah", "Sita Shah" }, Settings.AddedVisitorReq_List.Select(v => v.Added_Visitor_Name));
                var first = Settings.AddedVisitorReq_List[0];
                // Besides the visit and visitor fields, each entry stores site code SHA and site
                // name SHANTIVAN.
                Assert.Equal(new[] { Expected, "14:30", "2", "Wedding", "9123456789", "34", "M", "Friends", "GJ01AB1234", "SHA", "SHANTIVAN" },
                    new[] { first.Added_Expect_Date, first.Added_Arrival_Time, first.Added_Duration_Day, first.Added_Reason_, first.Added_Visitor_MobileNo, first.Added_Age_, first.Added_Gender_, first.Added_Relation_, first.Added_VehicleNo_, first.Added_Sitecode_, first.Added_Sitename_ });
                // After the first add the reason entry is disabled, keeping the queue under one
                // reason. The comparison ignores case.
                Assert.Contains("Entry Edt_Reasonvisit: \"Wedding\" (placeholder Enter reason) (disabled)", session.Screen, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Theory]
        [InlineData(false, typeof(VisitorRequestMob), typeof(VisitorRequestShowMob))]
        [InlineData(true, typeof(VisitorRequest), typeof(VisitorRequestShow))]
        public void ShowRequestListsTheQueueAndSaveRequestSavesItAsOneGroup(bool tablet, Type page, Type popup)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                OpenForm(session);
                session.Tap("ButtunVRShowReq");
                // Show with an empty queue is refused.
                Assert.Contains("toast: Please Add First Your Details!", session.NewOutput());
                AddVisitor(session, "Ramesh Shah", "9123456789");
                AddVisitor(session, "Sita Shah", "");
                AddVisitor(session, "Gopal Shah", "");

                session.Tap("ButtunVRShowReq");
                Assert.IsType(popup, session.Phone.Page);
                Assert.Contains("3 rows", session.Screen);
                // Deleting the second of three rows removes it from the popup's list.
                session.Tap("Del_VIReq", 2);
                Assert.Contains("2 rows", session.Screen);
                Assert.DoesNotContain("Sita Shah", session.Screen);
                session.Tap("Savebutton_VIshow");

                // After a save the popup closes, the queue is emptied, and the reason entry is
                // cleared and enabled again.
                Assert.Contains("toast: Request saved successfully!", session.NewOutput());
                Assert.IsType(page, session.Phone.Page);
                Assert.Empty(Settings.AddedVisitorReq_List);
                Assert.Contains("Entry Edt_Reasonvisit: \"\"", session.Screen);
                Assert.DoesNotContain("(disabled)", session.Screen);
                session.Toggle("ViewReq_switch");
                // The list holds the resident's two seeded requests plus the two just saved.
                Assert.Contains("List VisitorviewReqlistView: 4 rows", session.Screen);
                // The text from the "row 3" marker on covers the two new rows. Splitting on a
                // field line gives one more part than it has matches: two matches give three
                // parts, so Length - 1 is 2. Each new row has group 3, today's date and APPROVAL
                // PENDING.
                string saved = session.Screen.Substring(session.Screen.IndexOf("row 3"));
                string today = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                Assert.Equal(2, saved.Split("Edt_GrpVR: 3\n").Length - 1);
                Assert.Equal(2, saved.Split("Edt_RDateVR: " + today + "\n").Length - 1);
                Assert.Equal(2, saved.Split("Edt_StatusVR: APPROVAL PENDING\n").Length - 1);
                Assert.Matches("RAMESH SHAH(.*\n)*.*GOPAL SHAH", saved);
                Assert.DoesNotContain("SITA SHAH", saved);
            }
        }

        [Theory]
        [InlineData(false, typeof(VisitorRequestShowMob))]
        [InlineData(true, typeof(VisitorRequestShow))]
        public void SaveSendsMarkupAsTextAndKeepsTheQueueWhenTheServiceRefusesIt(bool tablet, Type popup)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                OpenForm(session);
                // An ampersand in the reason and in the name goes through as text, and the save
                // succeeds.
                session.Type("Edt_Reasonvisit", "Wedding & reception");
                AddVisitor(session, "Shah & Sons", "9123456789");
                session.Tap("ButtunVRShowReq");
                session.Tap("Savebutton_VIshow");
                Assert.Contains("toast: Request saved successfully!", session.NewOutput());

                // This group repeats the earlier date for the same visitor, so the save is
                // refused. The popup stays open and the queue keeps both entries.
                session.Do("date " + session.N("VR_date") + " " + Expected);
                session.Type("Edt_visitdays", "2");
                session.Type("Edt_Reasonvisit", "Wedding");
                AddVisitor(session, "Shah & Sons", "9123456789");
                AddVisitor(session, "Sita Shah", "9123456781");
                session.Tap("ButtunVRShowReq");
                session.Tap("Savebutton_VIshow");
                Assert.Contains("toast: VISITOR ALREADY REQUESTED FOR THIS DATE", session.NewOutput());
                Assert.IsType(popup, session.Phone.Page);
                Assert.Equal(2, Settings.AddedVisitorReq_List.Count);

                // Removing the first row, the repeated visitor, lets the rest save.
                session.Tap("Del_VIReq", 1);
                session.Tap("Savebutton_VIshow");
                Assert.Contains("toast: Request saved successfully!", session.NewOutput());
                session.Toggle("ViewReq_switch");
                // The repeated name appears in the status list exactly once.
                Assert.Single(session.Screen.Split("Edt_nameVR: SHAH & SONS\n").Skip(1));
                Assert.Contains("Edt_nameVR: SITA SHAH", session.Screen);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RequestStatusListsTheResidentsRequests(bool tablet)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                session.Tap("visitimg");
                session.Toggle("ViewReq_switch");

                Assert.Contains("List VisitorviewReqlistView: 2 rows", session.Screen);
                // "(.*\n)*" lets any number of lines sit between the group, name and date fields,
                // while date and status stay one line apart.
                Assert.Matches(@"Edt_GrpVR: 1\n(.*\n)*.*Edt_nameVR: SURESH KUMAR\n(.*\n)*.*Edt_RDateVR: 05/01/2026\n.*\n.*Edt_StatusVR: APPROVAL PENDING", session.Screen);
                Assert.Contains("Edt_nameVR: ASHA KUMAR", session.Screen);
                Assert.Contains("Edt_StatusVR: VISIT COMPLETED", session.Screen);
                // A request of another resident is not listed.
                Assert.DoesNotContain("MOHAN DAS", session.Screen);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteMarksAPendingRequestDeletedOnceAndRefusesOtherStatuses(bool tablet)
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn(tablet: tablet);
                session.Tap("visitimg");
                session.Toggle("ViewReq_switch");
                // Earlier output is discarded so the first delete's toast is read on its own.
                session.NewOutput();

                session.Tap("DelRequest_", 1);
                Assert.Contains("toast: Request Deleted Successfully!", session.NewOutput());
                // The deleted request stays in the list with its delete flag set to Y, rather than
                // being removed.
                Assert.Matches(@"Edt_nameVR: SURESH KUMAR\n(.*\n)*?.*Edt_RdelVR: Y", session.Screen);

                // The same row is refused as already deleted, and the second row, which is not
                // pending, is refused as well. Only one row ends up flagged.
                session.Tap("DelRequest_", 1);
                Assert.Contains("toast: Request already deleted!", session.NewOutput());
                session.Tap("DelRequest_", 2);
                Assert.Contains("toast: Only pending request can be deleted!", session.NewOutput());
                Assert.Single(session.Screen.Split("Edt_RdelVR: Y").Skip(1));
            }
        }

        [Fact]
        public void AFamilyMemberSavesUnderTheHouseholdAndSeesAndDeletesItsRequests()
        {
            using (var session = new AppSession())
            {
                // This family member's saved request joins the household's two requests in the
                // status list, and the new third row can be deleted.
                session.StartSignedIn("9876543211");
                OpenForm(session);
                AddVisitor(session, "Ramesh Shah", "9123456789");
                session.Tap("ButtunVRShowReq");
                session.Tap("Savebutton_VIshow");
                Assert.Contains("toast: Request saved successfully!", session.NewOutput());

                session.Toggle("ViewReq_switch");
                Assert.Contains("List VisitorviewReqlistView: 3 rows", session.Screen);
                Assert.Contains("Edt_nameVR: RAMESH SHAH", session.Screen);
                session.Tap("DelRequest_", 3);
                Assert.Contains("toast: Request Deleted Successfully!", session.NewOutput());
            }
        }
    }
}
