/*
 * Sets up one shared environment for the LpIRLib tests: a throwaway certificate, the local service
 * as a child dotnet process, and the report files the tests send. The assembly attribute runs
 * tests one at a time, since they share static IRWebServices state, the LPIRLIB_URL variable and
 * the service's deliveries. Dispose undoes the setup in reverse order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the Incomes Register stand-in on a free loopback port, points LPIRLIB_URL at it and makes
/// a certificate as a p12 file and as PEM files.
/// </summary>
public sealed class IncomesRegisterFixture : IDisposable
{
    /// <summary>
    /// This value is passed to the service as its processing seconds and is also how long the
    /// status test sleeps, so the two stay in step.
    /// </summary>
    public const int ProcessingSeconds = 3;

    private readonly Process service;

    public string Folder { get; } = Directory.CreateTempSubdirectory("LpIRLibTests").FullName;
    public string P12File => Path.Combine(Folder, "cert.p12");
    public string CertificateFile => Path.Combine(Folder, "cert.pem");
    public string KeyFile => Path.Combine(Folder, "key.pem");
    public string Thumbprint { get; }

    public IncomesRegisterFixture()
    {
        using (RSA key = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=LpIRLib test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The certificate is valid from a day ago to a day from now, so small clock
            // differences cannot make it not yet valid.
            using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            {
                Thumbprint = certificate.Thumbprint;
                File.WriteAllBytes(P12File, certificate.Export(X509ContentType.Pfx, "secret"));
                File.WriteAllText(CertificateFile, certificate.ExportCertificatePem());
                File.WriteAllText(KeyFile, key.ExportPkcs8PrivateKeyPem());
            }
        }

        // Port 0 lets the system pick a free loopback port; the listener is stopped again so the
        // service can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string url = $"http://127.0.0.1:{port}/";
        service = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "IncomesRegister.dll"), url, ProcessingSeconds.ToString() },
            RedirectStandardOutput = true,
        });
        // This blocks until the service prints its first line, so no test sends before the
        // listener is up.
        Assert.StartsWith("Listening", service.StandardOutput.ReadLine());
        Environment.SetEnvironmentVariable("LPIRLIB_URL", url);
    }

    /// <summary>
    /// Writes a report file whose root is prefix:name, for a new DeliveryId of the owner.
    /// </summary>
    public string Report(string prefix, string name, string owner = "1234567-8", string deliveryId = null)
    {
        string file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".xml");
        // Without a deliveryId, each file gets a new Guid, so the service never sees it as a
        // duplicate; passing the same id twice is how a duplicate is made.
        File.WriteAllText(file, $"<{prefix}:{name} xmlns:{prefix}=\"http://www.tulorekisteri.fi/2017/1/{name}\"><DeliveryData>"
            + $"<DeliveryId>{deliveryId ?? Guid.NewGuid().ToString("N")}</DeliveryId>"
            + $"<DeliveryDataOwner><Type>1</Type><Code>{owner}</Code></DeliveryDataOwner></DeliveryData></{prefix}:{name}>");
        return file;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("LPIRLIB_URL", null);
        service.Kill();
        service.Dispose();
        Directory.Delete(Folder, true);
    }
}
