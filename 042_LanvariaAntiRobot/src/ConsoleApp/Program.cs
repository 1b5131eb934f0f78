using System;

namespace Lanvaria.AntiRobot.ConsoleApp
{
    /// <summary>
    /// Console host of the anti-robot service: starts it, and stops it on Enter.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            AntiRobotService service = new AntiRobotService();
            service.Start();

            Console.WriteLine("Service started.\nPress <Enter> to stop the service.");
            // Without a console (stdin at its end) it runs until it is stopped.
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);

            service.Stop();
            // The libraries' timer and log threads are foreground threads; the process ends here.
            Environment.Exit(0);
        }
    }
}
