// Stand-in service operations: lost & found. Residents report lost or found items in a township;
// a report is kept in "lost_found" with the reporter's name and mobile number from the resident
// data, and is listed back by township and kind, or as the resident's own reports.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        /// <summary>The townships a resident may choose for lost &amp; found.</summary>
        public string SITE_MST_MOBILE(Request request)
        {
            if (Resident(request["EMP_CODE"]) == null)
                return EmptySet;
            return DataSet(Rows("sites").Select(s => Columns(s, "SITE_CODE", "SITE_NAME")));
        }

        public string LOST_AND_FOUND_INFO_ENTRY_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject site = Site(request["SITE_CODE"]);
            string kind = request["INFO_TYPE"].ToUpperInvariant();
            if (resident == null)
                return "INVALID EMPLOYEE";
            if (site == null)
                return "INVALID TOWNSHIP";
            if (kind != "L" && kind != "F")
                return "INVALID INFO TYPE";
            Table("lost_found").Add(new JsonObject
            {
                ["INFO_NO"] = NextNumber("lost_found", "INFO_NO"),
                ["EMP_CODE"] = Text(resident, "EMP_CODE"),
                ["USERNAME"] = Text(resident, "EMP_NAME"),
                ["USERMOBILENO"] = Text(resident, "MOBILE_NO"),
                ["INFO_TYPE"] = kind,
                ["INFORMATION"] = request["INFO"],
                ["DATE"] = request["INFO_DATE"],
                ["TIME"] = request["INFO_TIME"],
                ["LOCATION"] = request["LOCATION"],
                ["REMARKS"] = request["MATERIAL_REMARK"],
                ["SITE_CODE"] = Text(site, "SITE_CODE"),
            });
            return "SUCCESS";
        }

        /// <summary>Every resident's reports of one township and kind.</summary>
        public string LOST_AND_FOUND_ALL_ENTRY_MOBILE(Request request)
        {
            if (Resident(request["EMP_CODE"]) == null)
                return EmptySet;
            return Reports(r => Same(Text(r, "SITE_CODE"), request["SITE_CODE"]) && Same(Text(r, "INFO_TYPE"), request["INFO_TYPE"]), true);
        }

        /// <summary>
        /// The resident's own reports. The popup sends the code cut before its last hyphen, so a
        /// household's reports (E1024, E1024-2) are listed together.
        /// </summary>
        public string LOST_AND_FOUND_SELF_ENTRY_MOBILE(Request request)
        {
            string empCode = request["EMP_CODE"];
            if (empCode == "")
                return EmptySet;
            return Reports(r => Same(Text(r, "EMP_CODE"), empCode) || Same(Household(Text(r, "EMP_CODE")), empCode), false);
        }

        string Reports(System.Func<JsonObject, bool> filter, bool withReporter)
        {
            return DataSet(Rows("lost_found").Where(filter).Select(r =>
            {
                var row = withReporter ? Columns(r, "USERNAME", "USERMOBILENO") : new JsonObject();
                row["REQTYPE"] = Text(r, "INFO_TYPE") == "F" ? "FOUND" : "LOST";
                foreach (string column in new[] { "INFORMATION", "DATE", "TIME", "LOCATION", "REMARKS" })
                    row[column] = Text(r, column);
                row["TOWNSHIP"] = Text(Site(Text(r, "SITE_CODE")) ?? new JsonObject(), "SITE_NAME");
                return row;
            }));
        }
    }
}
