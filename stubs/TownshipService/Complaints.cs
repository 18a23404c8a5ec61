// Stand-in service operations: complaints and feedback. Service groups and call categories come
// from the data file per site; complaints are numbered as they are saved, start PENDING, are
// attended by the township staff outside the app (ATTEND), and the resident's acknowledgement
// completes them (Y) or sends them back to PENDING (N).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        /// <summary>The list's status filter (CONDI); ALL filters nothing.</summary>
        static readonly Dictionary<string, string> StatusOfCondition = new Dictionary<string, string> { ["P"] = "PENDING", ["A"] = "ATTEND", ["Y"] = "COMPLETED" };

        public string FIND_SRV_GRP_MOBILE(Request request)
        {
            return WithPlaceholder("service_groups", "SRV_CODE", Rows("service_groups").Where(g => Same(Text(g, "SITE_CODE"), request["SITE_CODE"])), "SRV_CODE", "SERVICE_DESC");
        }

        public string FIND_CALL_CTG_MOBILE(Request request)
        {
            return WithPlaceholder("call_categories", "CTG_CODE", Rows("call_categories").Where(c => Same(Text(c, "SITE_CODE"), request["SITE_CODE"])
                && Same(Text(c, "SRV_CODE"), request["SRV_CODE"]) && Same(Text(c, "CATEGORY"), request["CATEGORY"])), "CTG_NAME", "CTG_CODE");
        }

        public string COMPL_SAVE_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject group = Rows("service_groups").FirstOrDefault(g => Text(g, "SRV_CODE") != "" && Same(Text(g, "SITE_CODE"), request["SITE_CODE"]) && Same(Text(g, "SRV_CODE"), request["SERVICE_CODE"]));
            string category = request["CATEGORY"].ToUpperInvariant();
            JsonObject callCategory = category == "C" ? Category(Text(group ?? new JsonObject(), "SITE_CODE"), request["CTG_CODE"]) : null;
            if (resident == null || group == null || (category != "F" && callCategory == null) || request["RES_REMARKS"] == "")
                return "FAILED";
            Table("complaints").Add(new JsonObject
            {
                ["COMPLAIN_NO"] = NextNumber("complaints", "COMPLAIN_NO").ToString(),
                ["EMP_CODE"] = Text(resident, "EMP_CODE"),
                ["SITE_CODE"] = Text(group, "SITE_CODE"),
                ["SERVICE_CODE"] = Text(group, "SRV_CODE"),
                ["CATEGORY"] = category,
                ["CTG_CODE"] = callCategory == null ? "" : Text(callCategory, "CTG_CODE"),
                ["REMARKS"] = request["RES_REMARKS"],
                ["STATUS"] = "PENDING",
            });
            return "SUCCESS";
        }

        /// <summary>The call categories of the resident's complaints: the list's filter.</summary>
        public string FIND_CALL_CTG_ACK_MOBILE(Request request)
        {
            return DataSet(ComplaintsOf(request["EMP_CODE"])
                .Select(c => Category(Text(c, "SITE_CODE"), Text(c, "CTG_CODE")))
                .Where(c => c != null).Distinct()
                .Select(c => new JsonObject { ["SRV_CTG"] = Text(c, "CTG_CODE"), ["CTG_NAME"] = Text(c, "CTG_NAME") }));
        }

        public string COMPLINT_ACK_FILL_GRID_MOBILE(Request request)
        {
            StatusOfCondition.TryGetValue(request["CONDI"].ToUpperInvariant(), out string status);
            return DataSet(ComplaintsOf(request["EMP_CODE"])
                .Where(c => Same(Text(c, "SITE_CODE"), request["SITE_CODE"])
                    && (status == null || Text(c, "STATUS") == status)
                    && (request["CONDI1"] == "" || Same(Text(c, "CTG_CODE"), request["CONDI1"]))
                    && (request["COMP_NO"] == "" || Same(Text(c, "COMPLAIN_NO"), request["COMP_NO"])))
                .Select(ListRow));
        }

        /// <summary>A complaint as the list shows it: a feedback's call category is its service group.</summary>
        JsonObject ListRow(JsonObject complaint)
        {
            JsonObject callCategory = Category(Text(complaint, "SITE_CODE"), Text(complaint, "CTG_CODE"));
            JsonObject group = Rows("service_groups").FirstOrDefault(g => Same(Text(g, "SITE_CODE"), Text(complaint, "SITE_CODE")) && Same(Text(g, "SRV_CODE"), Text(complaint, "SERVICE_CODE")));
            JsonObject row = Columns(complaint, "COMPLAIN_NO", "PASSNO", "EMP_CODE");
            row["NAME"] = Text(Resident(Text(complaint, "EMP_CODE")) ?? new JsonObject(), "EMP_NAME");
            row["CALL_CATEGORY"] = callCategory != null ? Text(callCategory, "CTG_NAME") : Text(group ?? new JsonObject(), "SERVICE_DESC");
            row["REMARKS"] = Text(complaint, "REMARKS");
            row["STATUS"] = Text(complaint, "STATUS");
            return row;
        }

        /// <summary>
        /// A resident of the household that filed the complaint acknowledges it once it is
        /// attended: Y completes it, N sends it back to PENDING.
        /// </summary>
        public string COMPL_RESOLVE_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject complaint = Rows("complaints").FirstOrDefault(c => Same(Text(c, "COMPLAIN_NO"), request["COMP_NO"]) && Same(Text(c, "SITE_CODE"), request["SITE_CODE"]));
            string resolved = request["RESOLVED"].ToUpperInvariant();
            if (resident == null || complaint == null || !Same(Household(Text(complaint, "EMP_CODE")), Household(Text(resident, "EMP_CODE")))
                || Text(complaint, "STATUS") != "ATTEND" || (resolved != "Y" && resolved != "N") || request["FEEDBACK"] == "")
                return "FAILED";
            complaint["STATUS"] = resolved == "Y" ? "COMPLETED" : "PENDING";
            complaint["FEEDBACK"] = request["FEEDBACK"];
            return "SUCCESS";
        }

        /// <summary>
        /// The rows that match, after the list's placeholder row (the one with an empty code),
        /// which the pickers treat as nothing chosen; no match gives the empty set.
        /// </summary>
        string WithPlaceholder(string table, string codeColumn, IEnumerable<JsonObject> matches, params string[] columns)
        {
            List<JsonObject> rows = matches.Where(r => Text(r, codeColumn) != "").ToList();
            if (rows.Count == 0)
                return EmptySet;
            return DataSet(Rows(table).Where(r => Text(r, codeColumn) == "").Take(1).Concat(rows).Select(r => Columns(r, columns)));
        }

        JsonObject Category(string siteCode, string ctgCode)
        {
            return ctgCode == "" ? null : Rows("call_categories").FirstOrDefault(c => Same(Text(c, "SITE_CODE"), siteCode) && Same(Text(c, "CTG_CODE"), ctgCode) && Text(c, "CATEGORY") == "C");
        }

        /// <summary>The complaints filed under the resident's own code (the app files them cut).</summary>
        IEnumerable<JsonObject> ComplaintsOf(string empCode)
        {
            JsonObject resident = Resident(empCode);
            return resident == null ? Enumerable.Empty<JsonObject>() : Rows("complaints").Where(c => Same(Text(c, "EMP_CODE"), Text(resident, "EMP_CODE")));
        }
    }
}
