/*
 * Pairs a contact number with a department name, both stored as strings.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class EmergencyNoList_Model
    {
        public string Contactno { set; get; }
        public string Department { set; get; }
    }
}
