/*
 * Holds one chosen food item as strings, along with its township and canteen codes. Settings keeps
 * a static in-memory list of these models.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class SelectedFoodOrder_Model
    {
        public string SelectedFood_Code { set; get; }
       
        public string SelectedFood_Name { set; get; }
        public string SelectedFood_Price { set; get; }
        public string SelectedFood_Remarks { set; get; }
        public string SelectedFood_Qty { set; get; }
        public string SelectedFood_Amount { set; get; }
        public string SelectedFood_TownshipCode { set; get; }
        public string SelectedFood_CanteenCode { set; get; }
    }
}
