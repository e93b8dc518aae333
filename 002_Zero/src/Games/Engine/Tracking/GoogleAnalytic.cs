/*
 * Sends Google Analytics Measurement Protocol hits from an Android app as HTTP POSTs. Init runs
 * once and fills the fields that hits rely on, including the endpoint, device, app and screen
 * details and campaign values read from a query string. Each public hit method builds a GAPayLoad
 * and hands it to Request. Request appends the shared fields, lets AddCustom add more, and posts
 * the body. Posts go out one at a time: while one is in flight, later ones wait in _queue, and the
 * finally block of each post starts the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Net;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Zero.Games.Engine.Tracking
{
    public class GoogleAnalytic : IGoogleAnalytic
    {
        /// <summary>
        /// Request lowercases the name for the t parameter, so Screenview goes out as screenview
        /// and PageView as pageview.
        /// </summary>
        private enum HitType
        {
            PageView,
            Event,
            Exception,
            Social,
            Screenview
        }

        #region Control

        // https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters

        private readonly object _sync = new object();
        #endregion

        private bool _inited;

        /// <summary>Where hits are sent.</summary>
        public static string CollectUrl = "http://www.google-analytics.com/collect";
        private Vector2 _screenResolution;
        private string _version;
        private string _trackingId;
        private string _deviceId;
        private string _appId;
        private string _appVersion;
        private string _userAgent;
        private string _source;
        /// <summary>
        /// True while a post is in flight; it is read and written only under _sync.
        /// </summary>
        private bool _sending;
        private string _url;
        private string _medium;
        private string _campaign;
        private string _referrer;
        private string _currency;

        public void Init(string trackingId, Context context, string url)
        {
            // A second Init throws rather than overwrite the collected fields.
            if(_inited)
                throw new InvalidOperationException("GoogleAnalytic has already inited");

            _inited = true;

            // The url argument is not the endpoint; it is parsed for campaign values below. Hits
            // go to CollectUrl as it stands at this moment, so later changes to CollectUrl do not
            // reach this instance.
            _url = CollectUrl;
            _trackingId = trackingId;
            _version = "1";
            _deviceId = Platform.App.DeviceId;
            _appId = Platform.App.AppId;
            _appVersion = Platform.App.VersionName;
            _userAgent = Platform.WebView.UserAgent;
            _currency = "VND";

            // Example: "?utm_source=ads&utm_medium=cpc&x&a=b=c" keeps utm_source=ads and
            // utm_medium=cpc. "x" has no '=' and "a=b=c" splits into three parts, so both are
            // dropped, as are empty pieces. Values are kept as written, without unescaping.
            url = url.TrimStart('?');
            var tmp = url.Split('&').Select(str =>
            {
                if(String.IsNullOrEmpty(str))
                    return new KeyValuePair<string, string>(String.Empty, String.Empty);

                var values = str.Split('=');
                if(values.Length != 2)
                    return new KeyValuePair<string, string>(String.Empty, String.Empty);

                return new KeyValuePair<string, string>(values[0], values[1]);
            });

            var queries = new NameValueCollection();
            foreach(var pair in tmp)
            {
                if(string.IsNullOrEmpty(pair.Key))
                {
                    continue;
                }
                queries.Add(pair.Key, pair.Value);
            }

            // A missing campaign or source becomes an empty string, but a missing medium stays
            // null, which the payload then sends as an empty cm value. A key given twice comes
            // back from NameValueCollection with both values joined by a comma.
            _campaign = queries["utm_campaign"] ?? "";
            _source = queries["utm_source"] ?? "";
            _medium = queries["utm_medium"];
            _referrer = string.Empty;

            // The pixel size of the default display is sent on every hit as sr, width then height.
            var wm = (IWindowManager)Platform._window.Context.GetSystemService("window");
            var display = new DisplayMetrics();
            wm.DefaultDisplay.GetMetrics(display);
            _screenResolution = new Vector2(display.WidthPixels, display.HeightPixels);

            // This runs after _appVersion was read from the platform, so av goes out as "Android."
            // followed by the version name.
            _appVersion = "Android." + _appVersion;
        }

        private void Request(HitType hitType, GAPayLoad payload)
        {
            // Shared fields come after the hit's own fields, so a hit that already set one of
            // these keys keeps its value. z divides 100-nanosecond ticks by 10000, giving
            // milliseconds.
            payload.Add("v", _version).Add("t", hitType.ToString().ToLower()).
                Add("tid", _trackingId).
                Add("cid", _deviceId).
                Add("aid", _appId).
                Add("av", _appVersion).
                Add("ua", _userAgent).
                Add("an", "any").
                Add("dr", _referrer).
                Add("cn", _campaign).
                Add("cs", _source).
                Add("cm", _medium).
                Add("cu", _currency).
                Add("sr", _screenResolution.X + "x" + _screenResolution.Y).
                Add("z", (DateTime.Now.Ticks / 10000).ToString());
            // AddCustom runs last, so it can only add keys that are not yet present.
            if(AddCustom != null)
                AddCustom(payload);

            // Under _sync, the post either starts now and sets _sending, or it waits in the queue
            // as a closure that serializes the payload only when it is dequeued.
            lock(_sync)
            {
                if(!_sending)
                {
                    _sending = true;
                    Post(_url, payload.ToString());
                }
                else
                {
                    _queue.Enqueue(() => Post(_url, payload.ToString()));
                }
            }
        }

        /// <summary>
        /// The body is written and the response requested asynchronously. The finally block runs
        /// whether or not the write failed, and it either starts the next queued post or clears
        /// _sending, so one failure does not stall the queue. The finally block runs once the
        /// response has been requested, not once it has been read, so the next post can begin while
        /// this response is still pending.
        /// </summary>
        private void Post(string url, string data)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] postData = Encoding.UTF8.GetBytes(data);
            request.BeginGetRequestStream(ar =>
                {
                    try
                    {
                        // End the operation
                        using(Stream postStream = request.EndGetRequestStream(ar))
                        {
                            postStream.Write(postData, 0, postData.Length);
                        }
                        var rResult = request.BeginGetResponse(arx => { if(!arx.CompletedSynchronously) EndGetResponse(data, request, arx); }, null);
                        // A response that completes synchronously is handled here; the callback,
                        // which runs for it too, leaves it alone.
                        if(rResult.CompletedSynchronously)
                        {
                            this.EndGetResponse(data, request, rResult);
                        }
                    }
                    catch(Exception e)
                    {
                        Debug.WriteLine("Unable to send data " + url);
                        Debug.WriteLine(e.Message);
                        Debug.WriteLine(e.StackTrace);
                    }
                    finally
                    {
                        lock(_sync)
                        {
                            if(_queue.Count > 0)
                            {
                                // The next post is started while _sync is held; Post only begins
                                // its asynchronous work, so the lock is not held across the
                                // network call.
                                var action = _queue.Dequeue();
                                action();
                            }
                            else
                            {
                                _sending = false;
                            }
                        }
                    }
                }, null);
        }

        /// <summary>
        /// Reads the whole response and logs it together with the body that was sent. Any error
        /// here is logged and swallowed, so it never reaches the queue logic in Post.
        /// </summary>
        private void EndGetResponse(string data, WebRequest request, IAsyncResult arx)
        {
            try
            {
                // Get response
                using(var response = (HttpWebResponse)request.EndGetResponse(arx))
                    using(var streamResponse = response.GetResponseStream())
                        using(var streamRead = new StreamReader(streamResponse))
                        {
                            Debug.WriteLine("[{0}]\t{1}", DateTime.Now, data);
                            Debug.WriteLine("\t\t{0}", streamRead.ReadToEnd());
                        }
            }
            catch(Exception err)
            {
                Debug.WriteLine("{0}: Unable to send to Google Analytics", err.Message);
            }
        }

        #region IGoogleAnalytic Members

        public void PageView(PageViewReq req)
        {
            // Sent as a screenview hit; the title goes out both as dt and under the plain cd key.
            Request(HitType.Screenview, GAPayLoad.New().Add("dp", req.page).Add("dt", req.title).Add("cd", req.title));
        }

        public void Event(EventReq req)
        {
            Request(HitType.Event, GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()));
        }

        public void Exception(ExceptionData e)
        {
            Request(HitType.Exception, GAPayLoad.New().Add("exd", e.exDescription).Add("exf", e.exFatal ? "1" : "0"));
        }

        public void Social(SocialReq req)
        {
            Request(HitType.Social, GAPayLoad.New().Add("sn", req.socialNetwork).Add("sa", req.socialAction).Add("st", req.socialTarget));
        }

        /// <summary>
        /// Reorders the arguments so the single product fills the params array of the private
        /// overload.
        /// </summary>
        public void Purchase(ProductData p, ActionData d, EventReq req)
        {
            Purchase(req, d, p);
        }

        private void Purchase(EventReq req, ActionData d, params ProductData[] p)
        {
            // Transaction totals are formatted with FormatMoney, pa marks the hit as a purchase,
            // and the products follow as pr1, pr2 and so on.
            Request(HitType.Event, GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).
                                                   Add("ti", d.id).
                                                   Add("ta", d.affiliation).
                                                   Add("tr", GAPayLoad.FormatMoney(d.revenue)).
                                                   Add("tt", GAPayLoad.FormatMoney(d.tax)).
                                                   Add("ts", GAPayLoad.FormatMoney(d.shipping)).
                                                   Add("tcc", d.coupon).
                                                   Add("pa", "purchase").
                                                   Add(p)
                );
        }

        public void PromotionClick(PromotionData p, EventReq req)
        {
            // Every hit carries one promotion in slot 1; promoa marks it as a click.
            // PromotionImpressions sends the same fields without promoa.
            Request(HitType.Event, GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).
                                                   Add("promoa", "click").
                                                   Add("promo1id", p.id).
                                                   Add("promo1nm", p.name).
                                                   Add("promo1cr", p.creative).
                                                   Add("promo1ps", p.position)
                );
        }

        public void PromotionImpressions(PromotionData p, EventReq req)
        {
            Request(HitType.Event,
                    GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).
                         Add("promo1id", p.id).
                         Add("promo1nm", p.name).
                         Add("promo1cr", p.creative).
                         Add("promo1ps", p.position)
        );
        }

        public void Impressions(ImpressData d, EventReq req)
        {
            var hitType = HitType.Event;
            // The list name goes in il1nm, and the single item becomes the il1pi1 fields, such as
            // il1pi1id.
            var payload = GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).Add("il1nm", d.list);
            Request(hitType,
                    payload.Add(new List<ImpressData> {d})
                );
        }

        public void CustomDimension(EventReq req, int dimentionId, string value)
        {
            Request(HitType.Event,
                    GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).
                                    Add("cd" + dimentionId, value));
        }

        /// <summary>
        /// For metricId 5 the key is cm5, distinct from the plain cm campaign-medium key that
        /// Request adds.
        /// </summary>
        public void CustomMetric(EventReq req, int metricId, int value)
        {
            Request(HitType.Event,
                    GAPayLoad.New().Add("ec", req.eventCategory).Add("ea", req.eventAction).Add("el", req.eventLabel).Add("ev", req.eventValue.ToString()).
                                    Add("cm" + metricId, value.ToString()));
        }

        #endregion

        /// <summary>
        /// Called on every hit after the shared fields, before the body is serialized or queued.
        /// </summary>
        public Action<GAPayLoad> AddCustom { get; set; }

        /// <summary>
        /// Holds posts waiting behind the one in flight; it is touched only under _sync.
        /// </summary>
        private Queue<Action> _queue = new Queue<Action>();
    }
}
