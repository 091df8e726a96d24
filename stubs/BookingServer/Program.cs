// Stand-in for the booking web service that BelteVia's MainPage talks to, which is not part of
// this project. GET /seats answers the seat list, seeded from seats.json and kept in memory only;
// POST /booking adds the picks that SubmitBooking sends. Every other path is a file of the served
// folder (the client's build output), so the host page, the XAP and the service share one origin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace BookingServer
{
    // The members of the client's SeatBooking that make a booking. The client's Selected is its
    // own pick state, so it is not kept and other users' seats come back unselected.
    public class SeatBooking
    {
        public string SeatCode { get; set; }
        public string Building { get; set; }
        public int Floor { get; set; }
        public string Coordinate { get; set; }
        public string Begin { get; set; }
        public string End { get; set; }
        public string Employee { get; set; }
    }

    public static class Program
    {
        private static readonly Dictionary<string, string> _contentTypes = new Dictionary<string, string>
        {
            { ".html", "text/html" },
            { ".xap", "application/x-silverlight-app" },
            { ".png", "image/png" }
        };

        private static List<SeatBooking> _seats;
        private static string _root;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: BookingServer <folder to serve> [prefix, default http://localhost:8080/]");
                return 2;
            }
            _root = Path.GetFullPath(args[0]);
            string prefix = args.Length > 1 ? args[1] : "http://localhost:8080/";
            _seats = JsonSerializer.Deserialize<List<SeatBooking>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seats.json")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on {0}, serving {1}", prefix, _root);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                if (path == "/seats" && context.Request.HttpMethod == "GET")
                    SendSeats(context.Response);
                else if (path == "/booking" && context.Request.HttpMethod == "POST")
                    SaveBookings(context.Request, context.Response);
                else
                    SendFile(path, context.Response);
            }
        }

        private static void SendSeats(HttpListenerResponse response)
        {
            // After a submission the page reloads and must fetch the list anew.
            response.AddHeader("Cache-Control", "no-cache, no-store");
            response.AddHeader("Pragma", "no-cache");
            response.AddHeader("Expires", "-1");
            Send(response, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(_seats));
        }

        private static void SaveBookings(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            // BeginSubmit writes "newbooking=<json>", the JSON URL-encoded.
            int equals = body.IndexOf('=');
            if (equals < 0)
            {
                SendText(response, 400, "The body is not newbooking=<json>.");
                return;
            }
            List<SeatBooking> bookings;
            try
            {
                bookings = JsonSerializer.Deserialize<List<SeatBooking>>(WebUtility.UrlDecode(body.Substring(equals + 1)));
            }
            catch (JsonException e)
            {
                SendText(response, 400, "The bookings cannot be read: " + e.Message);
                return;
            }
            if (bookings == null || bookings.Contains(null))
            {
                SendText(response, 400, "The body holds no list of bookings.");
                return;
            }
            _seats.AddRange(bookings);
            SendText(response, 200, String.Format("{0} bookings saved.", bookings.Count));
        }

        private static void SendFile(string path, HttpListenerResponse response)
        {
            string name = path == "/" ? "BelteViaTestPage.html" : Uri.UnescapeDataString(path.TrimStart('/'));
            string file = Path.Combine(_root, name);
            if (!File.Exists(file))
            {
                SendText(response, 404, "No file " + path);
                return;
            }
            string contentType;
            if (!_contentTypes.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out contentType))
                contentType = "application/octet-stream";
            Send(response, 200, contentType, File.ReadAllBytes(file));
        }

        private static void SendText(HttpListenerResponse response, int status, string text)
        {
            Send(response, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
