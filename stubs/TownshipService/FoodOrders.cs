// Stand-in service operations: the canteens of the resident's site, their food types and menus,
// food orders placed from the cart, the resident's order history with its lines, and cancelling a
// placed order. A canteen confirms or delivers an order outside this app (status ORDERCONFIRMED or
// ORDERDELIVERED in the data file).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace TownshipService
{
    public partial class TownshipServer
    {
        public string FIND_CANTEEN_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            JsonObject site = resident == null ? null : Site(Text(resident, "SITE_NAME"));
            if (site == null)
                return EmptySet;
            return DataSet(Rows("canteens").Where(c => Same(Text(c, "SITE_CODE"), Text(site, "SITE_CODE")))
                .Select(c => new JsonObject
                {
                    ["SITE_CODE"] = Text(site, "SITE_CODE"),
                    ["SITE_NAME"] = Text(site, "SITE_NAME"),
                    ["CANTEEN_NO"] = Text(c, "CANTEEN_NO"),
                    ["CANTEEN_NAME"] = Text(c, "CANTEEN_NAME"),
                }));
        }

        /// <summary>The food types that the canteen's menu has.</summary>
        public string FIND_CANTEEN_FOOD_TYPE_MOBILE(Request request)
        {
            var menu = Rows("food_menu").Where(f => Same(Text(f, "CANTEEN_NO"), request["CANTEEN_NO"])).ToList();
            return DataSet(Rows("food_types").Where(t => menu.Any(f => Same(Text(f, "TYPE_CODE"), Text(t, "TYPE_CODE"))))
                .Select(t => Columns(t, "TYPE_CODE", "TYPE_NAME")));
        }

        public string FOOD_MENU_MOBILE(Request request)
        {
            JsonObject canteen = Canteen(request["CANTEEN_NO"]);
            if (canteen == null || !Same(Text(canteen, "SITE_CODE"), request["SITE_CODE"]))
                return EmptySet;
            return DataSet(Rows("food_menu").Where(f => Same(Text(f, "CANTEEN_NO"), request["CANTEEN_NO"]) && Same(Text(f, "TYPE_CODE"), request["FOOD_TYPE"]))
                .Select(f => new JsonObject
                {
                    ["FoodCode"] = Text(f, "FOOD_CODE"),
                    ["FoodType"] = Text(Rows("food_types").FirstOrDefault(t => Same(Text(t, "TYPE_CODE"), Text(f, "TYPE_CODE"))) ?? new JsonObject(), "TYPE_NAME"),
                    ["FoodName"] = Text(f, "FOOD_NAME"),
                    ["FoodPrice"] = Text(f, "FOOD_PRICE"),
                }));
        }

        /// <summary>
        /// One order per canteen of the cart's lines, priced from the canteen's menu; each gets the
        /// next order number and status ORDERPLACED.
        /// </summary>
        public string FOOD_ORDER_SAVE_MOBILE(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            if (resident == null || request.Tables.Count == 0)
                return "INVALID EMPLOYEE";
            var lines = request.Tables.Select(t => new
            {
                Canteen = Canteen(Cell(t, "CANTEEN_NO")),
                Food = Rows("food_menu").FirstOrDefault(f => Same(Text(f, "FOOD_CODE"), Cell(t, "FOOD_CODE")) && Same(Text(f, "CANTEEN_NO"), Cell(t, "CANTEEN_NO"))),
                Count = int.TryParse(Cell(t, "FOOD_COUNT"), out int count) ? count : 0,
                Site = Cell(t, "SITE_CODE"),
            }).ToList();
            if (lines.Any(l => l.Canteen == null || l.Food == null || l.Count <= 0 || !Same(Text(l.Canteen, "SITE_CODE"), l.Site)))
                return "INVALID ORDER";
            foreach (var order in lines.GroupBy(l => Text(l.Canteen, "CANTEEN_NO")))
            {
                var orderLines = new JsonArray(order.Select(l => (JsonNode)new JsonObject
                {
                    ["FOOD_CODE"] = Text(l.Food, "FOOD_CODE"),
                    ["FOOD_NAME"] = Text(l.Food, "FOOD_NAME"),
                    ["FOOD_PRICE"] = Text(l.Food, "FOOD_PRICE"),
                    ["FOOD_COUNT"] = l.Count.ToString(),
                    ["FOOD_AMOUNT"] = (l.Count * int.Parse(Text(l.Food, "FOOD_PRICE"))).ToString(),
                }).ToArray());
                Table("food_orders").Add(new JsonObject
                {
                    ["ORDER_NO"] = NextNumber("food_orders", "ORDER_NO").ToString(),
                    ["EMP_CODE"] = Text(resident, "EMP_CODE"),
                    ["CANTEEN_NO"] = order.Key,
                    ["ORDER_DATE"] = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    ["BILL_AMOUNT"] = orderLines.Sum(l => int.Parse(Text(l.AsObject(), "FOOD_AMOUNT"))).ToString(),
                    ["DELIVERED"] = "ORDERPLACED",
                    ["FOOD_REMARKS"] = request["FOOD_REMARKS"],
                    ["LINES"] = orderLines,
                });
            }
            return "SUCCESS";
        }

        public string CANTEEN_FOOD_ORDER_SUMMARY_MOBILE(Request request)
        {
            return DataSet(Orders(request).OrderByDescending(o => int.Parse(Text(o, "ORDER_NO"))).Select(o => new JsonObject
            {
                ["ORDERNO"] = Text(o, "ORDER_NO"),
                ["CANTEENNO"] = Text(o, "CANTEEN_NO"),
                ["CANTEENNAME"] = Text(Canteen(Text(o, "CANTEEN_NO")), "CANTEEN_NAME"),
                ["ORDERDATE"] = Text(o, "ORDER_DATE"),
                ["BILLAMOUNT"] = Text(o, "BILL_AMOUNT"),
                ["DELIVERED"] = Text(o, "DELIVERED"),
            }));
        }

        /// <summary>A placed order of the resident is cancelled; a confirmed or cancelled one is not.</summary>
        public string CANCEL_FOOD_ORDER_BY_RESIDENT_MOBILE(Request request)
        {
            JsonObject order = Orders(request).FirstOrDefault(o => Same(Text(o, "ORDER_NO"), request["ORDER_NO"]));
            if (order == null || !Same(Text(order, "DELIVERED"), "ORDERPLACED"))
                return "NOT CANCELLED";
            order["DELIVERED"] = "ORDERCANCELED";
            order["CANCEL_REMARKS"] = request["CANCEL_REMARKS"];
            return "SUCCESS";
        }

        public string CANTEEN_FOOD_ORDER_DETAIL_MOBILE(Request request)
        {
            JsonObject order = Orders(request).FirstOrDefault(o => Same(Text(o, "ORDER_NO"), request["ORDER_NO"]));
            if (order == null)
                return EmptySet;
            return DataSet(order["LINES"].AsArray().Select(l => new JsonObject
            {
                ["CANTEENNAME"] = Text(Canteen(Text(order, "CANTEEN_NO")), "CANTEEN_NAME"),
                ["ORDERDATE"] = Text(order, "ORDER_DATE"),
                ["FOODNAME"] = Text(l.AsObject(), "FOOD_NAME"),
                ["FOODPRICE"] = Text(l.AsObject(), "FOOD_PRICE"),
                ["FOODCOUNT"] = Text(l.AsObject(), "FOOD_COUNT"),
                ["FOODAMOUNT"] = Text(l.AsObject(), "FOOD_AMOUNT"),
                ["BILLAMOUNT"] = Text(order, "BILL_AMOUNT"),
            }));
        }

        JsonObject Canteen(string canteenNo)
        {
            return Rows("canteens").FirstOrDefault(c => Same(Text(c, "CANTEEN_NO"), canteenNo));
        }

        /// <summary>The orders of the request's resident at the request's canteen.</summary>
        System.Collections.Generic.IEnumerable<JsonObject> Orders(Request request)
        {
            JsonObject resident = Resident(request["EMP_CODE"]);
            return Rows("food_orders").Where(o => resident != null && Same(Text(o, "EMP_CODE"), Text(resident, "EMP_CODE")) && Same(Text(o, "CANTEEN_NO"), request["CANTEEN_NO"]));
        }
    }
}
