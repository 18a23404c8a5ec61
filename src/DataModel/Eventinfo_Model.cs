/*
 * Carries one event's details as string properties only. Dates, rating, image and PDF fields are
 * all text, so any parsing or formatting falls to the code that fills or reads them. Beyond get
 * and set there is no behaviour.
 */
namespace TOWNSHIP_APP.DataModel
{
    public class Eventinfo_Model
    {
        public string Event_No { set; get; }
        public string Event_Type { set; get; }
        public string Event_Name { set; get; }
        public string Event_Image { set; get; }
        public string Event_ImageValue { set; get; }
        public string Event_Date { set; get; }
        public string Event_StartDate { set; get; }
        public string Event_EndDate { set; get; }
        public string Event_Town { set; get; }
        public string Event_Facility { set; get; }
        public string Event_Remarks { set; get; }
        public string Event_UserRating { set; get; }
        public string Event_PDFLink { set; get; }
        public string Event_UserRemarks { set; get; }
    }


}
