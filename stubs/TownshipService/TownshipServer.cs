// Stand-in for the township's Web_Call.asmx SOAP service: answers POST …/Web_Call.asmx as the app's
// service does (see protocol.md) and any GET with 200, from the data file it is given; what the app
// submits is kept in memory. Each operation is the public method of the same name taking a Request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TownshipService
{
    public partial class TownshipServer : IDisposable
    {
        /// <summary>The exact text the app compares with for an empty set.</summary>
        public const string EmptySet = "<NewDataSet />";

        const string ServiceNamespace = "http://127.0.0.1/townshipwebsvc/";

        // The wire protocol's key: DATA and the results are encrypted with the same key as the app's Commons.
        static readonly byte[] Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY0");

        readonly HttpListener listener = new HttpListener();
        readonly TextWriter log;
        readonly object sync = new object();
        readonly JsonObject data;

        public TownshipServer(string url, string dataFile, TextWriter log)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            this.log = log;
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public string ServiceUrl
        {
            get { return Url + "Web_Call.asmx"; }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    // A request that cannot be read gets an answer too, as a server error.
                    log.WriteLine("error: " + e.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string reply = "OK";
            response.ContentType = "text/plain";
            if (context.Request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                XElement operation = XDocument.Parse(body).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                string op = operation.Name.LocalName;
                string encrypted = operation.Elements().Where(e => e.Name.LocalName == "DATA").Select(e => e.Value).FirstOrDefault() ?? "";
                MethodInfo handler = GetType().GetMethod(op, new[] { typeof(Request) });
                response.ContentType = "text/xml; charset=utf-8";
                if (handler == null)
                {
                    response.StatusCode = 500;
                    reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation " + op + "</faultstring></soap:Fault></soap:Body></soap:Envelope>";
                }
                else
                {
                    string result;
                    lock (sync)
                        result = (string)handler.Invoke(this, new object[] { new Request(Decrypt(encrypted)) });
                    reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                        + "<" + op + "Response xmlns=\"" + ServiceNamespace + "\"><" + op + "Result>" + Encrypt(result) + "</" + op + "Result></" + op + "Response>"
                        + "</soap:Body></soap:Envelope>";
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key;
            return aes;
        }

        static string Encrypt(string text)
        {
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        static string Decrypt(string base64)
        {
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// The rows of the data file's list of that name; what the app submits is added to these
        /// lists in memory.
        /// </summary>
        JsonArray Table(string name)
        {
            if (!(data[name] is JsonArray rows))
            {
                rows = new JsonArray();
                data[name] = rows;
            }
            return rows;
        }

        IEnumerable<JsonObject> Rows(string name)
        {
            return Table(name).Select(r => r.AsObject());
        }

        static string Text(JsonObject row, string column)
        {
            return row[column]?.ToString() ?? "";
        }

        static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The resident with that employee code. The app sends a code whole or cut before its last
        /// hyphen, in either letter case: a whole code is matched first.
        /// </summary>
        JsonObject Resident(string empCode)
        {
            return Rows("residents").FirstOrDefault(r => Same(Text(r, "EMP_CODE"), empCode))
                ?? Rows("residents").FirstOrDefault(r => Text(r, "EMP_CODE").Contains("-") && Same(Household(Text(r, "EMP_CODE")), empCode));
        }

        /// <summary>A code before its last hyphen, or the whole code: the employee of a family.</summary>
        static string Household(string empCode)
        {
            return empCode.Contains("-") ? empCode.Substring(0, empCode.LastIndexOf('-')) : empCode;
        }

        /// <summary>A column of one of a request's Tables, empty when it is missing.</summary>
        static string Cell(IDictionary<string, string> table, string column)
        {
            return table.TryGetValue(column, out string value) ? value : "";
        }

        JsonObject ResidentByMobile(string mobileNo)
        {
            return Rows("residents").FirstOrDefault(r => Same(Text(r, "MOBILE_NO"), mobileNo));
        }

        /// <summary>
        /// The site with that code or name; the pages send either, or the name's first three
        /// letters.
        /// </summary>
        JsonObject Site(string codeOrName)
        {
            return Rows("sites").FirstOrDefault(s => Same(Text(s, "SITE_CODE"), codeOrName) || Same(Text(s, "SITE_NAME"), codeOrName));
        }

        /// <summary>
        /// A new row holding the named columns of the given row; a missing column is empty.
        /// </summary>
        static JsonObject Columns(JsonObject row, params string[] columns)
        {
            var result = new JsonObject();
            foreach (string column in columns)
                result[column] = Text(row, column);
            return result;
        }

        /// <summary>
        /// A DataSet.GetXml()-style reply; &amp;, &lt; and &gt; are written as decimal character
        /// references, which survive the app's upper-casing of some replies.
        /// </summary>
        static string DataSet(IEnumerable<JsonObject> rows, string table = "Table")
        {
            var xml = new StringBuilder();
            foreach (JsonObject row in rows)
            {
                xml.Append('<').Append(table).Append('>');
                foreach (KeyValuePair<string, JsonNode> column in row)
                    xml.Append('<').Append(column.Key).Append('>').Append(Escape(column.Value?.ToString() ?? "")).Append("</").Append(column.Key).Append('>');
                xml.Append("</").Append(table).Append('>');
            }
            return xml.Length == 0 ? EmptySet : "<NewDataSet>" + xml + "</NewDataSet>";
        }

        static string Escape(string value)
        {
            return value.Replace("&", "&#38;").Replace("<", "&#60;").Replace(">", "&#62;");
        }

        /// <summary>
        /// The next number of a kept list: one more than the highest number in that column.
        /// </summary>
        int NextNumber(string table, string column)
        {
            return Rows(table).Select(r => int.TryParse(Text(r, column), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        }
    }

    /// <summary>
    /// The decrypted DATA of a call: its Table elements, each a set of column values.
    /// </summary>
    public class Request
    {
        public Request(string innerXml)
        {
            Tables = XDocument.Parse(innerXml).Root.Elements()
                .Select(t => (IDictionary<string, string>)t.Elements().GroupBy(c => c.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value.Trim()))
                .ToList();
        }

        public IList<IDictionary<string, string>> Tables { get; }

        /// <summary>A column of the first Table, empty when it is missing.</summary>
        public string this[string column]
        {
            get { return Tables.Count > 0 && Tables[0].TryGetValue(column, out string value) ? value : ""; }
        }
    }
}
