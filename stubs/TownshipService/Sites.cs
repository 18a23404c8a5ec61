// Stand-in service operations: the resident's own site, used by the complaint and visitor pages.
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        public string SITE_MST_STOCK_WISE_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject site = resident == null ? null : Site(Text(resident, "SITE_NAME"));
            return site == null ? EmptySet : DataSet(new[] { Columns(site, "SITE_CODE", "SITE_NAME") });
        }
    }
}
