// Starts the stand-in Amazon service: AmazonService.exe <port> <secret key>.
using System;
using System.Threading;

namespace AmazonService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AmazonService.exe <port> <secret key>");
                Environment.Exit(2);
            }
            var server = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on {0}", server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
