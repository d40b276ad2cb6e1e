// Stand-in for the Incomes Register's SOAP services (EchoService, WageReportService,
// BenefitReportService, PayerSummaryReportService, StatusService), which this machine can't reach.
// It checks the XML signature of each request, keeps the deliveries that it accepts in memory and
// answers with the names that LpIRLib reads.
// Start: dotnet run --project stubs/IncomesRegister -- http://127.0.0.1:8090/ [processing seconds]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace IncomesRegister
{
    /// <summary>
    /// Unlike the Incomes Register, nothing is processed here. An accepted delivery's status
    /// depends only on the time since it arrived: 2 until the processing seconds from the command
    /// line have passed, and 3 after that. With no second argument, each delivery therefore reads
    /// as processed at once.
    /// </summary>
    public static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ack = "http://www.tulorekisteri.fi/2017/1/AckFromIR";
        private static readonly XNamespace Status = "http://www.tulorekisteri.fi/2017/1/StatusResponseFromIR";

        private static readonly Dictionary<string, string> reportOfService = new Dictionary<string, string>
        {
            { "WageReportService", "WageReportsRequestToIR" },
            { "BenefitReportService", "BenefitReportsRequestToIR" },
            { "PayerSummaryReportService", "PayerSummaryReportsRequestToIR" },
        };

        private class Delivery
        {
            public string DeliveryId;
            public string Owner;
            public DateTime Arrived;
        }

        private static readonly Dictionary<string, Delivery> deliveries = new Dictionary<string, Delivery>();
        private static TimeSpan processingTime;

        public static void Main(string[] args)
        {
            processingTime = TimeSpan.FromSeconds(args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 0);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement answer;
                try
                {
                    string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Answer(context.Request.Url.AbsolutePath, request);
                    context.Response.StatusCode = 200;
                }
                catch (Exception ex)
                {
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message));
                    context.Response.StatusCode = 500;
                }
                var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", answer));
                byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static XElement Answer(string path, string request)
        {
            const string prefix = "/20170526/";
            string service = path.StartsWith(prefix) && path.EndsWith(".svc") ? path.Substring(prefix.Length, path.Length - prefix.Length - 4) : "";
            if (service != "EchoService" && service != "StatusService" && !reportOfService.ContainsKey(service))
            {
                throw new InvalidOperationException("Unknown service: " + path);
            }
            XmlDocument message = SignedMessage(request);
            XmlElement root = message.DocumentElement;
            if (service == "EchoService")
            {
                return new XElement(XNamespace.Get(root.NamespaceURI) + "EchoResponse", new XElement("Data", root["Data", ""]?.InnerText));
            }
            string owner = message.SelectSingleNode("descendant::DeliveryDataOwner/Code")?.InnerText;
            if (service == "StatusService")
            {
                string irDeliveryId = message.SelectSingleNode("descendant::IRDeliveryId")?.InnerText;
                if (irDeliveryId == null || !deliveries.TryGetValue(irDeliveryId, out Delivery known) || known.Owner != owner)
                {
                    return new XElement(Status + "StatusResponseFromIR", new XAttribute(XNamespace.Xmlns + "sr", Status),
                        NewId("IRResponseId"), Errors("2", "Unknown IRDeliveryId for this DeliveryDataOwner: " + irDeliveryId));
                }
                return new XElement(Status + "StatusResponseFromIR", new XAttribute(XNamespace.Xmlns + "sr", Status),
                    NewId("IRResponseId"), new XElement("IRDeliveryId", irDeliveryId), new XElement("DeliveryDataStatus", StatusOf(known)));
            }
            var ack = new XElement(Ack + "AckFromIR", new XAttribute(XNamespace.Xmlns + "ack", Ack), NewId("IRResponseId"));
            string deliveryId = message.SelectSingleNode("descendant::DeliveryId")?.InnerText;
            if (root.LocalName != reportOfService[service] || deliveryId == null || owner == null)
            {
                ack.Add(Errors("1", service + " takes a " + reportOfService[service] + " with DeliveryId and DeliveryDataOwner Code"));
            }
            else if (deliveries.Values.Any(d => d.Owner == owner && d.DeliveryId == deliveryId))
            {
                ack.Add(Errors("3", "DeliveryId " + deliveryId + " is already delivered by " + owner));
            }
            else
            {
                var delivery = new Delivery { DeliveryId = deliveryId, Owner = owner, Arrived = DateTime.UtcNow };
                XElement irDeliveryId = NewId("IRDeliveryId");
                deliveries.Add(irDeliveryId.Value, delivery);
                ack.Add(irDeliveryId, new XElement("DeliveryDataStatus", StatusOf(delivery)));
            }
            return ack;
        }

        /// <summary>
        /// The first element of the SOAP Body in a document of its own, once its signature is checked
        /// against the certificate in its KeyInfo.
        /// </summary>
        private static XmlDocument SignedMessage(string request)
        {
            var envelope = new XmlDocument { PreserveWhitespace = true };
            envelope.LoadXml(request);
            XmlElement element = envelope.DocumentElement?["Body", Soap.NamespaceName]?.ChildNodes.OfType<XmlElement>().FirstOrDefault()
                ?? throw new InvalidOperationException("The SOAP Body holds no message.");
            var message = new XmlDocument { PreserveWhitespace = true };
            message.AppendChild(message.ImportNode(element, true));
            XmlElement signature = message.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault()
                ?? throw new InvalidOperationException("The message is not signed.");
            var signedXml = new SignedXml(message);
            signedXml.LoadXml(signature);
            X509Certificate2 certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
            if (certificate == null || !signedXml.CheckSignature(certificate, true))
            {
                throw new InvalidOperationException("The signature is not valid.");
            }
            return message;
        }

        /// <summary>
        /// 2 (in process) until the processing time has passed since the delivery arrived, then 3
        /// (processed).
        /// </summary>
        private static int StatusOf(Delivery delivery)
        {
            return DateTime.UtcNow - delivery.Arrived < processingTime ? 2 : 3;
        }

        private static XElement NewId(string name)
        {
            return new XElement(name, Guid.NewGuid().ToString("N"));
        }

        private static XElement Errors(string code, string message)
        {
            return new XElement("DeliveryErrors", new XElement("ErrorInfo", new XElement("ErrorCode", code), new XElement("ErrorMessage", message)));
        }
    }
}
