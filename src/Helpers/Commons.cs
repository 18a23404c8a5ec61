/*
 * Gathers helpers for talking to the app's web service: its link, namespace and SOAP action; the
 * device id from Settings; AES encryption and decryption between strings and Base64; a network
 * probe; an XML element test; and two splitters around the last separator. The service and probe
 * URLs come from environment variables and fall back to built-in defaults when these are unset or
 * empty. Several methods swallow failures and return an empty string, false or null instead of
 * throwing.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using PCLCrypto;
using static PCLCrypto.WinRTExtensions;
using static PCLCrypto.WinRTCrypto;


namespace TOWNSHIP_APP.Helpers
{
    public class Commons
    {
        /// <summary>
        /// Field initializers run for each new instance, so a change to the environment variable
        /// only affects Commons objects created afterwards.
        /// </summary>
        string webSrvcUrl = Setting("TOWNSHIP_SERVICE_URL", "https://township.example/townshipwebsvc/Web_Call.asmx");
        string networkCheckUrl = Setting("TOWNSHIP_NETWORK_CHECK_URL", "http://www.google.com");
        string NAMESPACE = @"http://127.0.0.1/townshipwebsvc/";
        string SoapAction = @"http://127.0.0.1/townshipwebsvc/";
        /// <summary>
        /// The UTF-8 bytes of this text become the AES key, so it must encode to a length AES
        /// accepts, which is 16 bytes for AES-128.
        /// </summary>
        string keyEncStr = "PLACEHOLDER_KEY0";

        public Commons()
        {
          
        }

        /// <summary>
        /// A setting read from the environment; the given default when it is unset or empty.
        /// </summary>
        static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public string GetServiceLink()
        {
            return webSrvcUrl;
        }
        public string GetNamespace()
        {
            return NAMESPACE;
        }
        public string GetSoapAction()
        {
            return SoapAction;
        }

        /// <summary>
        /// Returns whatever Settings.DEVICE_ID holds, which is an empty string until something
        /// writes it.
        /// </summary>
        public string Getdevid()
        {
            return Settings.DEVICE_ID;
        }




        public string EncryptString(string argStr)
        {
            try
            {
                // Both methods build the key the same way, so a string encrypted here decrypts
                // again with DecryptString.
                var keyBytes = Encoding.UTF8.GetBytes(keyEncStr);
                // AES-128-ECB/PKCS7 is the township service's own format for DATA, both ways: another mode would not read its replies.
                var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesEcbPkcs7);
                ICryptographicKey symetricKey = provider.CreateSymmetricKey(keyBytes);

                // PKCS7 pads the input to whole 16-byte blocks. A 5-byte UTF-8 input yields 16
                // bytes, or 24 Base64 characters; an exactly 16-byte input gains a full padding
                // block, giving 32 bytes and 44 characters.
                return Convert.ToBase64String(WinRTCrypto.CryptographicEngine.Encrypt(symetricKey, Encoding.UTF8.GetBytes(argStr)));


            }
            catch (Exception)
            {
                // Any failure, such as a null argument, returns an empty string instead of
                // throwing.
                return "";
            }
        }
        public string DecryptString(string argEncStr)
        {
            try
            {
                var keyBytes = Encoding.UTF8.GetBytes(keyEncStr);
                var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesEcbPkcs7);
                ICryptographicKey symetricKey = provider.CreateSymmetricKey(keyBytes);
                // The input must be valid Base64 of whole AES blocks with correct padding;
                // otherwise the catch below returns an empty string.
                byte[] arrDecByte = WinRTCrypto.CryptographicEngine.Decrypt(symetricKey, Convert.FromBase64String(argEncStr));


                // Decoded as UTF-8, matching how EncryptString encoded the plaintext.
                return Encoding.UTF8.GetString(arrDecByte, 0, arrDecByte.Length);
                
               
            }
            catch (Exception)
            {
                // Decrypting an encrypted empty string also returns an empty string, so callers
                // cannot tell a failure from empty data.
                return "";
            }
        }

        public bool IsNetworkAvailable()
        {
            var url = networkCheckUrl;
            try
            {
                // This is a synchronous GET that blocks the calling thread for up to the 20-second
                // timeout. An HTTP error status raises WebException and counts as offline.
                var myRequest = (HttpWebRequest)WebRequest.Create(url);
                myRequest.Timeout = 20000;
                var response = myRequest.GetResponse();
                // Closing releases the connection; the response body is never read.
                response.Close();
                return true;
            }
            catch (WebException)
            {
                // Only WebException is caught, so other exceptions, such as those from a malformed
                // probe URL, reach the caller.
                return false;
            }
        }
        public bool HasElement(XmlNode tableNode, String Element)
        {
            bool isHasElement = false;
            // The cast throws if the node is not an element, for example a text or attribute node.
            var tableElement = (XmlElement)tableNode;
            // GetElementsByTagName searches all descendants, not only direct children, so a nested
            // match also returns true.
            if (tableElement.GetElementsByTagName(Element) != null && tableElement.GetElementsByTagName(Element).Count > 0)
            {
                isHasElement = true;
            }

            return isHasElement;
        }

        public string BforeHyphen(string value, string separator)
        {
            try
            {
                // Splits at the last occurrence, so BforeHyphen("A-B-C", "-") gives "A-B".
                int index = value.LastIndexOf(separator);
              
                // A missing separator returns an empty string.
                if (index == -1)
                {
                    return "";
                }
                return value.Substring(0, index);
            }
            catch (Exception)
            {
                // An exception, such as from a null value, returns null here rather than the empty
                // string returned for a missing separator.
                return null;
            }
        }

        public string AfterHyphen(String value, String separator)
        {
            try
            {
                //Gets the last occurence of the seperator value
                int separatorIndex = value.LastIndexOf(separator);

                //No seperator found
                if (separatorIndex == -1)
                {
                    return "";
                }
                // For "A-B-C" with "-", the separator index is 3, afterIndex is 4, and the result
                // is "C".
                int afterIndex = separatorIndex + separator.Length;

                //Seperator is last string
                if (afterIndex >= value.Length)
                {
                    return  "";
                }
               
            
               
                return value.Substring(afterIndex);
            }
            catch (Exception)
            {
                // Unlike BforeHyphen, a failure here returns an empty string, not null.
                return "";
            }
        }
    }
}
