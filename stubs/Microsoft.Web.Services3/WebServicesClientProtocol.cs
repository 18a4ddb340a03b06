// Stand-in for WSE 3.0's WebServicesClientProtocol (the package is not served here): a SOAP client
// whose outgoing and incoming envelopes pass through the filters of its policy.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Design;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private Policy policy = new Policy();

        public void SetPolicy(Policy policy)
        {
            this.policy = policy;
        }

        private void Filter(SoapEnvelope envelope, bool output)
        {
            var context = new FilterCreationContext();
            foreach (var filter in policy.Assertions.Select(a => output ? a.CreateClientOutputFilter(context) : a.CreateClientInputFilter(context)).Where(f => f != null))
            {
                if (filter.ProcessMessage(envelope) == SoapFilterResult.Terminate)
                    break;
            }
        }

        /// <summary>
        /// The serializer writes into a buffer; once the envelope is whole it is filtered and sent.
        /// </summary>
        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            var buffer = new EnvelopeBuffer(envelope =>
            {
                Filter(envelope, true);
                var bytes = new UTF8Encoding(false).GetBytes(envelope.OuterXml);
                message.Stream.Write(bytes, 0, bytes.Length);
                message.Stream.Flush();
            });
            return new XmlTextWriter(buffer, new UTF8Encoding(false));
        }

        protected override XmlReader GetReaderForMessage(SoapClientMessage message, int bufferSize)
        {
            var envelope = new SoapEnvelope();
            envelope.Load(message.Stream);
            Filter(envelope, false);
            return new XmlTextReader(new StringReader(envelope.OuterXml));
        }

        /// <summary>
        /// Flush comes more than once while the message is written; the envelope is handed on once,
        /// when it is closed.
        /// </summary>
        private class EnvelopeBuffer : MemoryStream
        {
            private readonly Action<SoapEnvelope> send;
            private bool sent;

            public EnvelopeBuffer(Action<SoapEnvelope> send)
            {
                this.send = send;
            }

            public override void Flush()
            {
                if (sent || Length == 0)
                    return;
                var envelope = new SoapEnvelope();
                try
                {
                    envelope.LoadXml(Encoding.UTF8.GetString(ToArray()));
                }
                catch (XmlException)
                {
                    return;
                }
                sent = true;
                send(envelope);
            }
        }
    }
}
