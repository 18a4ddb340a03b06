/*
 * Finds products similar to a query and reports each one as a BaseBookInfo. Find normalizes an
 * ISBN query the same way AmazonBase.Searching does and takes the similar-product list of the
 * first result only. SearchBook then fetches each ASIN in turn and passes the converted book to
 * the worker's ReportProgress with a percentage of 0, so books arrive one at a time. The calls run
 * sequentially on the calling thread, and nothing here catches exceptions, so a failure stops the
 * remaining lookups.
 */
using System;
using System.Linq;
using AmazonNewApi.com.amazon.webservices;
using SoltaRia.AEM.Domain;
using SoltaRia.Controls;

namespace AmazonHelper
{
    /// <summary>
    /// Finds products similar to a title or ISBN and reports each one as a BaseBookInfo through the
    /// worker. It makes one extra request per similar product.
    /// </summary>
    public class AmazonSimilar
    {
        public string AMAZON_COM_WS = "https://ecs.amazonaws.com/onca/soap?Service=AWSECommerceService/2010-10-01";
        private ExtendedBackgroundWorker _worker;
        public AmazonSimilar(ExtendedBackgroundWorker worker)
        {
            this._worker = worker;
        }

        public void Find(string searchquery)
        {
            if (string.IsNullOrEmpty(searchquery))
                return;

            string actualSearchQuery = searchquery.Trim();
            if (SoltaRia.AEM.Domain.ISBN.CheckISBN10(searchquery) || SoltaRia.AEM.Domain.ISBN.CheckISBN13(searchquery))
                actualSearchQuery = searchquery.Replace("-", string.Empty).Replace(" ", string.Empty).Trim();

            Item[] items = Search.GetSearchSimilar("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_KEY", actualSearchQuery, AMAZON_COM_WS);
            if (items == null)
                return;

            // Only the first result's similar products are followed. Any further results are
            // ignored.
            Item first = items.FirstOrDefault();
            if (first != null && first.SimilarProducts != null)
            {
                foreach (var similarProduct in first.SimilarProducts)
                {
                    SearchBook(similarProduct.ASIN);
                }
            }
        }

        /// <summary>
        /// One service request per ASIN. Only the first returned item is converted, and
        /// ConvertToBaseBookInfo also downloads its thumbnail.
        /// </summary>
        void SearchBook(string asin)
        {
            Item[] items = Search.GetSearchMedium("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_KEY", asin, AMAZON_COM_WS);
            if (items != null)
            {
                Item item = items.FirstOrDefault();
                if (item != null)
                {
                    BaseBookInfo book = AmazonBase.ConvertToBaseBookInfo(item);

                    if (book != null)
                        _worker.ReportProgress(0, book);
                }
            }
        }
    }
}
