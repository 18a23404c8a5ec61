/*
 * Holds one food item as strings, so price and quantity need parsing before any arithmetic.
 */
namespace TOWNSHIP_APP.DataModel
{
    class FoodOrder_Model
    {
        public string Food_Code { set; get; }
        public string Food_Type { set; get; }
        public string Food_Name { set; get; }
        public string Food_Price { set; get; }
        public string Food_Remarks { set; get; }
        public string Food_Qty { set; get; }
    }
}
