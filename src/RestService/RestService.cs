/*
 * Calls a web service at one base URL through a single HttpClient. Get and Get1 send a GET to
 * base/Method with the query plus a KeyService value, while Post wraps Parameters in a SOAP
 * envelope and posts it. Get and Post decode HTML entities and collect the text of every string
 * element into Items, which each call replaces. Get1 returns the raw body instead.
 */
namespace RestService
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using Lib;

    public class RestService
    {
        string Url;
        HttpClient Client;
        public List<string> Items { get; private set; }

        // ----------------------------------------------------------------------------

        public RestService(string Url1)
        {
            Url = Url1;
            Client = new HttpClient();
            // Responses larger than 256000 bytes throw, and the retry loops count that as a failed
            // attempt.
            Client.MaxResponseContentBufferSize = 256000;
        }

        // ----------------------------------------------------------------------------

        public async Task<List<string>> Get(string Method, string Parameters)
        {
            int i = 0;
            Items = new List<string>();

            // Parameters must already be URL-encoded; the "&" separates them from KeyService.
            if(!string.IsNullOrEmpty(Parameters))
            {
                Parameters += "&";
            }

            Parameters = Parameters + "KeyService=" + Local.Constants.KeyService;
            Uri Uri = new Uri(Url + "/" + Method + "?" + Parameters);

            // Makes two attempts normally and one when App.DebugF is set: after one failure i is
            // 1, and 1 < 2 is tested only when DebugF is false. If every attempt fails, Items
            // stays an empty list.
            while ((!Local.App.DebugF && i < 2) || i < 1)
            {
                try
                {
                    Items = Lib.StrListXml(WebUtility.HtmlDecode(await Client.GetStringAsync(Uri)));
                }
                catch(Exception)
                {
                    i++;
                    continue;
                }

                break;
            }

            return Items;
        }

        // ----------------------------------------------------------------------------

        public async Task<string> Get1(string Method, string Parameters)
        {
            int i = 0;
            string Xml = "";

            if(!string.IsNullOrEmpty(Parameters))
            {
                Parameters += "&";
            }

            Parameters = Parameters + "KeyService=" + Local.Constants.KeyService;
            Uri Uri = new Uri(Url + "/" + Method + "?" + Parameters);

            // Returns "" when every attempt fails.
            while ((!Local.App.DebugF && i < 2) || i < 1)
            {
                try
                {
                    Xml = await Client.GetStringAsync(Uri);
                }
                catch(Exception)
                {
                    i++;
                    continue;
                }

                break;
            }

            return Xml;
        }

        // ----------------------------------------------------------------------------

        public async Task<List<string>> Post(string Method, string Parameters)
        {
            int i = 0;

            Items = new List<string>();
            // The KeyService query and the headers are set afresh on each call, so a second call on
            // the same instance sends them once.
            string Url1 = Url + "?KeyService=" + Local.Constants.KeyService;
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));
            Client.DefaultRequestHeaders.Remove("SOAPAction");
            Client.DefaultRequestHeaders.Add("SOAPAction", "http://tempuri.org/" + Method);

            // Parameters are placed in the body as raw XML inside the Method element, so they must
            // be element markup with their values already escaped.
            string Soapstr = "<?xml version='1.0' encoding='utf-8'?><soap:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><" + Method + " xmlns='http://tempuri.org/'>" + Parameters + "</" + Method + "></soap:Body></soap:Envelope>";

            while ((!Local.App.DebugF && i < 2) || i < 1)
            {
                try
                {
                    // PostAsync does not throw on an error status, so only transport or read
                    // errors cause a retry; an error body is parsed like any other.
                    HttpResponseMessage response = await Client.PostAsync(Url1, new StringContent(Soapstr, Encoding.UTF8, "text/xml"));
                    string Result = await response.Content.ReadAsStringAsync();

                    Items = Lib.StrListXml(WebUtility.HtmlDecode(Result));
                }
                catch
                {
                    i++;
                    continue;
                }

                break;
            }

            return Items;
        }
    }
}
