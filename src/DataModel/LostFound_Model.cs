/*
 * Holds one lost-or-found report as string properties, with date and time kept as separate text
 * fields; the class is visible only inside its assembly.
 */
namespace TOWNSHIP_APP.DataModel
{
   class LostFound_Model
    {

         public string EMP_NAME_LF { get; set; }
        public string MobileNo_LF { get; set; }
        public string Request_Type_LF { get; set; }
        public string Info_LF { get; set; }
        public string Date_LF { get; set; }
        public string Time_LF { get; set; }
        public string Location_LF { get; set; }
        public string Township_LF { get; set; }
        public string Remarks_LF { get; set; }

    }
}
