// Stand-in service operations: the information circulars and events of a site, and the residents'
// feedback on events (one kept per event and resident: a new one replaces the old).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        static readonly string[] EventColumns = { "EventNo", "InfoName", "InfoType", "ENTRY_DATE", "InfoStartDate", "InfoEndDate", "Township", "Facility", "InfoRemarks", "DOC" };

        public string EVENT_INFO_VIEW_MOBILE(Request request)
        {
            return DataSet(OfSite("circulars", request["SITE_CODE"]).Select(c => EventRow(c, EventColumns.Append("PDF_PATH").ToArray())));
        }

        public string EVENT_INFO_FEEDBACK_VIEW_MOBILE(Request request)
        {
            return DataSet(OfSite("events", request["SITE_CODE"]).Select(e => EventRow(e, EventColumns)));
        }

        public string EVENT_INFO_FEEDBACK_SAVE_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            if (resident == null)
                return "Resident not found";
            JsonObject eventRow = OfSite("events", request["SITE_CODE"]).FirstOrDefault(e => Same(Text(e, "EventNo"), request["EVENT_NO"]));
            if (eventRow == null)
                return "Event not found";
            if (!int.TryParse(request["EVENT_RATE"], out int rate) || rate < 1 || rate > 5)
                return "Invalid rating";
            if (request["EVE_REMARK"] == "")
                return "Remarks required";
            string empCode = Text(resident, "EMP_CODE");
            JsonArray feedback = Table("event_feedback");
            JsonNode old = feedback.FirstOrDefault(f => Same(Text(f.AsObject(), "EVENT_NO"), Text(eventRow, "EventNo")) && Same(Text(f.AsObject(), "EMP_CODE"), empCode));
            if (old != null)
                feedback.Remove(old);
            feedback.Add(new JsonObject
            {
                ["EVENT_NO"] = Text(eventRow, "EventNo"),
                ["EMP_CODE"] = empCode,
                ["EVENT_RATE"] = rate.ToString(),
                ["EVE_REMARK"] = request["EVE_REMARK"],
                ["SITE_CODE"] = Text(eventRow, "SITE_CODE"),
                ["LOGUSER"] = request["LOGUSER"],
            });
            return "Success";
        }

        /// <summary>The named columns of a circular or event; one without a picture is sent without DOC.</summary>
        static JsonObject EventRow(JsonObject row, params string[] columns)
        {
            JsonObject result = Columns(row, columns);
            if (Text(row, "DOC") == "")
                result.Remove("DOC");
            return result;
        }

        /// <summary>The rows of a list that belong to the site the app names (the first three letters of its name).</summary>
        IEnumerable<JsonObject> OfSite(string list, string siteCode)
        {
            JsonObject site = Site(siteCode);
            return site == null ? Enumerable.Empty<JsonObject>() : Rows(list).Where(r => Same(Text(r, "SITE_CODE"), Text(site, "SITE_CODE")));
        }
    }
}
