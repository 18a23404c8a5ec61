/*
 * Tests the complaint pages end to end. Each test builds its own AppSession through
 * OpenComplaints, already signed in on a phone or tablet layout and standing on the complaint
 * page. It then drives switches, pickers and entries by element name. Toasts are checked through
 * NewOutput, which returns only what was printed since its last call, so a test often calls it
 * once to drop earlier text. The complaint list is checked through Listed, which reads the screen
 * text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    // Complaints from Home's Complaint tile: ComplaintPageMob with ComplaintAckShowMob on the phone,
    // ComplaintPage with ComplaintAckShow on the tablet. 9876543211 is E1024-2, of E1024's household
    // (9876543210), whose complaints 1 (ATTEND) and 2 (COMPLETED) are in the data file.
    public class ComplaintTests
    {
        /// <summary>
        /// The caller owns the returned session and disposes it with using, which stops the phone
        /// and the service and deletes the storage folder.
        /// </summary>
        static AppSession OpenComplaints(string mobileNo, bool tablet)
        {
            var session = new AppSession();
            session.StartSignedIn(mobileNo, tablet);
            session.Tap("complaintimg");
            return session;
        }

        /// <summary>The listed complaints as "number status", in order.</summary>
        static string Listed(AppSession session)
        {
            // The lazy [\s\S]*? pairs each Edt_ComplaintNo with the first Edt_Status after it, so
            // the result follows screen order; with the data file's two complaints it gives "1
            // ATTEND, 2 COMPLETED".
            return string.Join(", ", Regex.Matches(session.Screen, @"Label Edt_ComplaintNo: (\S+)[\s\S]*?Label Edt_Status: (\S+)").Select(m => m.Groups[1] + " " + m.Groups[2]));
        }

        [Theory]
        [InlineData(false, "9876543211")]
        [InlineData(true, "9876543210")]
        public void AddingAComplaintAndAFeedbackListsThemPending(bool tablet, string mobileNo)
        {
            using (var session = OpenComplaints(mobileNo, tablet))
            {
                // The list's filter is loaded once before a complaint of a new call category.
                session.Toggle("ViewComplaint_Switch");
                // The add-complaint switch opens the form that the pickers below belong to.
                session.Toggle("AddComplain_Switch");
                session.Pick("ServiceGroupPicker", 1);
                session.Pick("CallCategoryPicker", 2);
                // Gardening has no call categories: Electrical's may not be sent with it.
                session.Pick("ServiceGroupPicker", 3);
                // Electrical's call category is still selected under Gardening, so the add must
                // fail on the call category check.
                session.Tap("ButtonAddComplaint");
                Assert.Contains("toast: Please select call category!", session.NewOutput());
                session.Pick("ServiceGroupPicker", 1);
                session.Pick("CallCategoryPicker", 1);
                session.Tap("ButtonAddComplaint");
                // Category and call category are now valid, so the next failing check is the empty
                // details.
                Assert.Contains("toast: Please enter complaint details!", session.NewOutput());

                // The ampersand and angle brackets check that the details reach the service and
                // come back unchanged (see the Edt_Remarks assertion below).
                session.Type("Edt_ComplaintDetails", "Fan & light <not> working");
                session.Tap("ButtonAddComplaint");
                Assert.Contains("toast: Complaint Added", session.NewOutput());

                // Pick_Category index 1 makes this entry a feedback; with service group 2 and no
                // call category, row 5 is expected to show Plumbing as its call category.
                session.Pick("Pick_Category", 1);
                session.Pick("ServiceGroupPicker", 2);
                session.Type("Edt_ComplaintDetails", "Quick plumber");
                session.Tap("ButtonAddComplaint");
                Assert.Contains("toast: Feedback Added", session.NewOutput());

                session.Toggle("ViewComplaint_Switch");
                // The two new entries follow the data file's complaints, both PENDING.
                Assert.Equal("1 ATTEND, 2 COMPLETED, 4 PENDING, 5 PENDING", Listed(session));
                // The reloaded filter must now hold Power failure, the new complaint's call
                // category, after ALL and the two older ones.
                Assert.Contains("[0 ALL | 1 Street light | 2 Water leakage | 3 Power failure]", session.Screen);
                // The substring starts at complaint 4's row, so this call category is matched on
                // that row or a later one, not on complaints 1 or 2.
                Assert.Contains("Label Edt_CallCategory: Power failure", session.Screen.Substring(session.Screen.IndexOf("Edt_ComplaintNo: 4")));
                Assert.Contains("Label Edt_Remarks: Fan & light <not> working", session.Screen);
                Assert.Contains("Label Edt_CallCategory: Plumbing", session.Screen.Substring(session.Screen.IndexOf("Edt_ComplaintNo: 5")));

                // Discards the earlier toasts so only the acknowledgement tap's toast is checked.
                session.NewOutput();
                // The third acknowledgement icon belongs to complaint 4, which is still PENDING.
                session.Tap("AckComplaintImg", 3);
                Assert.Contains("toast: Your complaint hasn't been attended yet", session.NewOutput());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheFiltersAndTheComplaintNumberNarrowTheHouseholdsList(bool tablet)
        {
            using (var session = OpenComplaints("9876543211", tablet))
            {
                session.Toggle("ViewComplaint_Switch");
                Assert.Equal("1 ATTEND, 2 COMPLETED", Listed(session));
                // Only the household's two call categories are offered, after ALL at index 0.
                Assert.Contains("[0 ALL | 1 Street light | 2 Water leakage]", session.Screen);

                // Index 2 is Water leakage, which only complaint 2 has.
                session.Pick("Pick_CallCategory", 2);
                Assert.Equal("2 COMPLETED", Listed(session));
                // Reopened, the list shows no filter, as its pickers do.
                session.Pick("Pick_Status", 3);
                // Switching the list off and on again reopens it, which resets both pickers and
                // the list.
                session.Toggle("ViewComplaint_Switch");
                session.Toggle("ViewComplaint_Switch");
                Assert.Equal("1 ATTEND, 2 COMPLETED", Listed(session));
                session.Pick("Pick_CallCategory", 0);
                // With the call category back at ALL, status index 2 leaves only complaint 1.
                session.Pick("Pick_Status", 2);
                Assert.Equal("1 ATTEND", Listed(session));

                // The number search replaces the filters; the next picker change drops it and
                // lists the whole household again.
                session.Type("Edt_ComplaintNo", "2");
                session.Tap("ReloadImg");
                Assert.Equal("2 COMPLETED", Listed(session));
                session.Pick("Pick_CallCategory", 0);
                Assert.Equal("1 ATTEND, 2 COMPLETED", Listed(session));

                session.Type("Edt_ComplaintNo", "");
                session.Tap("ReloadImg");
                // An empty number raises an alert, which shows on the screen rather than in the
                // output.
                Assert.Contains("alert: Alert: Please enter complaint no.", session.Screen);
            }
        }

        [Theory]
        [InlineData(false, "9876543211", 1, "1 PENDING", "toast: Your complaint hasn't been attended yet")]
        [InlineData(true, "9876543210", 0, "1 COMPLETED", "toast: Complaint is Resolved,Can't Reopen!!")]
        public void AcknowledgingAnAttendedComplaintSetsItsNewStatus(bool tablet, string mobileNo, int resolved, string listed, string toastAfter)
        {
            using (var session = OpenComplaints(mobileNo, tablet))
            {
                session.Toggle("ViewComplaint_Switch");
                session.NewOutput();
                // The second icon is complaint 2, which is already COMPLETED.
                session.Tap("AckComplaintImg", 2);
                Assert.Contains("toast: Complaint is Resolved,Can't Reopen!!", session.NewOutput());

                // The first icon is complaint 1 (ATTEND); its popup shows the complaint's remarks
                // until it is closed.
                session.Tap("AckComplaintImg", 1);
                Assert.Contains("Label Remarks_: Street light off near block B", session.Screen);
                session.Tap("CloseACKBtn");
                Assert.DoesNotContain("Remarks_", session.Screen);

                session.Tap("AckComplaintImg", 1);
                session.Pick("Pick_Resolved", resolved);
                // Saving must fail while the feedback entry is blank, whatever the resolved
                // choice.
                session.Tap("SaveACKBtn");
                Assert.Contains("toast: Feedback cannot be blank", session.NewOutput());
                session.Type("Edt_Feedback", "Checked at night");
                session.Tap("SaveACKBtn");
                Assert.Contains("toast: Acknowledgement saved!", session.NewOutput());
                Assert.DoesNotContain("Remarks_", session.Screen);
                // Only complaint 1's status changes; complaint 2 stays COMPLETED.
                Assert.Equal(listed + ", 2 COMPLETED", Listed(session));

                session.Tap("AckComplaintImg", 1);
                Assert.Contains(toastAfter, session.NewOutput());
            }
        }
    }
}
