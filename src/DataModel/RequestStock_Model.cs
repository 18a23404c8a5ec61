/*
 * Holds one stock request row as strings: serial number, employee code, name, requirement and
 * type.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class RequestStock_Model
    {
        public string SrNo_R { set; get; }
        public string Emp_Code_R { set; get; }
        public string Name_R { set; get; }
        public string Requirment_R { set; get; }
        public string Type_R { set; get; }
    }
}
