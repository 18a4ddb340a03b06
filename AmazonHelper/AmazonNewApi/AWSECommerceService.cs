/*
 * Maps the two Product Advertising operations onto XML-serializable classes. A caller fills an
 * ItemSearch or ItemLookup with its key, tag and one or more Request entries, and the proxy's
 * Invoke writes that object itself as the SOAP body element. The reply is read back into a
 * response whose Items hold Item entries, each with optional images, attributes, reviews, browse
 * nodes and similar products. Elements the service sends that no property names are skipped by the
 * serializer, and counts such as pages and results stay strings for callers to parse.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace AmazonNewApi.com.amazon.webservices
{
    /// <summary>
    /// Proxy of the Product Advertising service, API 2010-10-01 (document/literal), with the two
    /// operations the plug-in calls and the item members it reads. Requests pass through the WSE
    /// policy that SetPolicy gives it.
    /// </summary>
    [WebServiceBinding(Name = "AWSECommerceServiceBinding", Namespace = AWSECommerceService.Namespace)]
    [DesignerCategory("code")]
    public class AWSECommerceService : Microsoft.Web.Services3.WebServicesClientProtocol
    {
        /// <summary>
        /// Every XmlType and XmlElement here uses this value, so it must equal the namespace of the
        /// service's replies; elements in another namespace are not matched, and the properties
        /// they would fill stay unset.
        /// </summary>
        public const string Namespace = "http://webservices.amazon.com/AWSECommerceService/2010-10-01";

        public AWSECommerceService()
        {
            Url = "https://ecs.amazonaws.com/onca/soap?Service=AWSECommerceService";
        }

        /// <summary>
        /// Bare parameter style makes the argument itself the body's only child, named ItemSearch
        /// by the XmlElement on the parameter. The signing filter in AmazonHmacAssertion takes that
        /// child's local name as the operation it signs.
        /// </summary>
        [SoapDocumentMethod("http://soap.amazon.com/ItemSearch", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ItemSearchResponse", Namespace = Namespace)]
        public ItemSearchResponse ItemSearch([XmlElement("ItemSearch", Namespace = Namespace)] ItemSearch ItemSearch1)
        {
            // Invoke puts the return value first in its array, before any out values, of which
            // this call has none; a SOAP fault from the service is thrown as a SoapException
            // instead.
            return (ItemSearchResponse)Invoke("ItemSearch", new object[] { ItemSearch1 })[0];
        }

        [SoapDocumentMethod("http://soap.amazon.com/ItemLookup", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ItemLookupResponse", Namespace = Namespace)]
        public ItemLookupResponse ItemLookup([XmlElement("ItemLookup", Namespace = Namespace)] ItemLookup ItemLookup1)
        {
            return (ItemLookupResponse)Invoke("ItemLookup", new object[] { ItemLookup1 })[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemSearch
    {
        public string AWSAccessKeyId { get; set; }
        public string AssociateTag { get; set; }
        /// <summary>
        /// XmlElement on an array writes each entry as a sibling Request element with no wrapper,
        /// so one call can carry several requests.
        /// </summary>
        [XmlElement("Request")]
        public ItemSearchRequest[] Request { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class ItemSearchRequest
    {
        public string Keywords { get; set; }
        public string SearchIndex { get; set; }
        /// <summary>
        /// Kept as text with the positiveInteger XSD type, so the number goes out exactly as the
        /// caller formats it; give a whole number of 1 or more.
        /// </summary>
        [XmlElement(DataType = "positiveInteger")]
        public string ItemPage { get; set; }
        [XmlElement("ResponseGroup")]
        public string[] ResponseGroup { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemLookup
    {
        public string AWSAccessKeyId { get; set; }
        public string AssociateTag { get; set; }
        [XmlElement("Request")]
        public ItemLookupRequest[] Request { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class ItemLookupRequest
    {
        [XmlElement("ItemId")]
        public string[] ItemId { get; set; }
        [XmlElement("ResponseGroup")]
        public string[] ResponseGroup { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemSearchResponse
    {
        [XmlElement("Items")]
        public Items[] Items { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemLookupResponse
    {
        [XmlElement("Items")]
        public Items[] Items { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class Items
    {
        /// <summary>
        /// Counts arrive as text for the caller to parse; for example, the stub server sends
        /// TotalPages 3 for 25 results, because (25 + 9) / 10 is 3.
        /// </summary>
        [XmlElement(DataType = "nonNegativeInteger")]
        public string TotalResults { get; set; }
        [XmlElement(DataType = "nonNegativeInteger")]
        public string TotalPages { get; set; }
        [XmlElement("Item")]
        public Item[] Item { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class Item
    {
        public string ASIN { get; set; }
        public string DetailPageURL { get; set; }
        public Image SmallImage { get; set; }
        public Image MediumImage { get; set; }
        public Image LargeImage { get; set; }
        public ItemAttributes ItemAttributes { get; set; }
        /// <summary>
        /// XmlArrayItem, unlike XmlElement on the arrays above, expects a wrapping EditorialReviews
        /// element with one EditorialReview child per entry; IsNullable = false means no entry is
        /// written as xsi:nil.
        /// </summary>
        [XmlArrayItem("EditorialReview", IsNullable = false)]
        public EditorialReview[] EditorialReviews { get; set; }
        public BrowseNodes BrowseNodes { get; set; }
        [XmlArrayItem("SimilarProduct", IsNullable = false)]
        public ItemSimilarProduct[] SimilarProducts { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class Image
    {
        /// <summary>
        /// Only the address is read; any other child elements of an image are skipped when
        /// deserializing.
        /// </summary>
        public string URL { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class EditorialReview
    {
        public string Content { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class BrowseNodes
    {
        [XmlElement("BrowseNode")]
        public BrowseNode[] BrowseNode { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class BrowseNode
    {
        public string Name { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemSimilarProduct
    {
        public string ASIN { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class ItemAttributes
    {
        /// <summary>
        /// Each author has its own unwrapped Author element, so a book with two authors gives an
        /// array of two strings.
        /// </summary>
        [XmlElement("Author")]
        public string[] Author { get; set; }
        public string Binding { get; set; }
        public string EAN { get; set; }
        public string Edition { get; set; }
        public string ISBN { get; set; }
        [XmlArrayItem("Language", IsNullable = false)]
        public ItemAttributesLanguage[] Languages { get; set; }
        public Price ListPrice { get; set; }
        public string Manufacturer { get; set; }
        [XmlElement(DataType = "nonNegativeInteger")]
        public string NumberOfPages { get; set; }
        public ItemAttributesPackageDimensions PackageDimensions { get; set; }
        public string PublicationDate { get; set; }
        public string Publisher { get; set; }
        public string Title { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemAttributesLanguage
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class Price
    {
        public string FormattedPrice { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = AWSECommerceService.Namespace)]
    public class ItemAttributesPackageDimensions
    {
        public DecimalWithUnits Height { get; set; }
        public DecimalWithUnits Length { get; set; }
        public DecimalWithUnits Weight { get; set; }
        public DecimalWithUnits Width { get; set; }
    }

    [XmlType(Namespace = AWSECommerceService.Namespace)]
    public class DecimalWithUnits
    {
        /// <summary>
        /// Units comes from the attribute, and Value from the element's text parsed as a decimal.
        /// For example, &lt;Height Units="hundredths-inches"&gt;850&lt;/Height&gt; gives Units
        /// hundredths-inches and Value 850. Text that is not a decimal makes deserialization fail.
        /// </summary>
        [XmlAttribute]
        public string Units { get; set; }
        [XmlText]
        public decimal Value { get; set; }
    }
}
