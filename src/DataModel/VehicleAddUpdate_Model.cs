/*
 * Holds one vehicle's details as strings, plus a Selected_V_addupdate flag that starts false; the
 * class is internal to its assembly.
 */
namespace TOWNSHIP_APP.DataModel
{
    class VehicleAddUpdate_Model
    {
        public bool Selected_V_addupdate { set; get; }
        public string Usercode_V { set; get; }
        public string VehicleNo_V { set; get; }
        public string VehicleCompany_V { set; get; }
        public string VehicleModel_V { set; get; }
        public string VehicleType_V { set; get; }
        public string VehicleColor_V { set; get; }
    }
}
