/*
 * Holds one complaint record as plain string properties with no validation or logic, so every
 * field, including status, is free text.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class ComplaintDetails
    {
        public string Complaint_No { set; get; }
        public string Pass_No { set; get; }
        public string Emp_No { set; get; }
        public string Name { set; get; }
        public string Call_Category { set; get; }
        public string Remarks { set; get; }
        public string Status { set; get; }
    }
}
