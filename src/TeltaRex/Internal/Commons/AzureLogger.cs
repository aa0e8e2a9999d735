using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;

namespace TeltaRex.Internal.Commons
{
    class AzureLogger
    {

        // Operations Management Suite workspace ID
        static string customerId = "YOUR_WORKSPACE_ID";

        // Primary or secondary Connected Sources client authentication key
        static string sharedKey = "YOUR_SHARED_KEY";

        // LogName is name of the event type that is being submitted to Azure Monitor
        static string LogName = string.Format("Ralvevex_v{0}_al", Assembly.GetAssembly(typeof(AzureLogger)).GetName().Version.ToString().Replace(".", "_"));

        // You can use an optional field to specify the timestamp from the data. If the time field is not specified, Azure Monitor assumes the time is the message ingestion time
        static string TimeStampField = "";

        public static void PushLogsToAzure(string json)
        {

            // The "r" format gives an RFC 1123 date. The same string must be sent both in the
            // signed text and in the x-ms-date header.
            string date = DateTime.UtcNow.ToString("r");
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            // The length is the UTF-8 byte count of the body, not its character count. For
            // example, "é" adds 2 to the length and 1 to json.Length.
            string stringToHash = "POST\n" + jsonBytes.Length + "\napplication/json\n" + "x-ms-date:" + date + "\n/api/logs";
            string hashedString = BuildSignature(stringToHash, sharedKey);
            string signature = "SharedKey " + customerId + ":" + hashedString;
            PostData(signature, date, json);

        }

        // Build the API signature
        public static string BuildSignature(string message, string secret)
        {

            var encoding = new System.Text.ASCIIEncoding();
            // The key must be valid base64, otherwise FromBase64String throws a FormatException.
            byte[] keyByte = Convert.FromBase64String(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hash = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hash);
            }

        }

        // Send a request to the POST API endpoint
        public static void PostData(string signature, string date, string json)
        {

            // Every failure, including a bad signature or a network error, is swallowed, so
            // logging never throws to the caller.
            try
            {
                string url = "https://" + customerId + ".ods.opinsights.azure.com/api/logs?api-version=2016-04-01";

                System.Net.WebClient client = new System.Net.WebClient();
                client.Headers.Add("Accept", "application/json");

                client.Headers.Add("Log-Type", LogName);

                client.Headers.Add("Authorization", signature);

                client.Headers.Add("x-ms-date", date);

                client.Headers.Add("time-generated-field", TimeStampField);

                client.Headers.Add("Content-Type", "application/json");
                var uri = new Uri(url);

                client.UploadData(uri, "POST", Encoding.UTF8.GetBytes(json));
            }
            catch (Exception)
            {
            }

        }
    }
}
