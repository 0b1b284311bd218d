using System;
using System.Threading;

using ToolControlHardware.LockBoardPi.Mediator;

namespace ToolControlHardware.LockBoardPi
{
    /// <summary>
    /// The lock board program: creates the platform mediator, initializes it and keeps it answering
    /// the PC. Options: -noboard (no board present: stand-in chips, cameras, Ethernet switch and
    /// illumination bypassed), -address A and -port N (where to listen, default 0.0.0.0:50000).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var mediator = Start(args);
            if (mediator == null)
            {
                Console.Error.WriteLine("usage: LockBoardPi.exe [-noboard] [-address A] [-port N]");
                return 1;
            }

            mediator.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(mediator.CommunicationsLog))
                {
                    Console.WriteLine(mediator.CommunicationsLog.Split(new[] { Environment.NewLine }, StringSplitOptions.None)[0]);
                }
            };

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Creates and starts the mediator from the command line; null for a bad command line.
        /// </summary>
        public static PiMediator Start(string[] args)
        {
            var isBoardPresent = true;
            var address = "0.0.0.0";
            var port = 50000;

            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-noboard":
                        isBoardPresent = false;
                        break;
                    case "-address" when i + 1 < args.Length:
                        address = args[++i];
                        break;
                    case "-port" when i + 1 < args.Length && int.TryParse(args[i + 1], out port):
                        i++;
                        break;
                    default:
                        return null;
                }
            }

            var mediator = new PiMediator(isBoardPresent, address, port);
            mediator.Start();
            return mediator;
        }
    }
}
