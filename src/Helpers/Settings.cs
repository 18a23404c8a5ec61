/*
 * Keeps the app's state in two forms. Persistent values live in the Plugin.Settings CrossSettings
 * store, and each is read and written by a property under a fixed string key with a typed default.
 * Static in-memory lists and dictionaries hold a food cart and a list of visitor requests; these
 * start empty and last only while the process runs. Each persistent getter returns its default
 * until a value has been written, and each setter writes straight through to the store. The
 * in-memory collections are plain shared objects that any code can read or change.
 */
using System.Collections.Generic;
using TOWNSHIP_APP.DataModel;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TOWNSHIP_APP.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// These key strings identify the stored entries. Changing one orphans the value already
        /// saved under the old key, and the getter falls back to its default.
        /// </summary>
        const string isOtpVerifiedKey = "IS_OTP_VERIFIED";

        const string mobileNoKey = "MOBILE_NO";
        const string Key_Rights_Status = "USER_RIGHTS_STATUS";
        const string KEY_EMP_CODE = "EMP_CODE";
        const string KEY_EMP_NAME = "EMP_NAME";
        const string KEY_USER_TYPE = "USER_TYPE";
        const string KEY_SITE_NAME = "SITE_NAME";
        /// <summary>
        /// The store sees the text "LEAVE_DATA", not the constant's name, so any reader outside
        /// this class must use that exact string.
        /// </summary>
        const string KEY_LEAVE_DATE = "LEAVE_DATA";
        const string KEY_VALIDUSER = "VALID_USER";
        const string KEY_FCMID_Droid = "FCMID_DROID";
        const string KEY_FCMID_Ios = "FCMID_IOS";
        const string KEY_PopUp = "POp_Up";
        const string KEY_InfoCount = "INFO_COUNT";
        const string KEY_Lost_FoundCount = "LOST_FOUND_COUNT";
        const string KEY_DEVICE_ID = "DEVICE_ID";
        const string KEY_DEVICE_IM_NO = "DEVICE_IM_NO";

        #region Global Var

        /// <summary>
        /// Cart state held only in memory and shared by all code. None of the code here clears it,
        /// so it empties only when the process restarts.
        /// </summary>
        public static List<SelectedFoodOrder_Model> SelectedfoodOrderList = new List<SelectedFoodOrder_Model>();
        /// <summary>
        /// Reading a key that was never added through an indexer throws KeyNotFoundException, so
        /// callers need ContainsKey or TryGetValue first.
        /// </summary>
        public static IDictionary<string, int> dictQty = new Dictionary<string, int>();
        public static IDictionary<string, string> dictName = new Dictionary<string, string>();
        public static IDictionary<string, string> dictPrice = new Dictionary<string, string>();
        /// <summary>
        /// dictQty and dictTAmount hold int values while dictPrice holds prices as strings, so
        /// totals need a parse step between them.
        /// </summary>
        public static IDictionary<string, int> dictTAmount = new Dictionary<string, int>();
        public static IDictionary<string, string> dictCanttencode = new Dictionary<string, string>();

        public static IDictionary<string, string> dictSitecode = new Dictionary<string, string>();
        public static IDictionary<string, int> dictcartitem = new Dictionary<string, int>();

        /// <summary>
        /// Visitor request state in memory: a list of models plus one dictionary for each field of
        /// VisitorRequestAddedList_Model, from expected date through site code.
        /// </summary>
        public static List<VisitorRequestAddedList_Model> AddedVisitorReq_List = new List<VisitorRequestAddedList_Model>();
        public static IDictionary<string, string> Dict_Expdate = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Arrtime = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Dday = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Reason = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_VName = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_VMob = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Age = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Gender = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Relation = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Vehicleno = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Sitename = new Dictionary<string, string>();
        public static IDictionary<string, string> Dict_Sitecode = new Dictionary<string, string>();


        /// <summary>
        /// Stored as an int under KEY_InfoCount; it reads 0 until first written.
        /// </summary>
        public static int CheckInfoCount
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_InfoCount, InfoCountDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_InfoCount, value);
            }
        }
        /// <summary>
        /// Like CheckInfoCount, this counter reads 0 until a value is written under its own key.
        /// </summary>
        public static int CheckLostFoundCount
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_Lost_FoundCount, Lost_FoundDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_Lost_FoundCount, value);
            }
        }
        #endregion
        /// <summary>
        /// Returns CrossSettings.Current on every access, so each property reads and writes the
        /// plugin's persisted store directly, with no cached copy here.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Kept as a string rather than a bool, so an empty string means the value was never set.
        /// </summary>
        public static string IsOtpVerifyKeySettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(isOtpVerifiedKey, isOtpVerifiedDefVal);
            }
            set
            {
                AppSettings.AddOrUpdateValue(isOtpVerifiedKey, value);
            }
        }

        /// <summary>
        /// An empty string until a mobile number is written.
        /// </summary>
        public static string mobileNoKeySettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(mobileNoKey, mobileNoDefVal);
            }
            set
            {
                AppSettings.AddOrUpdateValue(mobileNoKey, value);
            }
        }

        /// <summary>
        /// Reads false until a value is written.
        /// </summary>
        public static bool isKey_Rights_Status
        {
            get
            {
                return AppSettings.GetValueOrDefault(Key_Rights_Status, Rights_status);
            }
            set
            {
                AppSettings.AddOrUpdateValue(Key_Rights_Status, value);
            }
        }

        /// <summary>
        /// Unlike the other bool settings, this defaults to true, so it reads true on a fresh
        /// install until false is written.
        /// </summary>
        public static bool isUser_valid
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_VALIDUSER, VALIDUSER_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_VALIDUSER, value);
            }
        }

        /// <summary>
        /// EMPCODE, EMPNAME, USERTYPE, SITENAME and LEAVEDATE all read an empty string until set.
        /// </summary>
        public static string EMPCODE
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_EMP_CODE, EMPCODE_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_EMP_CODE, value);
            }
        }

        public static string EMPNAME
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_EMP_NAME, EMPNAME_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_EMP_NAME, value);
            }
        }

        public static string USERTYPE
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_USER_TYPE, USERTYPE_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_USER_TYPE, value);
            }
        }

        public static string SITENAME
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_SITE_NAME, SITENAME_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_SITE_NAME, value);
            }
        }

        public static string LEAVEDATE
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_LEAVE_DATE, LEAVEDATE_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_LEAVE_DATE, value);
            }
        }

        /// <summary>
        /// Separate keys for the Droid and Ios ids let each platform keep its own value; both read
        /// empty until written.
        /// </summary>
        public static string Droid_FCMID
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_FCMID_Droid, FCMID_DroidDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_FCMID_Droid, value);
            }
        }

        public static string Ios_FCMID
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_FCMID_Ios, FCMID_IosDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_FCMID_Ios, value);
            }
        }

        /// <summary>
        /// Reads false until a value is written.
        /// </summary>
        public static bool IsPopUp
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_PopUp, PopUp_status);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_PopUp, value);
            }
        }

        /// <summary>
        /// Read by Commons.Getdevid, which therefore returns an empty string until this is written.
        /// </summary>
        public static string DEVICE_ID
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_DEVICE_ID, DEVICE_ID_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_DEVICE_ID, value);
            }
        }

        /// <summary>
        /// Its own key keeps it apart from DEVICE_ID; it reads empty until written.
        /// </summary>
        public static string DEVICE_IM_NO
        {
            get
            {
                return AppSettings.GetValueOrDefault(KEY_DEVICE_IM_NO, DEVICE_IM_NO_Default);
            }
            set
            {
                AppSettings.AddOrUpdateValue(KEY_DEVICE_IM_NO, value);
            }
        }

        /// <summary>
        /// Defaults are static readonly fields placed after the properties. The properties only run
        /// after the type is initialised, so this order causes no unset defaults.
        /// </summary>
        static readonly string isOtpVerifiedDefVal = string.Empty;
        static readonly string mobileNoDefVal = string.Empty;
        static readonly bool Rights_status = false;
        static readonly string EMPCODE_Default = string.Empty;
        static readonly string EMPNAME_Default = string.Empty;
        static readonly string USERTYPE_Default = string.Empty;
        static readonly string SITENAME_Default = string.Empty;
        static readonly string LEAVEDATE_Default = string.Empty;
        /// <summary>
        /// The only bool default that is true.
        /// </summary>
        static readonly bool VALIDUSER_Default = true;
        static readonly string FCMID_DroidDefault = "";
        static readonly string FCMID_IosDefault = "";
        static readonly bool PopUp_status = false;
        /// <summary>
        /// Both counters start at 0.
        /// </summary>
        static readonly int InfoCountDefault = 0;
        static readonly int Lost_FoundDefault = 0;
        static readonly string DEVICE_ID_Default = string.Empty;
        static readonly string DEVICE_IM_NO_Default = string.Empty;

    }
}
