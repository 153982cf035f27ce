// Stand-in for the analysis engine process: AnalyzeEngine -p PORT -m PARENT_PID [--log:...].
// It serves the six engine services on 127.0.0.1:PORT and exits when the parent process is gone.
using System;
using System.Diagnostics;
using System.Threading;
using AnalyzeKit.Proto;
using Grpc.Core;

namespace AnalyzeEngine
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0, parent = 0;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-p") port = int.Parse(args[i + 1]);
                if (args[i] == "-m") parent = int.Parse(args[i + 1]);
            }
            if (port <= 0)
            {
                Console.Error.WriteLine("usage: AnalyzeEngine -p PORT -m PARENT_PID");
                return 2;
            }

            var engine = new Engine();
            var server = new Server
            {
                Services =
                {
                    AnalyzeEngineGreeter.BindService(new EngineGreeter(engine)),
                    AnalyzeMounterGreeter.BindService(new MounterGreeter(engine)),
                    AnalyzeParserGreeter.BindService(new ParserGreeter(engine)),
                    AnalyzeFileSystemGreeter.BindService(new FileSystemGreeter(engine)),
                    AnalyzeResourceGreeter.BindService(new ResourceGreeter(engine)),
                    AnalyzeFuncGreeter.BindService(new FuncGreeter(engine)),
                },
                Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
            };
            server.Start();
            Engine.Log($"listening on 127.0.0.1:{port}, parent {parent}");

            while (parent <= 0 || IsAlive(parent))
            {
                Thread.Sleep(500);
            }

            Engine.Log("parent process is gone, exiting");
            server.KillAsync().Wait(TimeSpan.FromSeconds(5));
            return 0;
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
