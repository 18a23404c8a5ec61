// Stand-in service operations: a resident's family and domestic staff passes, the lookup of a
// domestic staff pass by its number, and pass requests (new, re-issue, cancel, delete) recorded
// against the rows they name; a row's latest request is its request status.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        static readonly Dictionary<string, string> PassRequestStatus = new Dictionary<string, string>
        {
            { "N", "New Pass Requested" },
            { "I", "Re-Issue Requested" },
            { "C", "Cancel Requested" },
            { "D", "Delete Requested" },
        };

        public string GET_PASSREQSEARCH(Request request)
        {
            JsonObject resident = PassResident(request["EMP_CODE"], request["SITE_CODE"]);
            if (resident == null)
                return EmptySet;
            string reqFor = request["REQ_FOR"], reqType = request["REQ_TYPE"];
            var rows = new List<JsonObject>();
            foreach (JsonObject holder in PassHolders(resident).Where(h => Same(reqFor, "A") || PassRequestFor(h) == reqFor.ToUpper()))
            {
                JsonObject latest = LatestPassRequest(holder);
                if (reqType != "" && !Same(Text(latest ?? new JsonObject(), "REQ_TYPE"), reqType))
                    continue;
                var row = new JsonObject();
                foreach (string column in new[] { "SRNO", "TYPE", "NAME", "RELATION", "MOBILE", "STATUS", "PassNo", "PassStatus" })
                {
                    string value = column == "STATUS" && latest != null ? PassRequestStatus[Text(latest, "REQ_TYPE")] : Text(holder, column);
                    // A value the service does not hold is left out, as DataSet.GetXml leaves out nulls.
                    if (value != "")
                        row[column] = value;
                }
                rows.Add(row);
            }
            return DataSet(rows);
        }

        public string GET_PASSREQSEARCH_D(Request request)
        {
            string passNo = request["PASS_NO"];
            JsonObject staff = Rows("pass_holders").FirstOrDefault(h => PassRequestFor(h) == "D" && passNo != "" && Same(Text(h, "PassNo"), passNo));
            if (staff == null)
                return EmptySet;
            var row = new JsonObject
            {
                ["S_CODE"] = Text(staff, "SRNO"),
                ["STAFF_NAME"] = Text(staff, "NAME"),
                ["STAFF_GENDER"] = Text(staff, "GENDER"),
                ["STAFF_MOB_NO"] = Text(staff, "MOBILE"),
            };
            return DataSet(new[] { row });
        }

        /// <summary>
        /// One Table per selected row; the whole batch is checked before any request is recorded.
        /// </summary>
        public string SET_PASSREQSUBMIT(Request request)
        {
            var accepted = new List<JsonObject>();
            foreach (IDictionary<string, string> table in request.Tables)
            {
                string reqType = Cell(table, "REQ_TYPE"), reqFor = Cell(table, "REQ_FOR");
                JsonObject resident = PassResident(Cell(table, "EMP_CODE"), Cell(table, "SITE_CODE"));
                if (resident == null)
                    return "Invalid Employee or Site";
                if (!PassRequestStatus.ContainsKey(reqType))
                    return "Invalid Request Type";
                string code = Cell(table, "F_CODE") != "" ? Cell(table, "F_CODE") : Cell(table, "S_CODE");
                JsonObject holder = PassHolders(resident).FirstOrDefault(h => code != "" && Same(Text(h, "SRNO"), code) && (reqFor == "" || PassRequestFor(h) == reqFor));
                if (holder == null)
                    return "Record not found";
                if ((reqType == "I" || reqType == "C") && Text(holder, "PassNo") == "")
                    return "No pass issued for " + Text(holder, "NAME");
                accepted.Add(new JsonObject
                {
                    ["EMP_CODE"] = Text(holder, "EMP_CODE"),
                    ["SRNO"] = Text(holder, "SRNO"),
                    ["REQ_FOR"] = PassRequestFor(holder),
                    ["PASS_NO"] = Text(holder, "PassNo"),
                    ["REQ_TYPE"] = reqType,
                });
            }
            if (accepted.Count == 0)
                return EmptySet;
            foreach (JsonObject row in accepted)
            {
                row["REQ_NO"] = NextNumber("pass_requests", "REQ_NO");
                Table("pass_requests").Add(row);
            }
            return "Success";
        }

        /// <summary>The resident of that code, when the site sent is the resident's own.</summary>
        JsonObject PassResident(string empCode, string siteName)
        {
            JsonObject resident = Resident(empCode);
            JsonObject site = Site(siteName);
            return resident != null && site != null && Same(Text(site, "SITE_NAME"), Text(resident, "SITE_NAME")) ? resident : null;
        }

        IEnumerable<JsonObject> PassHolders(JsonObject resident)
        {
            return Rows("pass_holders").Where(h => Same(Text(h, "EMP_CODE"), Text(resident, "EMP_CODE")));
        }

        /// <summary>F for a family member, D for domestic staff.</summary>
        static string PassRequestFor(JsonObject holder)
        {
            return Text(holder, "TYPE").Substring(0, 1).ToUpper();
        }

        JsonObject LatestPassRequest(JsonObject holder)
        {
            return Rows("pass_requests").Where(r => Same(Text(r, "EMP_CODE"), Text(holder, "EMP_CODE")) && Same(Text(r, "SRNO"), Text(holder, "SRNO")))
                .OrderBy(r => int.TryParse(Text(r, "REQ_NO"), out int n) ? n : 0).LastOrDefault();
        }
    }
}
