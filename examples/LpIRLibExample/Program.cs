// Sends a wage report with LpIRLib and asks for its status, printing each answer.
// Usage: dotnet run --project examples/LpIRLibExample -- <certificate.pem> <key.pem> <report.xml>
using System;
using System.IO;
using LpIRLib;

namespace LpIRLibExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IRWebServices.InitialiseCert(1, args[0], args[1], "", "");
            // The owner and sender codes of the status request: the report's DeliveryDataOwner Code.
            IRWebServices.SetCodes("1234567-8", "1234567-8");

            string sent = IRWebServices.SendReports(args[2], "");
            Console.WriteLine(sent);
            if (sent.StartsWith("000"))
            {
                string answerFile = Path.Combine(Path.GetTempPath(), "StatusAnswer.xml");
                Console.WriteLine(IRWebServices.QueryStatus(IRWebServices.m_IRDeliveryId, 100, answerFile));
            }
        }
    }
}
