/*
 * Tests the canteen food ordering pages. Each test signs a resident in through OnFoodOrder and
 * taps the Food Order tile on Home. The helpers chain: ListMenu lists a canteen's menu by picker
 * index, AddToCart types quantities into its rows, and PlaceOrder runs both, then places the order
 * and goes back to Food Order so the test carries on from there. ListHistory opens the order
 * history of the first canteen. Toasts come from NewOutput, which returns only what the phone
 * printed since its last call.
 */
using System.IO;
using System.Text.Json.Nodes;
using TOWNSHIP_APP.ContentPages;
using TownshipService;
using Xunit;

namespace TOWNSHIP_APP.Tests
{
    public class FoodOrderTests
    {
        /// <summary>A signed-in resident on the Food Order page.</summary>
        static AppSession OnFoodOrder(string mobileNo = "9876543210")
        {
            var session = new AppSession();
            session.StartSignedIn(mobileNo);
            session.Tap("foodorderimg");
            return session;
        }

        static void ListMenu(AppSession session, int canteen, int foodType)
        {
            // Both pickers must be set before Find; with only a canteen it gives "Please select
            // FoodType !!" and lists nothing.
            session.Pick("pic_canteen_FO", canteen);
            session.Pick("Pic_Foodtype_FO", foodType);
            session.Tap("FindButton_FO");
        }

        /// <summary>Types a quantity on each menu row (in order) and adds them to the cart.</summary>
        static void AddToCart(AppSession session, params string[] quantities)
        {
            // The i-th quantity goes into the i-th edt_qty on the screen; rows past the given
            // values keep what they already hold.
            for (int i = 0; i < quantities.Length; i++)
                session.Do("type " + session.N("edt_qty", i + 1) + " " + quantities[i]);
            session.Tap("Addtocart_FO");
        }

        /// <summary>Orders 2 Idli Sambar and 1 Poha (bill 80) at Main Canteen; ends on Food Order.</summary>
        static void PlaceOrder(AppSession session)
        {
            // Index 0 and 0 are Main Canteen and its first food type, whose rows are Idli Sambar
            // (30) and Poha (20): 2×30 + 1×20 = 80.
            ListMenu(session, 0, 0);
            AddToCart(session, "2", "1");
            session.Tap("Cartyour_button");
            session.Type("Edt_Remarks", "no onion");
            session.Tap("PlaceorderButton");
            // Returns from the cart page to Food Order.
            session.Do("back");
        }

        static void ListHistory(AppSession session)
        {
            session.Tap("Carthis_button");
            // Index 0 is the resident's first canteen, Main Canteen for the household in these
            // tests.
            session.Pick("pic_canteen_OH", 0);
            session.Tap("ListButton_OH");
        }

        [Fact]
        public void ListShowsTheMenuOfTheCanteenAndFoodTypeChosen()
        {
            using (var session = OnFoodOrder())
            {
                // The canteen picker offers only the canteens of the resident's site.
                Assert.Contains("[0 Main Canteen | 1 Tea Corner]", session.Screen);
                session.Pick("pic_canteen_FO", 0);
                session.Tap("FindButton_FO");
                Assert.Contains("toast: Please select FoodType !!", session.NewOutput());

                session.Pick("Pic_Foodtype_FO", 0);
                session.Tap("FindButton_FO");

                Assert.Contains("List FoodOrderlistView: 2 rows", session.Screen);
                // Newlines become spaces so each . can cross lines; the pattern checks type, name
                // and price in that order on one row.
                Assert.Matches(@"Lbl_foodtype: Breakfast\s.*Lbl_foodname: Idli Sambar\s.*Lbl_foodprice: 30\s", session.Screen.Replace("\n", " "));
                Assert.Contains("Lbl_foodname: Poha", session.Screen);
                // Items of other food types must not be listed.
                Assert.DoesNotContain("Veg Thali", session.Screen);
            }
        }

        [Fact]
        public void AddedItemsFillTheCartAndADeletedLineLeavesTheSubtotal()
        {
            using (var session = OnFoodOrder())
            {
                ListMenu(session, 0, 0);
                AddToCart(session, "2", "1");
                Assert.Contains("toast: Your item added in cart.", session.NewOutput());
                // cart_val counts cart lines, two here, not the quantity of 3.
                Assert.Contains("Label cart_val: 2", session.Screen);

                session.Tap("Cartyour_button");
                // Each line amount is quantity × price: 2×30 = 60 and 1×20 = 20, giving the
                // subtotal 80.
                Assert.Matches(@"Idli Sambar\s.*Lbl_foodqtyOC: 2\s.*Lbl_foodtamoutOC: 60\s.*Poha\s.*Lbl_foodtamoutOC: 20\s", session.Screen.Replace("\n", " "));
                Assert.Contains("Lbl_subtotal_OC: 80", session.Screen);

                // The second delete icon is Poha's line, so the subtotal falls from 80 to 60.
                session.Tap("Del_img", 2);

                Assert.Contains("List OpenCartlistView: 1 row", session.Screen);
                Assert.DoesNotContain("Poha", session.Screen);
                Assert.Contains("Lbl_subtotal_OC: 60", session.Screen);
            }
        }

        [Fact]
        public void PlaceOrderSendsTheCartAndEmptiesIt()
        {
            using (var session = OnFoodOrder())
            {
                PlaceOrder(session);
                Assert.Contains("toast: Order Placed Success.", session.NewOutput());

                session.Tap("Cartyour_button");
                Assert.Contains("toast: Your Cart is Empty !", session.NewOutput());
                // Placing the empty cart must fail as well as opening it.
                session.Tap("PlaceorderButton");
                Assert.Contains("toast: Can't Order Your Cart is Empty !", session.NewOutput());

                // A food name with an ampersand.
                session.Do("back");
                // Tea Corner's first food type: quantity 0 on its first row and 2 on its second,
                // so only Bread & Butter reaches the cart.
                ListMenu(session, 1, 0);
                AddToCart(session, "0", "2");
                session.Tap("Cartyour_button");
                Assert.Contains("Lbl_foodnameOC: Bread & Butter", session.Screen);
                session.Tap("PlaceorderButton");
                Assert.Contains("toast: Order Placed Success.", session.NewOutput());
            }
        }

        [Fact]
        public void AnAddWithABadQuantityStoresNothingAndAFailedMenuReloadLeavesAddWorking()
        {
            using (var session = OnFoodOrder())
            {
                ListMenu(session, 0, 0);
                // The bad second quantity must stop the whole add; the subtotal of 80 after the
                // next add proves the first row's 2 was not kept either.
                AddToCart(session, "2", "x");
                AddToCart(session, "2", "1");
                session.Tap("Cartyour_button");
                Assert.Contains("Lbl_subtotal_OC: 80", session.Screen);
                session.Do("back");

                // The canteen withdraws its menus while the page shows one.
                JsonNode data = JsonNode.Parse(File.ReadAllText(AppSession.DataFile));
                // The copy differs from the data file only by having no food menus.
                data["food_menu"] = new JsonArray();
                // The copy goes into the session's storage folder, created here if needed and
                // deleted when the session is disposed.
                string noMenus = Path.Combine(Directory.CreateDirectory(session.Home).FullName, "data.json");
                File.WriteAllText(noMenus, data.ToJsonString());
                // The session's service is stopped so a new server can listen on the same URL,
                // which the phone still uses.
                session.Service.Dispose();
                using (var service = new TownshipServer(session.Service.Url, noMenus, TextWriter.Null))
                {
                    service.Start();
                    // The add reloads the menu from the service; with no menus it must only show
                    // the toast.
                    AddToCart(session, "1");
                    Assert.Contains("toast: No Record Found.Pls Try again!!", session.NewOutput());
                }
                using (var service = new TownshipServer(session.Service.Url, AppSession.DataFile, TextWriter.Null))
                {
                    service.Start();
                    // Find relists the menu from the restored data file, after which an add works
                    // again.
                    session.Tap("FindButton_FO");
                    AddToCart(session, "1");
                    Assert.Contains("toast: Your item added in cart.", session.NewOutput());
                }
            }
        }

        [Fact]
        public void CartHistoryListsTheOrdersAndATappedOneShowsItsLines()
        {
            using (var session = OnFoodOrder())
            {
                ListHistory(session);
                Assert.Matches(@"Lbl_orderdate: 10/12/2026\s.*Lbl_orderno: 101\s.*Lbl_billamount: 60\s.*Lbl_Deliver: ORDERCONFIRMED\s", session.Screen.Replace("\n", " "));

                // Tapping a history row opens that order's details page.
                session.Do("tap " + session.Row(1));

                Assert.IsType<OrderHistoryDetails>(session.Phone.Page);
                Assert.Matches(@"lbl_can_name: MAIN CANTEEN\s.*lbl_orderdate: 10/12/2026\s.*Lbl_FoodnmHD: IDLI SAMBAR\s.*Lbl_FoodqtyHD: 2\s.*Lbl_FoodamtHD: 60\s.*lbl_Billamt: 60\s", session.Screen.Replace("\n", " "));
                session.Tap("btn_close_ohd");
                // Closing the details returns to the history list.
                Assert.IsType<OpenCartHistory>(session.Phone.Page);
            }
        }

        [Fact]
        public void APlacedOrderIsCancelledWithRemarksAndAConfirmedOrDeliveredOneIsNot()
        {
            using (var session = OnFoodOrder())
            {
                PlaceOrder(session);
                ListHistory(session);
                // The order just placed is 102, billed 80 and ORDERPLACED.
                Assert.Matches(@"Lbl_orderno: 102\s.*Lbl_billamount: 80\s.*Lbl_Deliver: ORDERPLACED\s", session.Screen.Replace("\n", " "));

                session.Tap("DelOrder_", 1);
                Assert.Contains("alert: Alert: Remarks cannot be left blank", session.Screen);
                // Dismisses the blank-remarks alert so the page takes commands again.
                session.Do("answer yes");

                // Each history row has its own remarks entry; the first belongs to order 102.
                session.Do("type " + session.N("cancel_remarks", 1) + " ordered twice");
                session.Tap("DelOrder_", 1);
                Assert.Contains("toast: Order cancelled", session.NewOutput());
                Assert.Matches(@"Lbl_orderno: 102\s.*Lbl_Deliver: ORDERCANCELED\s", session.Screen.Replace("\n", " "));

                session.Do("type " + session.N("cancel_remarks", 2) + " too late");
                // The second row is order 101, ORDERCONFIRMED in the data file, so it may not be
                // cancelled.
                session.Tap("DelOrder_", 2);
                Assert.Contains("toast: Your Order Is Active. You Can't Cancel it!", session.NewOutput());

                session.Pick("pic_canteen_OH", 1);
                session.Tap("ListButton_OH");
                Assert.Contains("Lbl_Deliver: ORDERDELIVERED", session.Screen);
                session.Tap("DelOrder_", 1);
                session.Tap("DelOrder_", 1);
                // Both taps on the delivered order must give the refusal, so it is matched twice.
                Assert.Matches("(toast: You Can't Cancel this Order!\\s.*){2}", session.NewOutput().Replace("\n", " "));
            }
        }

        [Fact]
        public void ItemsAddedTwiceAddUpAndAnotherCanteenEmptiesTheCartOnThisVisitOrALaterOne()
        {
            using (var session = OnFoodOrder())
            {
                ListMenu(session, 0, 0);
                AddToCart(session, "2");
                AddToCart(session, "1");
                session.Tap("Cartyour_button");
                // The same item added twice gives one line: 2 + 1 = 3, and 3×30 = 90.
                Assert.Contains("Lbl_foodqtyOC: 3", session.Screen);
                Assert.Contains("Lbl_subtotal_OC: 90", session.Screen);
                session.Do("back");

                // Listing another canteen's menu empties the cart, so the two Idli Sambar lines
                // go.
                ListMenu(session, 1, 0);
                Assert.Contains("Lbl_foodname: Samosa", session.Screen);
                session.Tap("Cartyour_button");
                Assert.Contains("toast: Your Cart is Empty !", session.NewOutput());

                session.Do("back");
                // Adds the first Tea Corner row, Samosa; leaving Food Order and listing Main
                // Canteen after coming back must drop it too.
                AddToCart(session, "1");
                session.Do("back");
                session.Tap("foodorderimg");
                ListMenu(session, 0, 0);
                AddToCart(session, "1");
                session.Tap("Cartyour_button");
                Assert.Contains("List OpenCartlistView: 1 row", session.Screen);
                Assert.DoesNotContain("Samosa", session.Screen);
            }
        }

        [Fact]
        public void AResidentOfAnotherSiteSeesItsCanteenItsMenuAndNoOrders()
        {
            using (var session = OnFoodOrder("9876543212"))
            {
                // A resident of another site is offered only that site's canteen.
                Assert.Contains("[0 Sea View Canteen]", session.Screen);
                ListMenu(session, 0, 0);
                Assert.Contains("Lbl_foodname: Fish Curry Rice", session.Screen);

                ListHistory(session);
                // This resident has no orders, so listing the history gives a toast.
                Assert.Contains("toast: No Record Found.Pls Try again!!", session.NewOutput());
            }
        }
    }
}
