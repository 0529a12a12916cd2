// Stand-in for the licence server at licensing.example, which can't be had here. It refuses every
// key with the letter it was started with (t: used too often, u: used on another PC, k: wrong key)
// and prints each request's query; it never activates a key. Usage: LicenceServer PORT [t|u|k]
using System;
using System.Net;
using System.Text;

namespace BeOwner.LicenceServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string refusal = args.Length > 1 ? args[1] : "k";
            if (refusal != "t" && refusal != "u" && refusal != "k")
            {
                Console.Error.WriteLine("usage: LicenceServer PORT [t|u|k]");
                Environment.Exit(2);
            }
            HttpListener listener = new HttpListener();
            // The dialog comes through http_proxy asking for licensing.example: any host is answered.
            listener.Prefixes.Add("http://*:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Licence server stand-in on port " + args[0] + ", refusing with " + refusal);
            byte[] reply = Encoding.ASCII.GetBytes(refusal);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine(context.Request.Url.Query);
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }
    }
}
