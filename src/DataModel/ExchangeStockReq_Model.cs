/*
 * Describes one stock item in an exchange request. Most fields are strings; the exceptions are the
 * bool Selected flag and the int RequiredTown.
 */
using System;

namespace TOWNSHIP_APP.DataModel
{
    public class ExchangeStockReq_Model
    {
        public string Emp_code { set; get; }
        public string Stock_code { set; get; }
        public string Type { set; get; }       
        public string Sector { set; get; }
        public string Asset_no { set; get; }
        public string Inventry_name { set; get; }
        public string Brand { set; get; }
        /// <summary>
        /// Selected is a plain flag with no logic here and starts as false.
        /// </summary>
        public bool Selected { set; get; }
        public string Requirment { set; get; }
        public string Remarks { set; get; }
        public int RequiredTown { set; get; }
    }
}
