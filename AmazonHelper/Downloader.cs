/*
 * Performs blocking HTTP GETs with browser-like headers, no caching and a 20-second timeout, and
 * returns the body as text or bytes. Every exception is caught: failures give an empty string from
 * the text overloads and null from DownloadBytes. A null or empty URL gives null from all three
 * methods. The response is closed in finally on every path. Catching ThreadAbortException does not
 * end an abort, because the runtime raises it again after the catch block.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace AmazonHelper
{
    public class Downloader
    {
        /// <summary>
        /// Decodes the body with the given encoding unless the body starts with a byte-order mark.
        /// A non-200 status that does not throw, such as 204, also yields an empty string.
        /// </summary>
        public static string Download(string url, Encoding encoding)
        {
            HttpWebResponse response = null;
            try
            {
                if (string.IsNullOrEmpty(url))
                    return null;

                var req = WebRequest.Create(url) as HttpWebRequest;
                // NoCacheNoStore means every call goes to the server rather than any local cache.
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; WOW64; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.1; Media Center PC 5.0; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";
                req.Headers.Add("UA-CPU", "x86");
                // Accept-Language is the current culture's two-letter code, for example "en" or
                // "ru".
                req.Headers.Add(HttpRequestHeader.AcceptLanguage, System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                req.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
                req.KeepAlive = true;
                req.AllowAutoRedirect = true;
                // 20000 ms applies to GetResponse. A timeout surfaces as a WebException and yields
                // an empty string.
                req.Timeout = 20000;

                response = req.GetResponse() as HttpWebResponse;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The true argument lets a byte-order mark override the passed encoding.
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding, true))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return string.Empty;
        }

        /// <summary>
        /// The ref parameter lets a caller keep cookies across calls. A null container is replaced
        /// with a new one that the caller receives back. For a null or empty URL the method returns
        /// before that, so cookie stays null.
        /// </summary>
        public static string Download(string url, ref CookieContainer cookie)
        {
            HttpWebResponse response = null;
            try
            {
                if (string.IsNullOrEmpty(url))
                    return null;

                var req = WebRequest.Create(url) as HttpWebRequest;
                if (cookie == null)
                    cookie = new CookieContainer();
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; WOW64; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.1; Media Center PC 5.0; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";
                req.Headers.Add("UA-CPU", "x86");
                req.Headers.Add(HttpRequestHeader.AcceptLanguage, System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                req.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
                req.KeepAlive = true;
                req.CookieContainer = cookie;
                req.AllowAutoRedirect = true;
                req.Timeout = 20000;
                response = req.GetResponse() as HttpWebResponse;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // No encoding is passed here, so StreamReader decodes as UTF-8 unless a
                    // byte-order mark says otherwise.
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), true))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies the body into memory in 32 KB chunks until Read returns 0.
        /// </summary>
        public static byte[] DownloadBytes(string url)
        {
            HttpWebResponse response = null;
            try
            {
                if (string.IsNullOrEmpty(url))
                    return null;

                var req = WebRequest.Create(url) as HttpWebRequest;
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.Accept = "*/*";
                req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; WOW64; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.1; Media Center PC 5.0; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";
                req.Headers.Add("UA-CPU", "x86");
                req.Headers.Add(HttpRequestHeader.AcceptLanguage, System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                req.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
                req.KeepAlive = true;
                req.AllowAutoRedirect = true;
                req.Timeout = 20000;

                response = req.GetResponse() as HttpWebResponse;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // A null or unreadable stream falls through to the final return, giving
                        // null rather than an empty array.
                        if (stream != null && stream.CanRead)
                        {
                            byte[] buffer = new byte[32768];
                            using (MemoryStream ms = new MemoryStream())
                            {
                                while (true)
                                {
                                    int read = stream.Read(buffer, 0, buffer.Length);
                                    // A read of 0 marks the end of the stream. The collected bytes
                                    // are returned from inside the using blocks, which dispose the
                                    // streams before finally closes the response.
                                    if (read <= 0)
                                        return ms.ToArray();

                                    ms.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
            return null;
        }
    }
}
