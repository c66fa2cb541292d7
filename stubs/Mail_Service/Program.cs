// Stand-in for the company's mail web service: answers the SOAP 1.1 call MailSendReplyTo on the
// address given as the first argument, and delivers each mail with SmtpClient as an .eml file into
// the pickup folder given as the second. It answers "SENT", or the error's message when delivery fails.
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Xml.Linq;

namespace Mail_Service
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        static void Main(string[] args)
        {
            string pickup = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(pickup);
            var listener = new HttpListener();
            listener.Prefixes.Add(new Uri(args[0]).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("Mail_Service: " + args[0] + " -> " + pickup);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Element(Tempuri + "MailSendReplyTo");
                string result = Send(pickup, name => (string)call.Element(Tempuri + name) ?? "");
                Console.WriteLine(DateTime.Now + " " + (string)call.Element(Tempuri + "subject") + ": " + result);
                var answer = new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                    new XElement(Tempuri + "MailSendReplyToResponse", new XElement(Tempuri + "MailSendReplyToResult", result)))));
                context.Response.ContentType = "text/xml; charset=utf-8";
                using (var writer = new StreamWriter(context.Response.OutputStream))
                    answer.Save(writer);
            }
        }

        static string Send(string pickup, Func<string, string> arg)
        {
            try
            {
                using (var message = new MailMessage { From = new MailAddress(arg("from")), Subject = arg("subject"), Body = arg("body"), IsBodyHtml = true })
                {
                    message.ReplyToList.Add(arg("replyTo"));
                    foreach (var list in new[] { Tuple.Create(message.To, "to"), Tuple.Create(message.CC, "cc"), Tuple.Create(message.Bcc, "bcc") })
                        if (arg(list.Item2) != "")
                            list.Item1.Add(arg(list.Item2));
                    // Mono's pickup writer leaves out Bcc and Reply-To, so the file names them in headers of their own.
                    if (arg("bcc") != "")
                        message.Headers.Add("Bcc", arg("bcc"));
                    message.Headers.Add("Reply-To", arg("replyTo"));
                    new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup }.Send(message);
                }
                return "SENT";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
