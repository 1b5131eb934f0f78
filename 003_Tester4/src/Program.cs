/*
 * Writes one fixed status line to standard output and exits, ignoring arguments.
 */
using System;

namespace Tester4
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("200 OK");
        }
    }
}
