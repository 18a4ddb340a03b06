/*
 * Queries the Amazon product advertising SOAP service for books by keyword and for single items by
 * ASIN. Each public call first builds a fresh client through Service, whose policy holds an
 * AmazonHmacAssertion, so the assertion's filters handle every outgoing and incoming envelope.
 * Both keyword searches go through SearchItems and differ only in page and response group. Every
 * exception becomes a null result instead of propagating.
 */
using System;
using AmazonHelper.AmazonProductAdvtApi;
using Microsoft.Web.Services3.Design;

namespace AmazonNewApi.com.amazon.webservices
{
    /// <summary>
    /// The three service calls the plug-in makes, each signed on the given endpoint. A failed call
    /// gives null (and zero totals).
    /// </summary>
    public static class Search
    {
        /// <summary>
        /// A new client is built for every call, and SetPolicy replaces the client's default empty
        /// policy, so the assertion's filters apply to this request and its response.
        /// </summary>
        private static AWSECommerceService Service(string accessKeyId, string secretKey, string endpoint)
        {
            var service = new AWSECommerceService { Url = endpoint };
            var policy = new Policy();
            policy.Assertions.Add(new AmazonHmacAssertion(accessKeyId, secretKey));
            service.SetPolicy(policy);
            return service;
        }

        private static Items SearchItems(string accessKeyId, string secretKey, string keywords, string endpoint, int page, string responseGroup)
        {
            try
            {
                // The search index is always Books, and the page number is sent as text, e.g. 3
                // becomes "3".
                var request = new ItemSearchRequest { Keywords = keywords, SearchIndex = "Books", ItemPage = page.ToString(), ResponseGroup = new[] { responseGroup } };
                var response = Service(accessKeyId, secretKey, endpoint).ItemSearch(new ItemSearch { AWSAccessKeyId = accessKeyId, Request = new[] { request } });
                // Only the first Items group of the response is read, and a null or empty Items
                // array yields null.
                return response.Items != null && response.Items.Length > 0 ? response.Items[0] : null;
            }
            catch (Exception)
            {
                // Because failures also give null, callers cannot tell a failed call from an empty
                // result.
                return null;
            }
        }

        /// <summary>
        /// Books for the keywords on the given page, with the large response group.
        /// </summary>
        public static Item[] GetSearchResult(string accessKeyId, string secretKey, string keywords, string endpoint, int page, out int totalResults, out int totalPages)
        {
            var items = SearchItems(accessKeyId, secretKey, keywords, endpoint, page, "Large");
            // Both totals are assigned before the null check because out parameters must be set on
            // every return path, so a failed search reports 0 and 0.
            totalResults = 0;
            totalPages = 0;
            if (items == null)
                return null;
            // TryParse leaves the total at 0 when the text is missing or not a number, e.g. "12x".
            int.TryParse(items.TotalResults, out totalResults);
            int.TryParse(items.TotalPages, out totalPages);
            return items.Item;
        }

        /// <summary>
        /// Books for the keywords with their similar products.
        /// </summary>
        public static Item[] GetSearchSimilar(string accessKeyId, string secretKey, string keywords, string endpoint)
        {
            // Similar-product searches always ask for the first page only.
            var items = SearchItems(accessKeyId, secretKey, keywords, endpoint, 1, "Similarities");
            return items == null ? null : items.Item;
        }

        /// <summary>
        /// One item by its ASIN, with the medium response group.
        /// </summary>
        public static Item[] GetSearchMedium(string accessKeyId, string secretKey, string asin, string endpoint)
        {
            try
            {
                var request = new ItemLookupRequest { ItemId = new[] { asin }, ResponseGroup = new[] { "Medium" } };
                var response = Service(accessKeyId, secretKey, endpoint).ItemLookup(new ItemLookup { AWSAccessKeyId = accessKeyId, Request = new[] { request } });
                return response.Items != null && response.Items.Length > 0 ? response.Items[0].Item : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
