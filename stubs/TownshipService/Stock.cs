// Stand-in service operations: stock requests. A new request (one Table) or an exchange of stock
// items the resident holds (one Table per item) is kept as pending; the pending counts and lists
// of each kind (REQ_TYPE N/E and ASSET_TYPE M/N: NM, NN, EM, EN) come from the kept requests.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        const string StockRequestSent = "Request Successfully Send";

        public string SET_STOCK_REQ_SUBMIT(Request request)
        {
            var kept = new List<JsonObject>();
            foreach (IDictionary<string, string> table in request.Tables)
            {
                JsonObject resident = Resident(Cell(table, "EMP_CODE"));
                if (resident == null)
                    return "Invalid Employee Code";
                string empCode = Text(resident, "EMP_CODE"), stockCode = "";
                if (Same(Cell(table, "REQ_TYPE"), "E"))
                {
                    stockCode = Cell(table, "STOCK_CODE");
                    if (!Rows("stock_items").Any(i => Same(Text(i, "EMPCODE"), empCode) && Same(Text(i, "STOCKCODE"), stockCode)))
                        return "Invalid Stock Code " + stockCode;
                    if (PendingStockRequests(empCode).Any(r => Same(Text(r, "REQ_TYPE"), "E") && Same(Text(r, "STOCK_CODE"), stockCode)))
                        return "Your Request Already Sent For Stock Code " + stockCode;
                }
                kept.Add(new JsonObject
                {
                    ["EMP_CODE"] = empCode,
                    ["REQ_TYPE"] = Cell(table, "REQ_TYPE").ToUpper(),
                    ["ASSET_TYPE"] = Cell(table, "ASSET_TYPE").ToUpper(),
                    ["STOCK_CODE"] = stockCode,
                    ["SITE_NAME"] = Cell(table, "SITE_CODE"),
                    ["USER_TYPE"] = Cell(table, "USER_TYPE"),
                    ["REQUIREMENT"] = Cell(table, "REQUIREMENT"),
                    ["REASON"] = Cell(table, "REASON"),
                    ["STATUS"] = "PENDING",
                });
            }
            if (kept.Count == 0)
                return EmptySet;
            foreach (JsonObject row in kept)
            {
                row["SRNO"] = NextNumber("stock_requests", "SRNO").ToString();
                Table("stock_requests").Add(row);
            }
            return StockRequestSent;
        }

        public string GET_STOCK_REQ_SELECT(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject site = Site(request["SITE_CODE"]);
            if (resident == null || site == null)
                return EmptySet;
            return DataSet(Rows("stock_items")
                .Where(i => Same(Text(i, "EMPCODE"), Text(resident, "EMP_CODE")) && Same(Text(i, "SITE_NAME"), Text(site, "SITE_NAME")))
                .Select(i => Columns(i, "EMPCODE", "STOCKCODE", "TYPE", "SECTOR", "ASSETNUMBER", "INVENTORYNAME", "BRAND")));
        }

        public string GET_PENDINGCOUNT(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            if (resident == null)
                return EmptySet;
            List<JsonObject> pending = PendingStockRequests(Text(resident, "EMP_CODE")).ToList();
            string Count(string kind) => pending.Count(r => Kind(r) == kind).ToString();
            var counts = new JsonObject { ["NowMov"] = Count("NM"), ["NewNonMov"] = Count("NN"), ["ExMov"] = Count("EM"), ["ExNonMov"] = Count("EN") };
            return DataSet(new[] { counts }, "Table1");
        }

        public string GET_STOCK_REQAPPROVE_SELECT(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            if (resident == null)
                return EmptySet;
            return DataSet(PendingStockRequests(Text(resident, "EMP_CODE"))
                .Where(r => Kind(r) == request["REQ_FOR"].ToUpper())
                .Select(r => new JsonObject
                {
                    ["SRNO"] = Text(r, "SRNO"),
                    ["USER"] = Text(r, "EMP_CODE"),
                    ["NAME"] = Text(resident, "EMP_NAME"),
                    ["REQUIREMENT"] = Text(r, "REQUIREMENT"),
                    ["TYPE"] = Text(r, "ASSET_TYPE") == "M" ? "Movable" : "Non-Movable",
                }));
        }

        IEnumerable<JsonObject> PendingStockRequests(string empCode)
        {
            return Rows("stock_requests").Where(r => Same(Text(r, "EMP_CODE"), empCode) && Text(r, "STATUS") == "PENDING");
        }

        /// <summary>The request's kind: N (new) or E (exchange), then M (movable) or N (non-movable).</summary>
        static string Kind(JsonObject request)
        {
            return Text(request, "REQ_TYPE") + Text(request, "ASSET_TYPE");
        }
    }
}
