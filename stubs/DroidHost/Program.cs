// Stands in for the phone: starts the app as the Android launcher would (MainActivity, see Host.cs), prints the screen
// and reads one command a line from stdin until EOF or quit.
namespace DroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var gateway = "http://127.0.0.1:5080/";
            string gcm = null;
            var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "evlabex-droidhost");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--gateway" && i + 1 < args.Length)
                    gateway = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--gcm" && i + 1 < args.Length)
                    gcm = args[++i];
                else
                {
                    Console.Error.WriteLine("Usage: DroidHost [--gateway URL] [--data DIR] [--gcm JSON]");
                    return 2;
                }
            }

            using (var host = new Host(gateway, data, Console.Out) { Gcm = gcm })
            {
                Console.WriteLine("(data folder " + Path.GetFullPath(data) + ", gateway " + gateway + ")");
                host.Start();
                Console.WriteLine(host.Screen());
                string line;
                while (!host.Closed && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    if (line.Trim() == "quit")
                        break;
                    Console.WriteLine(host.Run(line));
                }
            }
            return 0;
        }
    }
}
