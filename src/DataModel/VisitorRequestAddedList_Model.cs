/*
 * Holds one added visitor request with every field as a string. Settings keeps a static list of
 * these models beside one string dictionary per field, such as Dict_Expdate, Dict_VName and
 * Dict_Sitecode, so each field here has a matching dictionary there.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class VisitorRequestAddedList_Model
    {
        public string Added_VisitorCode { set; get; }
        public string Added_Expect_Date { set; get; }
        public string Added_Arrival_Time { set; get; }
        public string Added_Duration_Day { set; get; }
        public string Added_Reason_ { set; get; }
        public string Added_Visitor_Name { set; get; }
        public string Added_Visitor_MobileNo { set; get; }
        public string Added_Age_ { set; get; }
        public string Added_Gender_ { set; get; }
        public string Added_Relation_ { set; get; }
        public string Added_VehicleNo_ { set; get; }
        public string Added_Sitename_ { set; get; }
        public string Added_Sitecode_ { set; get; }
    }
}
