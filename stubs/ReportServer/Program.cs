// Stand-in for the reporting server: a small working replacement that serves just the routes of
// its REST API that TelveTia's ObsalinApi calls, under api/Report/{format}/, and keeps the reports
// in memory until it stops. JSON in and out as System.Net.Http.Formatting writes and reads it.
// The client's Basic sign-in header is taken as it comes: sign-in is not rebuilt.
// Usage: mono ReportServer.exe [prefix], by default http://localhost:5000/
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using SyvoLor;

namespace ReportServer
{
    class Program
    {
        private static readonly List<Report> reports = new List<Report>();
        // Computers are known from their first accepted report until DELETE {sn} removes them.
        private static readonly HashSet<string> computers = new HashSet<string>();

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:5000/");
            listener.Start();
            Console.WriteLine("ReportServer listening on " + listener.Prefixes.First());
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, ex.Message);
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] route = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (route.Length < 3 || route[0] != "api" || route[1] != "Report")
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            string[] args = route.Skip(3).ToArray();
            Report rpt;
            switch (request.HttpMethod + " " + args.Length)
            {
                case "POST 0":
                    rpt = ReadReport(request);
                    if (rpt == null || !Report.isValidReportVerifier(rpt))
                    {
                        response.StatusCode = (int)HttpStatusCode.BadRequest;
                        return;
                    }
                    reports.Add(rpt);
                    computers.Add(rpt.ComputerSn);
                    response.StatusCode = (int)HttpStatusCode.Created;
                    response.ContentLength64 = 0;
                    return;
                case "PUT 0":
                    rpt = ReadReport(request);
                    int index = reports.FindIndex(r => r.ComputerSn == rpt.ComputerSn && r.ReportVerifier == rpt.ReportVerifier);
                    if (index >= 0) reports[index] = rpt;
                    Write(response, index >= 0);
                    return;
                case "DELETE 1":
                    bool removed = reports.RemoveAll(r => r.ComputerSn == args[0]) > 0;
                    Write(response, computers.Remove(args[0]) || removed);
                    return;
                case "DELETE 2":
                    Write(response, reports.RemoveAll(r => r.ComputerSn == args[0] && r.ReportVerifier == args[1]) > 0);
                    return;
            }
            if (request.HttpMethod != "GET")
                response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
            else if (args.Length == 2 && args[0] == "ReportCount" && args[1] == "all")
                Write(response, reports.Count);
            else if (args.Length == 1 && args[0] == "ComputerCount")
                Write(response, computers.Count);
            else if (args.Length == 3 && args[0] == "ReportCount")
                Write(response, FromLastHours(args[2]).Count(r => r.ComputerSn == args[1]));
            else if (args.Length == 1 && args[0] == "ComputerList")
                Write(response, reports.GroupBy(r => r.ComputerSn).Select(g => g.OrderBy(Time).Last()).ToList());
            else if (args.Length == 1 && args[0] == "ComputerList_InitialReport")
                Write(response, reports.GroupBy(r => r.ComputerSn).Select(g => g.OrderBy(Time).First()).ToList());
            else if (args.Length == 1)
                Write(response, FromLastHours(args[0]).ToList());
            else if (args.Length == 2)
                Write(response, FromLastHours(args[1]).Where(r => r.ComputerSn == args[0]).ToList());
            else
                response.StatusCode = (int)HttpStatusCode.NotFound;
        }

        private static DateTime Time(Report rpt)
        {
            return DateTime.ParseExact(rpt.Timestamp, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        private static IEnumerable<Report> FromLastHours(string hours)
        {
            DateTime since = DateTime.Now.AddHours(-int.Parse(hours, CultureInfo.InvariantCulture));
            return reports.Where(r => Time(r) >= since);
        }

        private static Report ReadReport(HttpListenerRequest request)
        {
            HttpContent content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType ?? "application/json");
            return content.ReadAsAsync<Report>().Result;
        }

        private static void Write<T>(HttpListenerResponse response, T value)
        {
            HttpContent content = new ObjectContent<T>(value, new JsonMediaTypeFormatter());
            byte[] body = content.ReadAsByteArrayAsync().Result;
            response.ContentType = content.Headers.ContentType.ToString();
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
