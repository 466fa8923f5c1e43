/*
 * Carries error report fields as a key-value map, and sendToServer posts them as one JSON object
 * to apiUrl plus /error.
 */
using LiteDB;
using OutputManagerWinForms;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Outputmanager.API
{
    public class ErrorException : Exception
    {
        public Dictionary<string, object> sendObject = new Dictionary<string, object>();

        public void setSendObject(string key, object value)
        {
            // A repeated key overwrites the earlier value.
            sendObject[key] = value;
        }

        public bool sendToServer()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // Fields keep their insertion order in the JSON, as the tests check.
                    client.UploadString(Program.apiUrl + "/error", JsonSerializer.Serialize(BsonMapper.Global.ToDocument(sendObject)));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
