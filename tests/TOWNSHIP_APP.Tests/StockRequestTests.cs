/*
 * Tests the stock request flows: new requests, exchange requests for the resident's items,
 * failures once the page's service is gone, and Home's pending badges. Besides driving the pages,
 * the helpers call the session's service directly. Submit posts a request as employee E1024 of
 * SHANTIVAN, and PendingCounts reads that employee's counts split into new and exchange, movable
 * and non-movable. Home's stock sections are hidden, so their labels are read with Text and their
 * buttons tapped with TapHidden.
 */
using System;
using System.IO;
using TOWNSHIP_APP.ContentPages;
using TownshipService;
using Xamarin.Forms;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class StockRequestTests
    {
        static string PendingCounts(AppSession session)
        {
            // The request is a NewDataSet/Table XML document holding only the employee code. The
            // reply is XML text, which the tests check by substring.
            return session.Service.GET_PENDINGCOUNT(new Request("<NewDataSet><Table><EMP_CODE>E1024</EMP_CODE></Table></NewDataSet>"));
        }

        static void Submit(AppSession session, string reqType, string assetType, string stockCode, string requirement)
        {
            // reqType N or E and assetType M or N select the counter. For example, two Submit
            // calls with "N" and "M" make BadgeLabel1 read 2, and the list shows Movable.
            string table = "<EMP_CODE>E1024</EMP_CODE><STOCK_CODE>" + stockCode + "</STOCK_CODE><SITE_CODE>SHANTIVAN</SITE_CODE><REQ_TYPE>" + reqType
                + "</REQ_TYPE><USER_TYPE>EMP</USER_TYPE><ASSET_TYPE>" + assetType + "</ASSET_TYPE><REQUIREMENT>" + requirement + "</REQUIREMENT>";
            // Checking the reply here makes a refused seed request fail at once rather than in a
            // later count.
            Assert.Equal("Request Successfully Send", session.Service.SET_STOCK_REQ_SUBMIT(new Request("<NewDataSet><Table>" + table + "</Table></NewDataSet>")));
        }

        /// <summary>Home's stock sections are hidden: their elements are read and clicked as a visible one would be.</summary>
        static string Text(AppSession session, string name)
        {
            var label = (Label)session.Phone.Find(name);
            // The label is read through Phone.Get, and a null Text becomes an empty string so an
            // unset badge compares equal to "".
            return session.Phone.Get(() => label.Text ?? "");
        }

        [Fact]
        public void NewStockRequestNeedsAStockTypeAndARequirementThenIsKeptAsPending()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                session.OpenMenuItem(4);

                // Submit checks the stock type before the requirement.
                session.Tap("btn_NSR_submit");
                Assert.Contains("toast: Please Select Stock Type !!", session.NewOutput());
                session.Pick("pick_Stocktype", 0);
                session.Tap("btn_NSR_submit");
                Assert.Contains("toast: Please Enter Requirement !!", session.NewOutput());
                session.Type("Edt_Require", "Two chairs");
                session.Tap("btn_NSR_submit");

                Assert.Contains("toast: Successfully Request Sent", session.NewOutput());
                // After the submit, one new movable request is pending and no non-movable one, so
                // stock type 0 was sent as movable.
                Assert.Contains("<NowMov>1</NowMov><NewNonMov>0</NewNonMov>", PendingCounts(session));
            }
        }

        [Fact]
        public void ExchangeStockRequestListsTheResidentsItemsAndSendsTheSwitchedOnRowOnceThenFindsTheSameTownship()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                session.OpenMenuItem(5);
                // Submit before any Find has no list to send from and is refused.
                session.Tap("Submit_ESR");
                Assert.Contains("toast: Please select First!!", session.NewOutput());
                session.Tap("Find_Btn");
                // Find lists only the resident's items in one township, so a stock code from
                // elsewhere is absent.
                Assert.Contains("Label edt_stockcode: ST101", session.Screen);
                Assert.Contains("Label edt_inventry: Water Heater", session.Screen);
                Assert.DoesNotContain("ST201", session.Screen);

                session.Tap("Submit_ESR");
                Assert.Contains("toast: Please select First!!", session.NewOutput());

                // The second row is switched on and its township, requirement and remark set. It
                // goes out as one non-movable exchange request.
                session.Toggle("switch_check", 2);
                session.Do("pick " + session.N("pick_SubmitTown", 2) + " 1");
                session.Do("type " + session.N("edt_requirment", 2) + " New geyser");
                session.Do("type " + session.N("edt_remark", 2) + " Tank leaks");
                session.Tap("Submit_ESR");
                Assert.Contains("toast: Successfully Request Sent", session.NewOutput());
                Assert.Contains("<ExMov>0</ExMov><ExNonMov>1</ExNonMov>", PendingCounts(session));

                // Submitting the same row again is refused with its stock code in the toast, and
                // the count stays at 1.
                session.Tap("Submit_ESR");
                Assert.Contains("toast: Your Request Already Sent For Stock Code ST102", session.NewOutput());
                Assert.Contains("<ExNonMov>1</ExNonMov>", PendingCounts(session));

                // The row's township is not the one Find searches: the list is filled afresh.
                session.Tap("Find_Btn");
                Assert.Contains("Label edt_stockcode: ST101", session.Screen);
                Assert.DoesNotContain("New geyser", session.Screen);
            }
        }

        [Fact]
        public void ExchangeStockRequestShowsWhyASubmitOrFindFailsWhenTheServiceIsDown()
        {
            using (var session = new AppSession())
            {
                session.StartSignedIn();
                // The page's service goes down after a Find; the connection check still answers.
                var service = new TownshipServer(session.Service.Url.Replace("127.0.0.1", "127.0.0.2"), AppSession.DataFile, TextWriter.Null);
                service.Start();
                Environment.SetEnvironmentVariable("TOWNSHIP_SERVICE_URL", service.ServiceUrl);
                session.OpenMenuItem(5);
                session.Tap("Find_Btn");
                session.Toggle("switch_check");
                session.Type("edt_requirment", "New fan");
                session.Type("edt_remark", "Noisy");
                service.Dispose();
                // This read discards the earlier output, so the next assertion sees only the
                // submit's toast.
                session.NewOutput();

                session.Tap("Submit_ESR");
                Assert.Contains("toast: Connection refused", session.NewOutput());
                // The exchange page's wait indicator no longer shows as running after the failure.
                Assert.DoesNotContain("waitCycleExStockreq: running", session.Screen);
                session.Tap("Find_Btn");
                Assert.Contains("toast: Connection refused", session.NewOutput());
            }
        }

        [Fact]
        public void HomeCountsThePendingRequestsAndItsButtonsOpenThePendingListOfTheirKind()
        {
            using (var session = new AppSession())
            {
                Submit(session, "N", "M", "", "Two chairs");
                Submit(session, "N", "M", "", "A table");
                // The first Home is created before the profile is fetched after a sign-in.
                session.SignIn("9876543210");
                // The two seeded new movable requests show as 2 on the first badge. The
                // non-movable badge is empty rather than 0.
                Assert.Equal("2", Text(session, "BadgeLabel1"));
                Assert.Equal("", Text(session, "BadgeLabel2"));

                session.TapHidden("btn_Newallow_nonMovable");
                // With no non-movable new requests, the button sets the message label and does not
                // open a list.
                Assert.Equal("No Panding Request", Text(session, "lblMessage"));
                session.TapHidden("btn_Newallow_Movable");
                // The movable button opens RequestStock, which lists each request with its
                // requirement, requester and type.
                Assert.IsType<RequestStock>(session.Phone.Page);
                Assert.Contains("Label edt_srno_: 2", session.Screen);
                Assert.Contains("Label edt_requirment: A table", session.Screen);
                Assert.Contains("Label edt_name: Ravi Patel", session.Screen);
                Assert.Contains("Label edt_type: Movable", session.Screen);

                Submit(session, "E", "N", "ST102", "New geyser");
                // Opening Home again from the menu counts the exchange request just posted on the
                // fourth badge.
                session.OpenMenuItem(1);
                Assert.Equal("1", Text(session, "BadgeLabel4"));
                session.TapHidden("btn_Exchange_nonMovable");
                Assert.Contains("Label edt_requirment: New geyser", session.Screen);
                // The exchange list holds only exchange requests, not the new ones.
                Assert.DoesNotContain("Two chairs", session.Screen);
            }
        }
    }
}
