/*
 * Wraps one HttpClient per instance for JSON reads and posts. The read methods swallow errors and
 * return empty defaults, while the post methods let network exceptions reach the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace zero
{

    public class RemoteData
    {
        HttpClient client;


        public RemoteData()
        {
            client = new HttpClient();
            // Response bodies larger than 5,120,000 bytes make the request fail.
            client.MaxResponseContentBufferSize = 5120000;
        }

        public async Task<string> Getdatastring(string remote_url)
        {
            string data = "";
            // Format replaces any {0} placeholder in the URL with nothing. This runs outside the
            // try, so a bad URL or stray braces throw to the caller.
            var uri = new Uri(string.Format(remote_url, string.Empty));
            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    data = content;
                }

            }
            catch (Exception)
            {
            }
            // An empty string means a non-success status or any error; the caller cannot tell
            // which.
            return data;

        }

        public async Task<List<T>> GetData<T>(string remote_url)
        {
            System.Collections.Generic.List<T> Items = new System.Collections.Generic.List<T>();

            var uri = new Uri(string.Format(remote_url, string.Empty));

            try
            {
                var response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    // On a non-success status or an error, the empty list made above is returned.
                    Items = JsonConvert.DeserializeObject<System.Collections.Generic.List<T>>(content);

                }

            }
            catch (Exception)
            {
                
            }

            return Items;

        }


        /// <summary>
        /// Returns true only for a success status code; connection errors are not caught.
        /// </summary>
        public async Task<bool> SendData(Object data, string url)
        {
            Uri uri = new Uri(url);
            var json = JsonConvert.SerializeObject(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the response body on success and the literal "false" otherwise, which is the
        /// string jobDispatcher checks for.
        /// </summary>
        public async Task<string> SendDatacms(Object data, string url)
        {
            Uri uri = new Uri(url);
            var json = JsonConvert.SerializeObject(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, content);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            return "false";
        }
    }
}
