// Stands in for the MyCar web API: runs it alone, e.g. dotnet run --project stubs/MyCarApi -- --urls http://127.0.0.1:5080
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace MyCarApi
{
    static class Program
    {
        static async Task Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            Console.WriteLine(await ApiServer.StartAsync(i < 0 ? 5080 : new Uri(args[i + 1]).Port));
            await ApiServer.App.WaitForShutdownAsync();
        }
    }
}
