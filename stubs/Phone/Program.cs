// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: the phone as a program. It starts the app (--notificacion: as opened from a
// notification), then reads one command a line from standard input until its end or quit.
using System;
using System.Linq;

namespace PhoneStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var phone = Phone.StartApp(args.Contains("--notificacion"));
            phone.WhenEnded = () => { Console.Out.Flush(); Environment.Exit(0); };
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                phone.Run(line);
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
