// Stand-in service operations: sign-in with a one-time code and the resident's profile. The SMS
// gateway is a plain stand-in: the code is printed instead of sent.
using System.Collections.Generic;
using System.Security.Cryptography;

namespace TownshipService
{
    public partial class TownshipServer
    {
        readonly Dictionary<string, string> lastCodeSent = new Dictionary<string, string>();

        public string GET_OTP(Request request)
        {
            string mobileNo = request["CONTACT_NO"];
            if (ResidentByMobile(mobileNo) == null)
                return "NOT ALLOWED";
            string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            lastCodeSent[mobileNo] = code;
            log.WriteLine("SMS to " + mobileNo + ": Your OTP is " + code);
            return "SUCCESS";
        }

        public string SET_OTP(Request request)
        {
            return lastCodeSent.TryGetValue(request["CONTACT_NO"], out string code) && code == request["OTP"] ? "SUCCESS" : "FAILED";
        }

        public string GET_EMP_DETAILS_MOBILE(Request request)
        {
            var resident = ResidentByMobile(request["CONTACT_NO"]);
            if (resident == null)
                return EmptySet;
            return DataSet(new[] { Columns(resident, "EMP_CODE", "EMP_NAME", "SITE_NAME", "USER_TYPE", "RIGHTS_STATUS") });
        }
    }
}
