// Stand-in service operations: visitor requests. A saved batch of visitors becomes one group, each
// visitor a request of its own (status APPROVAL PENDING, today's request date); a batch with a
// visitor the resident already has a request for on that date is refused whole (CHECK_2). The
// status list gives the resident's requests, and a delete marks one visitor's request deleted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        static readonly string[] VisitorRequestColumns = { "GROUPNO", "EXPECTEDDATE", "DURATION", "VISITORNAME", "VISITORNO", "MOBILENO", "VEHICLENO", "STATUS", "REQUESTDATE", "REQUESTDELETE" };

        public string VISITOR_REQUEST_SAVE_MOBILE(Request request)
        {
            if (request.Tables.Count == 0 || Resident(request["EMP_CODE"]) == null)
                return DataSet(new[] { new JsonObject { ["TASK"] = "CHECK_1", ["MSG"] = "Resident not found" } }, "Table1");
            if (request.Tables.Any(v => ResidentVisitorRequests(Cell(v, "EMP_CODE")).Any(r => !Same(Text(r, "REQUESTDELETE"), "Y")
                    && Same(Text(r, "VISITORNAME"), Cell(v, "NAME")) && Same(Text(r, "EXPECTEDDATE"), Cell(v, "EXPETED_DATE")))))
                return DataSet(new[] { new JsonObject { ["TASK"] = "CHECK_2", ["MSG"] = "Visitor already requested for this date" } }, "Table1");
            string group = NextNumber("visitor_requests", "GROUPNO").ToString();
            string requestDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            foreach (var visitor in request.Tables)
            {
                Table("visitor_requests").Add(new JsonObject
                {
                    ["GROUPNO"] = group,
                    ["VISITORNO"] = NextNumber("visitor_requests", "VISITORNO").ToString(),
                    ["EMP_CODE"] = Cell(visitor, "EMP_CODE"),
                    ["LOGINID"] = Cell(visitor, "LOGINID"),
                    ["FCODE"] = Cell(visitor, "FCODE"),
                    ["SITE_CODE"] = Cell(visitor, "SITECODE"),
                    ["EXPECTEDDATE"] = Cell(visitor, "EXPETED_DATE"),
                    ["ARRIVAL_TIME"] = Cell(visitor, "ARRIVAL_TIME"),
                    ["DURATION"] = Cell(visitor, "DURATION_DAYS"),
                    ["REASON"] = Cell(visitor, "REASONFORVISIT"),
                    ["VISITORNAME"] = Cell(visitor, "NAME"),
                    ["MOBILENO"] = Cell(visitor, "MOBILENO"),
                    ["AGE"] = Cell(visitor, "AGE"),
                    ["GENDER"] = Cell(visitor, "GENDER"),
                    ["RELATION"] = Cell(visitor, "RELATION"),
                    ["VEHICLENO"] = Cell(visitor, "VEHICLENO"),
                    ["STATUS"] = "APPROVAL PENDING",
                    ["REQUESTDATE"] = requestDate,
                    ["REQUESTDELETE"] = "N"
                });
            }
            return DataSet(new[] { new JsonObject { ["TASK"] = "INSERT", ["MSG"] = "SUCCESS" } }, "Table1");
        }

        public string VISITOR_REQUEST_STATUS_FILL_GRID_MOBILE(Request request)
        {
            return DataSet(ResidentVisitorRequests(request["EMP_CODE"]).Select(r => Columns(r, VisitorRequestColumns)));
        }

        public string VISITOR_REQUEST_DELETE_MOBILE(Request request)
        {
            JsonObject visitor = ResidentVisitorRequests(request["EMP_CODE"])
                .FirstOrDefault(r => Same(Text(r, "GROUPNO"), request["VISITOR_GROUP_NO"]) && Same(Text(r, "VISITORNO"), request["VISITOR_NO"]));
            if (visitor == null)
                return "NOT FOUND";
            if (Same(Text(visitor, "REQUESTDELETE"), "Y"))
                return "ALREADY DELETED";
            visitor["REQUESTDELETE"] = "Y";
            visitor["DELETED_BY"] = request["REQUEST_DELETE_BY"];
            return "SUCCESS";
        }

        /// <summary>
        /// The requests saved under that employee code (the pages send it cut before its last
        /// hyphen, so a family member sees the household's requests); none for a code that is no
        /// resident's.
        /// </summary>
        IEnumerable<JsonObject> ResidentVisitorRequests(string empCode)
        {
            if (string.IsNullOrWhiteSpace(empCode) || Resident(empCode) == null)
                return Enumerable.Empty<JsonObject>();
            return Rows("visitor_requests").Where(r => Same(Text(r, "EMP_CODE"), empCode));
        }
    }
}
