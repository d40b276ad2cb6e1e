/*
 * Builds SOAP envelopes for the income register's web services, signs the payload with an
 * enveloped XML signature from an X.509 certificate, posts it over a shared HttpClient that
 * presents the same certificate for TLS, and turns the reply into result strings and error lists.
 * InitialiseCert must run first: it stores the certificate settings that signing rereads and
 * creates the static client that every post uses. SetCodes must run before QueryStatus, because
 * the status request carries the stored owner and sender codes. SendReports reads a report file,
 * picks the endpoint from its root element, signs it, wraps it in a SOAP Body and records the
 * returned delivery id and status in static fields. QueryStatus sends a signed status request,
 * saves the reply's body element to a file and maps the returned DeliveryDataStatus number to a
 * coded string. All state is static and shared, so every call overwrites the results of the
 * previous one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using OpenSSL.X509Certificate2Provider;
using System.IO;

namespace LpIRLib
{
    public class IRWebServices
    {
        enum MaskinState
        {
            Start,
            SandAnmalan,
            AnmalanSand,
            HamtaStatus,
            Klar,
            Fel
        }
        /// <summary>
        /// SendReports sets this from the report's root element name; it stays Okand when no name
        /// matches, and then nothing is sent.
        /// </summary>
        enum TypAvAnmalan
        {
            Okand,
            Loneanmalan,
            Formansanmalan,
            SeparatAnmalan
        }
        /// <summary>
        /// Shared by every PostSOAPRequestAsync call and carries the client certificate; it stays
        /// null until InitialiseCert runs, so a post made before that fails on a null reference.
        /// </summary>
        private static HttpClient httpClient = null;
        /// <summary>
        /// 0 loads a p12 file from m_P12File and m_P12Password, 1 loads PEM certificate and key
        /// files; any other value yields no certificate, and SignReports then throws.
        /// </summary>
        private static int m_CertType;
        private static string m_Certificate;
        private static string m_Key;
        /// <summary>
        /// Read only by the p12 branch of GetCertificateFromNorvotra, which ignores its own
        /// certificate and key arguments in that case.
        /// </summary>
        private static string m_P12File = "";
        private static string m_P12Password = "";
        public static string m_DeliveryId = "";       // Anmälningens id enligt lp
        /// <summary>
        /// At 9 or above, a log file is opened and each request, report and reply is also saved as
        /// a timestamped file in the temporary directory.
        /// </summary>
        private static int m_DebugLevel = 0;
        /// <summary>
        /// Owner and sender are set by SetCodes and placed in the status request, where the sender
        /// code fills both the creator and the sender elements.
        /// </summary>
        private static string m_Owner;
        private static string m_Sender;
        /// <summary>
        /// Overwritten by every SendAnyReports call, which sets it to an empty string when the
        /// reply has no IRDeliveryId, so read it before the next send.
        /// </summary>
        public static string m_IRDeliveryId = "";      // Anmälningens id enligt skatteverket
        public static string m_DeliveryDataStatus = "";  // Status på anmälningen hos skatteverket
        /// <summary>
        /// Opened in append mode with AutoFlush by InitialiseCert or SetDebuglevel; Logga writes
        /// nothing while it is null.
        /// </summary>
        public static StreamWriter m_logWriter = null;

        /// <summary>
        /// InitialiseCert definierar certifikat, nyckel, lösen och certifikattyp som ska användas.
        /// </summary>
        /// <param name="CertType">0 = Läs befintligt certifikat och nyckel, 1 = Läser certificat och nyckel från filer</param>
        /// <param name="Certificate">Namnet på certifikatet.</param>
        /// <param name="Key">Kryptonyckeln som tillhör certifikatet (blir endast använd om Certtype != 0)</param>
        /// <param name="P12Fil">Namnet på p12-filen. Endast om Certtype == 0</param>
        /// <param name="P12Losen">P12-filens lösenord. Endast om Certtype == 0</param>
        /// <returns>0</returns>
        public static int InitialiseCert(int CertType, string Certificate, string Key, string P12Fil, string P12Losen)
        {
            // These fields must be set before the certificate is loaded below, because the p12
            // branch reads the file name and password from the fields, not from the arguments.
            m_CertType = CertType;
            m_Certificate = Certificate;
            m_Key = Key;
            m_P12File = P12Fil;
            m_P12Password = P12Losen;

            // Skapa httpklient och hämta/ladda certifikatfilerna
            httpClient = GetClient(GetCertificateFromNorvotra(CertType, Certificate, Key));

            // Öppna loggfilen om debug > 9
            if (m_DebugLevel >= 9)
            {
                // Disposes any earlier writer so that a repeated InitialiseCert starts a new file
                // without leaving the old one open; the debug level must already be 9 or more when
                // this runs.
                m_logWriter?.Dispose();
                // The file name is the temp path, "Logg", a 16-digit timestamp down to hundredths
                // of a second, and ".log".
                m_logWriter = File.AppendText(System.IO.Path.GetTempPath() + "Logg" + TimestampFile() + ".log");
                m_logWriter.AutoFlush = true;
            }

            // Always returns 0, so a failure to read the certificate surfaces as an exception
            // instead.
            return (0);
        }
        /// <summary>
        /// SetDebuglevel sätter debugnivån
        /// </summary>
        /// <param name="debuglevel">aktiverar loggning till fil i temporarykatalogen om nivån är 9</param>
        /// <returns>Aktuell debugnivån</returns>
        public static int SetDebuglevel(int debuglevel)
        {
            m_DebugLevel = debuglevel;

            // Öppna loggfilen om debug > 9
            if (m_DebugLevel >= 9 && m_logWriter == null)
            {
                m_logWriter = File.AppendText(System.IO.Path.GetTempPath() + "Logg" + TimestampFile() + ".log");
                m_logWriter.AutoFlush = true;
            }
            return m_DebugLevel;
        }
        /// <summary>
        /// Stores the codes that QueryStatus puts into the status request and returns the owner
        /// code; without this call, the Code elements are empty, because null interpolates as an
        /// empty string.
        /// </summary>
        public static string SetCodes(string Owner, string Sender)
        {
            m_Owner = Owner;
            m_Sender = Sender;
            if (m_DebugLevel >= 9)
            {
                Logga($"SetCodes Owner: {Owner} Sender: {Sender}");
            }
            return m_Owner;
        }
        /// <summary>
        /// Skicka Echo (lite av varje), verkar inte gå som det ska
        /// </summary>
        /// <param name="ReportFile">Innehåller en anmälan</param>
        /// <param name="ResponseFile">Namnet på filen</param>
        /// <returns>Returkod, 0 = ok</returns>
        public static WSReply SendEcho(string ReportFile, string ResponseFile, int CertType, string Certificate, string Key)
        {
            // The envelope carries "Test" inside the Echo element of the Body and has an empty
            // Header; the file arguments are not read.
            string SOAP = GetSendEchoSOAP("Test");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(SOAP);

            // Signs the Body's first element with the certificate arguments given here, not the
            // stored ones, and swaps the signed copy into xmlDoc, so the return value can be
            // ignored.
            AddSignature(xmlDoc, CertType, Certificate, Key, SignatureConfiguration.SHA256_RSASHA256_ExclusiveC14N_NoComments);

            if (m_DebugLevel >= 9)
            {
                string filnamn = System.IO.Path.GetTempPath() + "Echo" + TimestampFile() + ".log";
                xmlDoc.Save(filnamn);
            }

            // Task.Run with .Result blocks until the reply arrives, and any exception comes back
            // wrapped in an AggregateException; the echo goes to a fixed test-service address
            // rather than Constants.echoURL.
            return Task.Run(async () =>
            {
                return await PostSOAPRequestAsync("https://ws-testi-2.tulorekisteri.fi/20170526/EchoService.svc", xmlDoc, "SendEcho");
            }).Result;
        }
        /// <summary>
        /// Skicka in anmälan
        /// </summary>
        /// <param name="ReportFile">Innehåller en anmälan</param>
        /// <param name="ResponseFile">Namnet på filen</param>
        /// <returns>Returnerar felkod, 0 = ok</returns>
        public static string SendReports(string ReportFile, string ResponseFile)
        {
            // Stays Okand unless one of the three root names below matches exactly.
            TypAvAnmalan anmalan = TypAvAnmalan.Okand;
            string error = "";
            // Returned unchanged when the report type stays Okand, because no send branch runs
            // then.
            string rv = "999 - Odefinierat fel";

            WSReply retur;

            // Läs indata
            XmlDocument xmlDoc = ReadXML(ReportFile, ref error);

            XmlDocument result = new XmlDocument();

            if (m_DebugLevel >= 9)
            {
                Logga("SendReports " + ReportFile); 
            }
            if (xmlDoc == null)
            {
                // The result is "001 - Kunde inte tolka filen: " followed by the parser's message.
                rv = "001 - Kunde inte tolka filen: " + error;
                return (rv);
            }

            XmlElement root = xmlDoc.DocumentElement;
            // Matching uses the qualified name, prefix included, so a root with the same local
            // name under another prefix leaves the type as Okand; benefit reports are also
            // expected under the wrtir prefix.
            if (root.Name == "wrtir:WageReportsRequestToIR")
            {
                anmalan = TypAvAnmalan.Loneanmalan;
            }
            if (root.Name == "wrtir:BenefitReportsRequestToIR")
            {
                anmalan = TypAvAnmalan.Formansanmalan;
            }
            if (root.Name == "psrtir:PayerSummaryReportsRequestToIR")
            {
                anmalan = TypAvAnmalan.SeparatAnmalan;
            }
            // Signera meddelandet
            if (string.IsNullOrEmpty(m_Certificate) || (m_CertType != 0 && string.IsNullOrEmpty(m_Key)))
            {
                rv = "003 - Kunde inte signera filen: Certifikat eller nyckel saknas";
                // A missing certificate name, or a missing key where the certificate type reads
                // one, is checked before signing; the p12 file of type 0 holds its own key.
                return (rv);
            }
            // SignReports appends the Signature element to xmlDoc itself, and its errors, such as
            // a certificate that cannot be loaded or has no private key, leave this method as
            // exceptions.
            if (SignReports(xmlDoc, m_CertType, m_Certificate, m_Key, SignatureConfiguration.SHA256_RSASHA256_ExclusiveC14N_NoComments) == null)
            {
                rv = "002 - Kunde inte signera filen: ";
                return (rv);
            }
            if (m_DebugLevel >= 9)
            {
                string filnamn = System.IO.Path.GetTempPath() + "Report_" + TimestampFile() + ".log";
                xmlDoc.Save(filnamn);
            }

            // Each report type goes to its own endpoint with its own SOAPAction; a reply with
            // errors ["100 Invalid"] gives "005 100 Invalid", and a reply with no errors gives
            // "000 OK " plus the delivery id that SendAnyReports stored.
            if (anmalan == TypAvAnmalan.Loneanmalan)
            {
                retur = SendAnyReports(xmlDoc, Constants.wageReportURL, "SendWageReports", ref error);
                // SendAnyReports always replaces DeliveryErrors with a new list, so Count is safe
                // to read here.
                if (retur.DeliveryErrors.Count == 0)
                {
                    rv = "000 OK " + m_IRDeliveryId;
                }
                else
                {
                    rv = "005 " + retur.DeliveryErrors[0];
                }
            }
            else if (anmalan == TypAvAnmalan.SeparatAnmalan)
            {
                retur = SendAnyReports(xmlDoc, Constants.summaryReportURL, "SendPayerSummaryReports", ref error);
                if (retur.DeliveryErrors.Count == 0)
                {
                    rv = "000 OK " + m_IRDeliveryId;
                }
                else
                {
                    rv = "005 " + retur.DeliveryErrors[0];
                }
            }
            else if (anmalan == TypAvAnmalan.Formansanmalan)
            {
                retur = SendAnyReports(xmlDoc, Constants.benefitReportURL, "SendBenefitReports", ref error);
                if (retur.DeliveryErrors.Count == 0)
                {
                    rv = "000 OK " + m_IRDeliveryId;
                }
                else
                {
                    rv = "005 " + retur.DeliveryErrors[0];
                }
            }
            return (rv);
        }

        /// <summary>
        /// Hämtar status för 
        /// </summary>
        /// <param name="IRDeliveryId">Id för anmälan enligt Skatteverket</param>
        /// <param name="DeliveryDataType">Typ av anmälan</param>
        /// <param name="Svarsfilnamn">Namn på svarsfilen</param>
        /// <returns>Returnerar felkoden från Skatteverket </returns>
        public static string QueryStatus(string IRDeliveryId, int DeliveryDataType, string Svarsfilnamn)
        {
            WSReply result;
            string error = "";
            string rv = "999 - Odefinierat fel";
            string URL = Constants.statusServiceURL;

			if (m_DebugLevel >= 9)
			{
				Logga("QueryStatus " + IRDeliveryId);
			}
            // The timestamp is local time in round-trip format, the owner and sender come from
            // SetCodes, and the reply's body element is written to Svarsfilnamn; returnCode comes
            // back as the DeliveryDataStatus number.
            result = GetDeliveryDataStatus(URL, Timestamp(), DeliveryDataType, IRDeliveryId, Constants.productionEnvironment, m_Owner, m_Sender, Svarsfilnamn, ref error);
			// Status 2 gives "007 Wait 2 "; errors are only collected at this status when the HTTP
			// reply was 500, so the text after the code is usually empty.
			if (result.returnCode == 2)
			{
				rv = "007 Wait " + result.returnCode.ToString() + " ";
				if (result.DeliveryErrors.Count > 0)
				{
					rv += result.DeliveryErrors[0];
				}
			}
			else if (result.returnCode == 3)
			{
				rv = "000 OK ";
			}
            else
            {
                // Every other status falls here: status 1 with no collected errors gives "010 1 ",
                // and status 0, which is also what a missing DeliveryDataStatus becomes, gives
                // "010 " plus the first error, if any.
                rv = "010 ";
				if (result.DeliveryErrors.Count > 0)
				{
					rv += result.DeliveryErrors[0];
				}
                else
                {
                    rv += result.returnCode.ToString() + " ";
                }
            }
            return rv;
		}

		/// <summary>
		/// Returnerar informationen i en xml-fil i form av en textsträng
		/// </summary>
		/// <param name="ReportFile">Namnet på xml-filen som ska läsas</param>
		private static XmlDocument ReadXML(string ReportFile, ref string error)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The text is decoded by the StreamReader before parsing, so LoadXml works on a string
            // and any encoding named in the XML declaration has no effect.
            using (StreamReader sr = new StreamReader(ReportFile))
            {
                try
                {
                    xmlDoc.LoadXml(sr.ReadToEnd());
                    return (xmlDoc);
                }
                catch (System.Xml.XmlException ex)
                {
                    error = ex.Message;
                    return (null);
                }
            }
        }
        /// <summary>
        /// Signerar meddelandet med certifikatet och nyckeln
        /// </summary>
        /// <param name="xmlDoc">Rapporten som ska signeras</param>
        /// <param name="CertType">Typ av certifikat</param>
        /// <param name="CertificateName">Certifikatnamnet</param>
        /// <param name="Key">Nyckeln som ska användas vid signeringen</param>
        /// <param name="sigConfig">Signaturkonfitutationen</param>
        /// <returns>Objektet med signaturen</returns>
        private static XmlDocument SignReports(XmlDocument xmlDoc, int CertType, string CertificateName, string Key, SignatureConfiguration sigConfig)
        {

            if (xmlDoc == null)
            {
                throw new ArgumentNullException(nameof(xmlDoc));
            }

            if (xmlDoc.DocumentElement == null)
            {
                throw new ArgumentException("Dokumentelementet (Document element)kan inte vara null", nameof(xmlDoc));
            }

            if (CertificateName == null)
            {
                throw new ArgumentNullException(nameof(CertificateName));
            }

            if (sigConfig == null)
            {
                throw new ArgumentNullException(nameof(sigConfig));
            }

            // Läs certifikat
            X509Certificate2 certificate = GetCertificateFromNorvotra(CertType, CertificateName, Key);

            if (certificate == null)
            {
                // Reached for a certificate type other than 0 or 1, or for a p12 file that
                // contains no certificates.
                throw new ArgumentException("Certifikat saknas");
            }

            // Throws when the certificate has no private key, so a certificate without its key
            // cannot sign.
            RSA rsaKey = GetRsaForSigning(certificate);

            // Skapa signaturen
            SignedXml signedXml = new SignedXml(xmlDoc);
            signedXml.SigningKey = rsaKey;

            signedXml.SignedInfo.SignatureMethod = sigConfig.SigningAlgorithmName;
            signedXml.SignedInfo.CanonicalizationMethod = sigConfig.CanonicalizationMethod;
            // With the preset's empty reference URI, the whole document is signed; the enveloped
            // transform leaves the Signature element out of the digest, which is what lets it be
            // appended inside the signed root afterwards.
            Reference reference = new Reference(sigConfig.ReferenceUri);
            reference.DigestMethod = sigConfig.DigestAlgorithmName;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);

            // Skapa nyckelinfo med certifikatet
            KeyInfo keyInfo = new KeyInfo();
            // KeyInfo embeds the certificate and its subject name, so the receiver can check the
            // signature from the message alone.
            KeyInfoX509Data x509Data = new KeyInfoX509Data(certificate);
            x509Data.AddSubjectName(certificate.SubjectName.Name);
            keyInfo.AddClause(x509Data);
            signedXml.KeyInfo = keyInfo;

            // Signera
            try
            {
                signedXml.ComputeSignature();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Lagg in signatur
            XmlElement signature = signedXml.GetXml();
			// The signature becomes the last child of the root; the document is changed in place
			// and also returned, so callers can use either.
			xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(signature, true));

            return (xmlDoc);
        }
        /// <summary>
        /// Wraps an already signed report in a SOAP Body, posts it, stores IRDeliveryId and
        /// DeliveryDataStatus from the reply, and collects error strings; returnCode ends as 0
        /// exactly when no errors were collected, whatever the HTTP status.
        /// </summary>
        private static WSReply SendAnyReports(XmlDocument SignedXML, string url, string SOAPAction, ref string error)
        {
            var xmlDoc = new XmlDocument();
            // Ta bort först rad i dokumentet
            foreach (XmlNode node in SignedXML)
            {
                if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    SignedXML.RemoveChild(node);
                }
            }
            string signedXML = SignedXML.InnerXml;


            // Skapa SOAP-paketet enligt formatet
            var rapportSOAP = WageReportsRequestToIRSOAP(signedXML);

            // Ta bort firststraden igen, tror inte det är nödvändigt,  men...
            foreach (XmlNode node in rapportSOAP)
            {
                if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    rapportSOAP.RemoveChild(node);
                }
            }

            if (m_DebugLevel >= 9)
            {
                string filnamn = System.IO.Path.GetTempPath() + "Send_" + TimestampFile() + ".log";
                rapportSOAP.Save(filnamn);
            }

            // Skicka SOAP-paketet och vänta vänta
            Task<WSReply> result;
            try
            {
                // Errors raised during the post surface at result.Result below, wrapped in an
                // AggregateException, not in this catch.
                result = Task.Run(async () =>
                {
                    return await PostSOAPRequestAsync(url, rapportSOAP, SOAPAction);
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // The reply must be XML; an empty or non-XML body throws here.
            xmlDoc.LoadXml(result.Result.payload);
            XmlNodeList tList;

            // GetElementsByTagName matches the qualified name, so only an unprefixed IRDeliveryId
            // counts; the first match wins, and none gives an empty string.
            tList = xmlDoc.GetElementsByTagName("IRDeliveryId");
            if (tList.Count > 0)
            {
                m_IRDeliveryId = tList[0].InnerXml;
            }
            else
            {
                m_IRDeliveryId = "";
            }
            tList = xmlDoc.GetElementsByTagName("DeliveryDataStatus");
            if (tList.Count > 0)
            {
                m_DeliveryDataStatus = tList[0].InnerXml;
            }
            else
            {
                m_DeliveryDataStatus = "";
            }
            WSReply retSOAP;
            retSOAP = result.Result;
            // PostSOAPRequestAsync returns DeliveryErrors as null, so a list is created before
            // anything is added.
            retSOAP.DeliveryErrors = new List<string>();
            retSOAP.returnCode = 99;
            // With no namespace manager, this XPath matches only DeliveryErrors elements in no
            // namespace, and only the first ErrorInfo of each is read; code 100 with message
            // "Invalid" becomes "100 Invalid".
            foreach(XmlNode item in xmlDoc.SelectNodes("descendant::DeliveryErrors"))
            {
                XmlNode node = item.SelectSingleNode("ErrorInfo");
                if (node != null)
                {
                    string errorcode = node["ErrorCode"].InnerText;
                    string errormessage = node["ErrorMessage"].InnerText;
                    retSOAP.DeliveryErrors.Add(errorcode + " " + errormessage);
                }
            }
            foreach (XmlNode item in xmlDoc.SelectNodes("descendant::MessageErrors"))
            {
                XmlNode node = item.SelectSingleNode("ErrorInfo");
                if (node != null)
                {
                    string errorcode = node["ErrorCode"].InnerText;
                    string errormessage = node["ErrorMessage"].InnerText;
                    retSOAP.DeliveryErrors.Add(errorcode + " " + errormessage);
                }
            }
            // SOAP faults are detected as direct children of the Body whose qualified name is
            // "s:Fault", so the reply must use the prefix s for the envelope namespace.
            var xnsm = new XmlNamespaceManager(xmlDoc.NameTable);
            xnsm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");


            foreach (XmlNode item in xmlDoc.SelectNodes("/soap:Envelope/soap:Body/*", xnsm))
            {
                if (item.Name == "s:Fault")
                {
                    string errorcode = item["faultcode"].InnerText;
                    string errormessage = item["faultstring"].InnerText;
                    retSOAP.DeliveryErrors.Add(errorcode + " " + errormessage);
                }
            }
            if (retSOAP.DeliveryErrors.Count == 0)
            {
                retSOAP.returnCode = 0;
            }

            return retSOAP;
        }

        /// <summary>
        /// Skickar en förfrågan om status för en sändning
        /// </summary>
        private static WSReply GetDeliveryDataStatus(string url, string Timestamp, int DeliveryDataType, string DeliveryId, bool ProductionEnvironment, string Owner, string Sender, string Svarsfilnamn, ref string error)
        {
            // The status request is signed with the stored certificate settings inside
            // GetStatusRequestSOAP before it is wrapped.
            var statusSOAP = GetStatusRequestSOAP(Timestamp, DeliveryDataType, DeliveryId, ProductionEnvironment, Owner, Sender);
            
            // Ta bort firststraden igen, tror inte det är nödvändigt,  men...
            foreach (XmlNode node in statusSOAP)
            {
                if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    statusSOAP.RemoveChild(node);
                }
            }

            if (m_DebugLevel >= 9)
            {
                Logga(DeliveryId + "ProductionEnvironment:" + ProductionEnvironment.ToString());
                string filnamn = System.IO.Path.GetTempPath() + "Statusrq_" + TimestampFile() + ".log";
                statusSOAP.Save(filnamn);
            }

            // Skicka SOAP-paketet och vänta vänta
            Task<WSReply> result;
            result = Task.Run(async () =>
            {
                return await PostSOAPRequestAsync(url, statusSOAP, "GetDeliveryDataStatus");
            });

            WSReply statusSvar;
            statusSvar = result.Result;
            // The struct is a copy of the post result, and returnCode is replaced below by the
            // parsed status number.
            statusSvar.returnCode = 99;

            // Nu ska allt läsas i ordning eftersom Skatteverket har nesested data i en nested data i somliga svar.
            XmlDocument reply = new XmlDocument();
            reply.LoadXml(result.Result.payload);

            // Finds the Body by local name in any namespace and takes its first child, which is
            // the status response or a SOAP fault.
            var docblock = reply.SelectNodes("//*[local-name() = 'Body']")[0].FirstChild;

            XmlDocument doc = new XmlDocument();
            // The body element is copied into its own document so that the saved file has that
            // element as its root.
            doc.InnerXml = docblock.OuterXml;

            if (m_DebugLevel >= 9)
            {
                string filnamn = System.IO.Path.GetTempPath() + "Statusrp_" + TimestampFile() + ".log";
                doc.Save(filnamn);
            }
            try
            {
                // Any existing file is overwritten; a failure to save propagates to the caller
                // with its original stack.
                doc.Save(Svarsfilnamn);
            }
            catch (Exception)
            {
                throw;
            }


            XmlNodeList tList;
            // The whole reply is searched for an unprefixed DeliveryDataStatus; when none exists,
            // "0" is used, which makes the error collection below run.
            tList = reply.GetElementsByTagName("DeliveryDataStatus");
            if (tList.Count > 0)
            {
                m_DeliveryDataStatus = tList[0].InnerXml;
            }
            else
            {
                m_DeliveryDataStatus = "0";
            }
            // A reply with DeliveryDataStatus 3 gives returnCode 3; text that is not an integer
            // throws a FormatException here.
            statusSvar.returnCode = Int32.Parse(m_DeliveryDataStatus);

            // Plocka och lagra felmeddelanden om statusSvar.returnCode är ett felnr,
            // eller om det blev ett fel med kommunikationen
            statusSvar.DeliveryErrors = new List<string>();
            // Errors are collected when the status is 0 or above 2, or when the HTTP reply was
            // 500; at status 1 or 2 with any other HTTP code, the list stays empty.
            if (statusSvar.returnCode == 0 || statusSvar.returnCode > 2 || statusSvar.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                foreach (XmlNode item in reply.SelectNodes("descendant::DeliveryErrors"))
                {
                    XmlNode node = item.SelectSingleNode("ErrorInfo");
                    if (node != null)
                    {
                        string errorcode = node["ErrorCode"].InnerText;
                        string errormessage = node["ErrorMessage"].InnerText;
                        statusSvar.DeliveryErrors.Add(errorcode + " " + errormessage);
                    }
                }
                // Status replies report per-item problems under ItemErrors, where report replies
                // use MessageErrors; only the first ErrorInfo of each is read.
                foreach (XmlNode item in reply.SelectNodes("descendant::ItemErrors"))
                {
                    XmlNode node = item.SelectSingleNode("ErrorInfo");
                    if (node != null)
                    {
                        string errorcode = node["ErrorCode"].InnerText;
                        string errormessage = node["ErrorMessage"].InnerText;
                        statusSvar.DeliveryErrors.Add(errorcode + " " + errormessage);
                    }
                }

				var xnsm = new XmlNamespaceManager(reply.NameTable);
				xnsm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");

                foreach (XmlNode item in reply.SelectNodes("/soap:Envelope/soap:Body/*", xnsm))
                {
                    if (item.Name == "s:Fault")
                    {
                        string errorcode = item["faultcode"].InnerText;
                        string errormessage = item["faultstring"].InnerText;
                        statusSvar.DeliveryErrors.Add(errorcode + " " + errormessage);
                    }
                }
            }

            return statusSvar;
        }
        /// <summary>
        /// Skapar ett X509Certifikat från filer eller från en p12-fil
        /// </summary>
        /// <param name="CertType">Typ av certifikat och nyckelfil</param>
        /// <param name="Certificate">Certifikatfil</param>
        /// <param name="Key">Krypteringsnyckel</param>
        /// <returns>Certifikatet</returns>
        public static X509Certificate2 GetCertificateFromNorvotra(int CertType, string Certificate, string Key)
        {
            X509Certificate2 certificate = null;

            string keyText;
            switch (CertType)
            {
                // Type 0 ignores the Certificate and Key arguments and uses m_P12File and
                // m_P12Password, so InitialiseCert must have stored them first; PersistKeySet
                // keeps the imported private key in the key store.
                case 0:
                    // P12 certifikatet läses från p12-filen
                    X509Certificate2Collection certificates = new X509Certificate2Collection();
                    certificates.Import(m_P12File, m_P12Password, X509KeyStorageFlags.PersistKeySet);
                    X509Certificate2Enumerator enumerator = certificates.GetEnumerator();

                    // Writes the first certificate's subject and issuer to the console and returns
                    // it; an empty collection falls through to break and returns null.
                    while (enumerator.MoveNext())
                    {
                        X509Certificate2 x509 = enumerator.Current;

                        // Write the subject and issuer:
                        Console.WriteLine("Subject is: '{0}'", x509.Subject);
                        Console.WriteLine("Issuer is:  '{0}'", x509.Issuer);
                        return (x509);
                    }
                    break;
                // Certificate and Key are file paths whose PEM text is read in full and handed to
                // the OpenSSL-based provider, which builds the certificate with its key.
                case 1:
                    // Certifikatet, x.509, och associerade nyckeln PEM läses från filer
                    keyText = System.IO.File.ReadAllText(Key);
                    ICertificateProvider provider = new CertificateFromFileProvider(System.IO.File.ReadAllText(Certificate), keyText, false, null);
                    certificate = provider.Certificate;

                    break;
                // Unknown types return null, which SignReports turns into an ArgumentException.
                default:
                    break;
            }
            return (certificate);
        }

        /// <summary>
        /// Returns the certificate's RSA private key, or null when the key is not RSA, in which
        /// case ComputeSignature later fails for lack of a signing key.
        /// </summary>
        private static RSA GetRsaForSigning(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            if (!certificate.HasPrivateKey)
            {
                throw new ArgumentException("Certifikatet måste ha en privat nyckel för signering.", nameof(certificate));
            }
            var rsaKey = certificate.GetRSAPrivateKey();

            return rsaKey;
        }

        /// <summary>
        /// The data text is inserted as markup without escaping, so it must not contain characters
        /// such as "&lt;"; an empty string leaves the Echo element empty.
        /// </summary>
        private static string GetSendEchoSOAP(string data)
        {
            string fixa = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header>";

            string mellankropp = "";
            if (data != "")
            {
                mellankropp = $"<Data xmlns=\"\">{data}</Data>";
            }
            string fixa2 = "</s:Header>"
            + "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
            +   "<Echo xmlns=\"http://www.tulorekisteri.fi/2017/1/Echo\">"+mellankropp+"</Echo>"
            + "</s:Body>"
            + "</s:Envelope>";

            return fixa+fixa2;
        }

        /// <summary>
        /// Builds and signs a StatusRequestToIR element with the stored certificate settings, then
        /// places it in a SOAP Body; the party Type 1 and CountryCode FI are fixed, and the id and
        /// codes are inserted without escaping.
        /// </summary>
        private static XmlDocument GetStatusRequestSOAP(string Timestamp, int DeliveryDataType, string DeliveryId, bool ProductionEnvironment, string Owner, string Sender)
        {
            // Lowercase "true" and "false" are built by hand because bool.ToString gives "True"
            // and "False".
            string Environment = "false";
            if (ProductionEnvironment)
            {
                Environment = "true";
            }
            string start = "<stat:StatusRequestToIR xsi:schemaLocation=\"http://www.tulorekisteri.fi/2017/1/StatusRequestToIR StatusRequestToIR.xsd\" " +
    "xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" " +
    "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
    "xmlns:stat=\"http://www.tulorekisteri.fi/2017/1/StatusRequestToIR\">" +
    $"<Timestamp>{Timestamp}</Timestamp>" +
    $"<DeliveryDataType>{DeliveryDataType}</DeliveryDataType>" +
    $"<IRDeliveryId>{DeliveryId}</IRDeliveryId>" +
    $"<ProductionEnvironment>{Environment}</ProductionEnvironment>" +
    "<DeliveryDataOwner>" +
    "<Type>1</Type>" +
    $"<Code>{Owner}</Code>" +
    "<CountryCode>FI</CountryCode>" +
    "</DeliveryDataOwner>" +
    "<DeliveryDataCreator>" +
    "<Type>1</Type>" +
    $"<Code>{Sender}</Code>" +
    "<CountryCode>FI</CountryCode>" +
    "</DeliveryDataCreator>" +
    "<DeliveryDataSender>" +
    "<Type>1</Type>" +
    $"<Code>{Sender}</Code>" +
    "<CountryCode>FI</CountryCode>" +
    "</DeliveryDataSender>" +
"</stat:StatusRequestToIR>";
            XmlDocument xmlDoc = new XmlDocument();
            XmlDocument signedXml = new XmlDocument();
            xmlDoc.LoadXml(start);
            signedXml = SignReports(xmlDoc, m_CertType, m_Certificate, m_Key, SignatureConfiguration.SHA256_RSASHA256_ExclusiveC14N_NoComments);

            // Lägg in i SOAP
            XmlDocument finished = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = finished.CreateXmlDeclaration("1.0", "UTF-8", null);
            // Add the new node to the document.
            XmlElement root = finished.DocumentElement;
            // The document is still empty, so the root is null, and InsertBefore with a null
            // reference appends the declaration as the first node.
            finished.InsertBefore(xmldecl, root);

            var Envelope = finished.CreateElement("s", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            finished.AppendChild(Envelope);
            var Header = finished.CreateElement("s", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
            Envelope.AppendChild(Header);
            var Body = finished.CreateElement("s", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            // The signed element is reparsed from its text into the Body; the string has no
            // declaration, because the request text had none.
            Body.InnerXml = signedXml.InnerXml;
            Envelope.AppendChild(Body);
            return finished;
        }
        /// <summary>
        /// Wraps raw text in a SOAP Body; the text must be a single element without an XML
        /// declaration, because AddSignature signs the Body's first child.
        /// </summary>
        private static string GetSendTestSOAP(string data)
        {
            string fixa = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Header>";
            return fixa
            + "</s:Header>"
            + "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
            + data+"</s:Body>"
            + "</s:Envelope>";
        }
        private static XmlDocument WageReportsRequestToIRSOAP(string data)
        {
            XmlDocument finished = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = finished.CreateXmlDeclaration("1.0", "UTF-8", null);
            // Add the new node to the document.
            XmlElement root = finished.DocumentElement;
            finished.InsertBefore(xmldecl, root);

            var Envelope = finished.CreateElement("s", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            finished.AppendChild(Envelope);
            var Header = finished.CreateElement("s", "Header", "http://schemas.xmlsoap.org/soap/envelope/");
            Envelope.AppendChild(Header);
            var Body = finished.CreateElement("s", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            // Assigning InnerXml parses the report text as children of the Body, so it must be
            // well-formed markup with no XML declaration.
            Body.InnerXml = data;
            Envelope.AppendChild(Body);

            return finished;
        }

        private static async Task<WSReply> PostSOAPRequestAsync(string url, XmlDocument xmlDoc, string action)
        {
            // Posts the document's InnerXml as it stands, so the callers remove the declaration
            // beforehand when they do not want it sent.
            string s = xmlDoc.InnerXml;
            // LPIRLIB_URL, where set, points every request at another scheme, host and port.
            string redirect = Environment.GetEnvironmentVariable("LPIRLIB_URL");
            if (!string.IsNullOrEmpty(redirect))
            {
                // Because the original path starts with "/", it replaces any path in LPIRLIB_URL,
                // and only that URL's scheme, host and port are used, with the original path and
                // query.
                url = new Uri(new Uri(redirect), new Uri(url).PathAndQuery).ToString();
            }
            try
            {
                if (m_DebugLevel >= 9)
                {
                    Logga($"PostSOAPAsync({url})");
                }

				using (var content = new StringContent(s, Encoding.UTF8, "text/xml"))
				{
					using (var request = new HttpRequestMessage(HttpMethod.Post, url))
					{
						//this code will solve the "Expect: 100-Continue" Header issue
						httpClient.DefaultRequestHeaders.ExpectContinue = false;
						WSReply retur;
						retur = new WSReply();
                        // Starts as 99 and becomes 0 only for a 2xx reply; DeliveryErrors is left
                        // null for the callers to fill.
                        retur.returnCode = 99;
                        retur.DeliveryErrors = null;
                        request.Content = content;
						// SOAP 1.1 expects the SOAPAction value in double quotes, so
						// "SendWageReports" is sent with its quotes.
						request.Headers.Add("SOAPAction", "\""+action+"\"");

						// Returns once the headers arrive; the body is read inside the using
						// block, and error statuses do not throw, so fault bodies still reach the
						// caller.
						using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
						{
							s = await response.Content.ReadAsStringAsync();
                            retur.HttpStatusCode = response.StatusCode;
                            retur.HttpStatusMessage = response.ReasonPhrase;
                            if (response.IsSuccessStatusCode)
                            {
                                retur.returnCode = 0;
                            }

                            retur.payload = s;
                            return retur;
						}
					}
				}
			}
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Signs a copy of the first element inside the Body, found by local name in any namespace,
        /// and puts the signed copy in place of the original, so the signature covers that element
        /// only and not the envelope.
        /// </summary>
        private static XmlDocument AddSignature(XmlDocument xmlDoc, int CertType, string CertificateName, string Key, SignatureConfiguration sigConfig)
        {
            XmlNodeList x = xmlDoc.SelectNodes("//*[local-name() = 'Body']");
            XmlNode docblock = x[0];
            XmlNode docelement = docblock.FirstChild;

            // A separate document is needed because the empty reference URI signs a whole
            // document, and that document must be just the Body's element; whitespace is preserved
            // so the signed text stays unchanged.
            var packageToSign = new XmlDocument { PreserveWhitespace = true };
            packageToSign.LoadXml(docelement.OuterXml);

            // signera hela meddelandet, returnerar signaturen
            XmlDocument newdoc = SignReports(packageToSign, CertType, CertificateName, Key, SignatureConfiguration.SHA256_RSASHA256_ExclusiveC14N_NoComments);

            docblock.RemoveChild(docelement);
            XmlNode InsertNode =
                docblock.OwnerDocument.ImportNode(packageToSign.FirstChild, true);
            docblock.AppendChild(InsertNode);
            return newdoc;
        }

        /// <summary>
        /// Reads a report file as raw text, wraps and signs it like SendEcho, and posts it as
        /// SendWageReports to a fixed test-service address.
        /// </summary>
        public static WSReply SendTest(string ReportFile, string ResponseFile, int CertType, string Certificate, string Key)
        {
            string SOAP = GetSendTestSOAP(System.IO.File.ReadAllText(ReportFile));

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(SOAP);

            AddSignature(xmlDoc, CertType, Certificate, Key, SignatureConfiguration.SHA256_RSASHA256_ExclusiveC14N_NoComments);

            if (m_DebugLevel >= 9)
            {
                string filnamn = System.IO.Path.GetTempPath() + "SendTest_" + TimestampFile() + ".log";
                xmlDoc.Save(filnamn);
            }

            return Task.Run(async () =>
            {
                return await PostSOAPRequestAsync("https://ws-testi-2.tulorekisteri.fi/20170526/WageReportService.svc", xmlDoc, "SendWageReports");
            }).Result;
        }

        /// <summary>
        /// Uses one code as both owner and sender with the stored certificate settings, saves the
        /// reply body to Svarsfilnamn and returns only the HTTP reason phrase.
        /// </summary>
        public static string SendStatusTest(string Timestamp, int DeliveryDataType, string DeliveryId, bool ProductionEnvironment, string Code, string Svarsfilnamn)
        {
            string error = "";
            var retur = GetDeliveryDataStatus(Constants.statusServiceURL, Timestamp, DeliveryDataType, DeliveryId, ProductionEnvironment, Code, Code, Svarsfilnamn, ref error);
            return retur.HttpStatusMessage;
        }

        private static string Timestamp()
        {
            // The "o" format gives local time with seven fractional digits and the UTC offset.
            return DateTime.Now.ToString("o");
        }

		private static string TimestampFile()
		{
			// Sixteen digits down to hundredths of a second, so two dumps within the same
			// hundredth share a name and the later one overwrites the file.
			return DateTime.Now.ToString("yyyyMMddHHmmssff");
		}

        private static HttpClient GetClient(X509Certificate2 certificate)
        {
            // Each call creates a new client whose handler presents the certificate for TLS client
            // authentication.
            return new HttpClient(new HttpClientHandler() { ClientCertificates = { certificate } });
        }
        private static void Logga(string message)
        {
			// Both a level of 9 or more and an open writer are required; messages end with "\n"
			// whatever the platform's line ending.
			if (m_DebugLevel >= 9 && m_logWriter != null)
			{
				m_logWriter.Write(TimestampFile() + " " + message +"\n");
			}
		}
        /// <summary>
        /// All state and methods are static, so an instance carries nothing.
        /// </summary>
        public IRWebServices()
        {

        }
    }
}
