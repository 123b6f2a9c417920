// Stand-in replacement of the company's REST server: the command-line entry.
namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
            }
            Servidor.Iniciar(url).WaitForShutdown();
        }
    }
}
