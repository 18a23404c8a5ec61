/*
 * Holds one order summary as strings, covering order number and date, canteen number and name,
 * bill amount, and delivery and remark fields.
 */
namespace TOWNSHIP_APP.DataModel
{
    public  class OrderHistory_Model
    {
        public string Order_No { set; get; }
        public string Order_Date { set; get; }
        public string Canteen_No { set; get; }
        public string Canteen_Name { set; get; }
        public string Bill_Amount { set; get; }
        public string Deliver_ { set; get; }
        public string Remarks_ { set; get; }
    }
}
