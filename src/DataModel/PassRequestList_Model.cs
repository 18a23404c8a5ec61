/*
 * Holds one pass request row: a Selected_P flag that starts false, and the person's details,
 * request status and pass number as strings.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class PassRequestList_Model
    {
        public bool Selected_P { set; get; }
        public string SrNo_P { set; get; }
        public string ReqType_P { set; get; }
        public string Name_P { set; get; }
        public string Relation_P { set; get; }
        public string MobileNo_P { set; get; }
        public string Status_P { set; get; }
        public string PassNo_P { set; get; }
        public string PassStatus_P { set; get; }
    }
}
