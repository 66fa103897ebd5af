/*
 * Hosts Service1 as a web service at the configured ServiceAddress, then blocks the main thread
 * forever so the process and the host stay up until killed.
 */
using System;
using System.Configuration;
using System.ServiceModel.Web;
using System.Threading;

namespace BribeNia
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string address = ConfigurationManager.AppSettings["ServiceAddress"];
            WebServiceHost host = new WebServiceHost(typeof(Service1), new Uri(address));
            host.Open();
            Console.WriteLine("BribeNia listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
