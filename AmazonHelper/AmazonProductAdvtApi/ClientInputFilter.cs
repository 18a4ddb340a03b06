/*
 * A WSE SOAP filter whose ProcessMessage passes every envelope on unchanged by returning Continue.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;
using System.Security.Cryptography.X509Certificates;

namespace AmazonHelper.AmazonProductAdvtApi {
	internal class ClientInputFilter : SoapFilter {
		public override SoapFilterResult ProcessMessage(SoapEnvelope envelope) {
			return SoapFilterResult.Continue;
		}
	}   
}
