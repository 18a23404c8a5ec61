/*
 * Holds one line of order history as strings, so price, count, item amount and bill amount all
 * need parsing before arithmetic.
 */
namespace TOWNSHIP_APP.DataModel
{
    class HistoryDetails
    {
        public string CanteenName { set; get; }
        public string OrderDate { set; get; }
        public string FoodName { set; get; }
        public string FoodPrice { set; get; }
        public string FoodCount { set; get; }
        public string FoodAmount { set; get; }
        public string BillAmount { set; get; }
    }
}
