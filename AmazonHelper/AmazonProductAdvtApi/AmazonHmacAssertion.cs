/*
 * Supplies the WSE signing for the proxy. The assertion keeps the key pair and hands it to a new
 * output filter. On each outgoing message, that filter reads the name of the body's first element
 * and stamps the current UTC time to the second. It then signs the two joined together and appends
 * the key id, time and signature as headers. Only client filters exist; the service-side ones are
 * null.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;

namespace AmazonHelper.AmazonProductAdvtApi {
	/// <summary>
	/// Signs each request: the client output filter adds the AWS signature headers, and the client
	/// input filter is ClientInputFilter.
	/// </summary>
	public class AmazonHmacAssertion : PolicyAssertion {
		/// <summary>
		/// The stub server looks for the three headers in this same namespace; headers in any other
		/// namespace are not found, and the request gets a fault.
		/// </summary>
		public const string SecurityNamespace = "http://security.amazonaws.com/doc/2007-01-01/";

		private readonly string accessKeyId;
		private readonly string secretKey;

		public AmazonHmacAssertion(string accessKeyId, string secretKey) {
			this.accessKeyId = accessKeyId;
			this.secretKey = secretKey;
		}

		public override SoapFilter CreateClientOutputFilter(FilterCreationContext context) {
			return new ClientOutputFilter(accessKeyId, secretKey);
		}

		public override SoapFilter CreateClientInputFilter(FilterCreationContext context) {
			return new ClientInputFilter();
		}

		public override SoapFilter CreateServiceInputFilter(FilterCreationContext context) {
			return null;
		}

		public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context) {
			return null;
		}

		/// <summary>
		/// Signature: base64 HMAC-SHA256 of the operation name followed by the timestamp, keyed with
		/// the secret key.
		/// </summary>
		private class ClientOutputFilter : SoapFilter {
			private readonly string accessKeyId;
			private readonly string secretKey;

			public ClientOutputFilter(string accessKeyId, string secretKey) {
				this.accessKeyId = accessKeyId;
				this.secretKey = secretKey;
			}

			public override SoapFilterResult ProcessMessage(SoapEnvelope envelope) {
				string operation = envelope.Body.SelectSingleNode("*").LocalName;
				// Computed once, so the Timestamp header and the signed text are identical; any
				// difference between them would make the signature fail to match.
				string timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
				string signature;
				using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey))) {
					// For an ItemSearch call, the signed text is "ItemSearch" followed directly by
					// the timestamp, with no separator.
					signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(operation + timestamp)));
				}
				AddHeader(envelope, "AWSAccessKeyId", accessKeyId);
				AddHeader(envelope, "Timestamp", timestamp);
				AddHeader(envelope, "Signature", signature);
				return SoapFilterResult.Continue;
			}

			private static void AddHeader(SoapEnvelope envelope, string name, string value) {
				XmlElement header = envelope.CreateElement("aws", name, SecurityNamespace);
				header.InnerText = value;
				envelope.Header.AppendChild(header);
			}
		}
	}
}
