/*
 * Holds one visitor request for viewing, all as strings: name, group, number, duration, mobile and
 * vehicle numbers, expected and requested dates, status, and a delete field.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class VisitorViewRequest_Model
    {
        public string Visitor_Name { set; get; }
        public string Visitor_Group { set; get; }
        public string Visitor_Number { set; get; }
        public string Visitor_Duration { set; get; }
        public string Visitor_MobileNo { set; get; }
        public string Visitor_VehicleNo { set; get; }
        public string Visitor_ExpectedDate { set; get; }
        public string Visitor_RequestedDate { set; get; }
        public string Visitor_Status { set; get; }
        public string Visitor_RequestDelete { set; get; }
    }
}
