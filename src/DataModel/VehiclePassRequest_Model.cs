/*
 * Holds one vehicle pass request: vehicle details, status, validity date, request and pass numbers
 * and user code, all as strings, plus a selection flag that starts false.
 */
namespace TOWNSHIP_APP.DataModel
{
    class VehiclePassRequest_Model
    {
        public bool Selected_PR_VPR { set; get; }
        public string VehicleNo_VPR { set; get; }
        public string VehicleCompany_VPR { set; get; }
        public string VehicleModel_VPR { set; get; }

        public string VehicleColor_VPR { set; get; }
        public string Status_VPR { set; get; }
        public string ValidityDate_VPR { set; get; }
        public string ReqNo_VPR { set; get; }
        public string Passno_VPR { set; get; }
        public string Usercode_VPR { set; get; }
    }
}
