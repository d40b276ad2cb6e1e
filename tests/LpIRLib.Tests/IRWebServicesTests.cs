/*
 * Drives LpIRLib's IRWebServices against the fixture's local Incomes Register service, checking
 * the three-digit code that starts each answer and the files written. xUnit builds a new instance
 * for each test, so the constructor resets the debug level, the PEM certificate and the codes
 * every time. The service keeps its deliveries for the whole class. Status tests use the
 * IRDeliveryId that the last accepted send left in m_IRDeliveryId.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using LpIRLib;
using Xunit;

public class IRWebServicesTests : IClassFixture<IncomesRegisterFixture>
{
    private const string Owner = "1234567-8";
    private readonly IncomesRegisterFixture fixture;

    public IRWebServicesTests(IncomesRegisterFixture fixture)
    {
        this.fixture = fixture;
        IRWebServices.SetDebuglevel(0);
        IRWebServices.InitialiseCert(1, fixture.CertificateFile, fixture.KeyFile, "", "");
        IRWebServices.SetCodes(Owner, Owner);
    }

    private string WageReport(string deliveryId = null)
    {
        return fixture.Report("wrtir", "WageReportsRequestToIR", Owner, deliveryId);
    }

    /// <summary>
    /// Mode 0 reads the p12 file with its password and mode 1 reads the two PEM files; both must
    /// yield the fixture's certificate with its private key, and the p12 one must also sign a
    /// report the service accepts.
    /// </summary>
    [Fact]
    public void InitialiseCertTakesTheFirstCertificateOfAP12FileOrPemFiles()
    {
        Assert.Equal(0, IRWebServices.InitialiseCert(0, "p12", "p12", fixture.P12File, "secret"));
        var fromP12 = IRWebServices.GetCertificateFromNorvotra(0, "p12", "p12");
        Assert.Equal(fixture.Thumbprint, fromP12.Thumbprint);
        Assert.True(fromP12.HasPrivateKey);
        Assert.StartsWith("000 OK ", IRWebServices.SendReports(WageReport(), ""));

        Assert.Equal(0, IRWebServices.InitialiseCert(1, fixture.CertificateFile, fixture.KeyFile, "", ""));
        var fromPem = IRWebServices.GetCertificateFromNorvotra(1, fixture.CertificateFile, fixture.KeyFile);
        Assert.Equal(fixture.Thumbprint, fromPem.Thumbprint);
        Assert.True(fromPem.HasPrivateKey);
    }

    [Fact]
    public void SetDebuglevelNineLogsToTheTempFolderAndSavesEachMessage()
    {
        // One second of slack is needed because the log timestamp keeps only hundredths of a
        // second, so it can parse slightly earlier than the DateTime.Now read here.
        DateTime start = DateTime.Now.AddSeconds(-1);
        Assert.Equal(9, IRWebServices.SetDebuglevel(9));
        string log = ((FileStream)IRWebServices.m_logWriter.BaseStream).Name;
        Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(log) + Path.DirectorySeparatorChar);

        IRWebServices.SetCodes("9999999-9", Owner);
        IRWebServices.SendReports(WageReport(), "");
        IRWebServices.SetDebuglevel(0);

        string line = File.ReadLines(log).Last(l => l.Contains("SetCodes Owner: 9999999-9"));
        DateTime logged = DateTime.ParseExact(line.Substring(0, 16), "yyyyMMddHHmmssff", CultureInfo.InvariantCulture);
        Assert.InRange(logged, start, DateTime.Now);
        Assert.Contains(new DirectoryInfo(Path.GetTempPath()).GetFiles("Send_*.log"), f => f.LastWriteTime >= start);
    }

    [Fact]
    public void SetCodesNamesTheOwnerOfStatusRequests()
    {
        IRWebServices.SendReports(WageReport(), "");
        string answerFile = Path.Combine(fixture.Folder, "answer.xml");

        // With another owner, the service knows the IRDeliveryId but not for that owner and
        // answers its error 2, which comes back as 010; with the right owner it does not.
        IRWebServices.SetCodes("7654321-0", Owner);
        Assert.StartsWith("010 ", IRWebServices.QueryStatus(IRWebServices.m_IRDeliveryId, 100, answerFile));
        IRWebServices.SetCodes(Owner, Owner);
        Assert.DoesNotContain("010 ", IRWebServices.QueryStatus(IRWebServices.m_IRDeliveryId, 100, answerFile));
    }

    [Fact]
    public void SendReportsSendsEachKindOfReportToItsService()
    {
        // The benefit report reuses the wrtir prefix; the service matches only the root's local
        // name against the service it was sent to, so the prefix does not decide acceptance.
        foreach (var (prefix, name) in new[] { ("wrtir", "WageReportsRequestToIR"), ("wrtir", "BenefitReportsRequestToIR"), ("psrtir", "PayerSummaryReportsRequestToIR") })
        {
            string answer = IRWebServices.SendReports(fixture.Report(prefix, name), "");
            Assert.Equal("000 OK " + IRWebServices.m_IRDeliveryId, answer);
            Assert.NotEmpty(IRWebServices.m_IRDeliveryId);
        }
    }

    [Fact]
    public void SendReportsAnswersItsErrorCodes()
    {
        string notXml = Path.Combine(fixture.Folder, "notxml.txt");
        File.WriteAllText(notXml, "not xml");
        Assert.StartsWith("001 ", IRWebServices.SendReports(notXml, ""));

        Assert.StartsWith("999 ", IRWebServices.SendReports(fixture.Report("x", "OtherRequestToIR"), ""));

        // A fixed DeliveryId sent twice by the same owner hits the service's duplicate check,
        // error 3, which comes back as 005.
        string report = WageReport("same");
        Assert.StartsWith("000 OK ", IRWebServices.SendReports(report, ""));
        Assert.StartsWith("005 ", IRWebServices.SendReports(report, ""));

        // In mode 0, an empty second argument gives 003 on sending, while p12 there lets the same
        // p12 file sign a report that is accepted.
        IRWebServices.InitialiseCert(0, "", "", fixture.P12File, "secret");
        Assert.StartsWith("003 ", IRWebServices.SendReports(WageReport(), ""));
        IRWebServices.InitialiseCert(0, "p12", "", fixture.P12File, "secret");
        Assert.StartsWith("000 OK ", IRWebServices.SendReports(WageReport(), ""));
    }

    [Fact]
    public void QueryStatusAnswersWaitThenOkAndSavesTheAnswer()
    {
        IRWebServices.SendReports(WageReport(), "");
        string id = IRWebServices.m_IRDeliveryId;
        string answerFile = Path.Combine(fixture.Folder, "status.xml");

        // Right after the send, the service reports status 2 for ProcessingSeconds, giving Wait.
        // After sleeping that long the status is 3, and the saved answer holds the delivery's id
        // and that status.
        Assert.Equal("007 Wait 2 ", IRWebServices.QueryStatus(id, 100, answerFile));
        Thread.Sleep(IncomesRegisterFixture.ProcessingSeconds * 1000);
        Assert.Equal("000 OK ", IRWebServices.QueryStatus(id, 100, answerFile));
        var answer = new XmlDocument();
        answer.Load(answerFile);
        Assert.Equal(id, answer.DocumentElement["IRDeliveryId"].InnerText);
        Assert.Equal("3", answer.DocumentElement["DeliveryDataStatus"].InnerText);

        Assert.StartsWith("010 ", IRWebServices.QueryStatus("unknown", 100, answerFile));
    }

    [Fact]
    public void SendEchoAnswersWithTheDataSent()
    {
        WSReply reply = IRWebServices.SendEcho("", "", 1, fixture.CertificateFile, fixture.KeyFile);
        Assert.Equal(HttpStatusCode.OK, reply.HttpStatusCode);
        // The service echoes Data as an element in no namespace inside a namespaced EchoResponse,
        // so the serialised reply carries xmlns="" on it.
        Assert.Contains("<Data xmlns=\"\">Test</Data>", reply.payload);
    }

    [Fact]
    public void SendTestSendsTheFileAsAWageReport()
    {
        WSReply reply = IRWebServices.SendTest(WageReport(), "", 1, fixture.CertificateFile, fixture.KeyFile);
        Assert.Equal(0, reply.returnCode);
        Assert.Contains("<IRDeliveryId>", reply.payload);
    }

    [Fact]
    public void SendStatusTestSavesTheAnswer()
    {
        string answerFile = Path.Combine(fixture.Folder, "statustest.xml");
        // OK comes back even though the service answered the unknown id with DeliveryErrors, which
        // only the saved file shows.
        Assert.Equal("OK", IRWebServices.SendStatusTest("2026-12-13T12:00:00", 100, "unknown", false, "", answerFile));
        Assert.Contains("<DeliveryErrors>", File.ReadAllText(answerFile));
    }
}
