// Заглушка веб-сервиса оператора: запуск сервера OperatorServer на адресе из командной строки.
using System;
using System.Threading;

namespace CheckReportClient.OperatorStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";
            using (var server = new OperatorServer(prefix))
            {
                server.Start();
                Console.WriteLine("Заглушка веб-сервиса оператора слушает " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
