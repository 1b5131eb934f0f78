using System;
using System.IO;
using Xunit;

namespace Starters.Tests
{
    public class TesterTests
    {
        [Fact]
        public void TesterPrintsOk()
        {
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try { System.Reflection.Assembly.Load("lanvaria.TesterFW4").GetType("Tester4.Program").GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetOut(old); }
            Assert.Equal("200 OK", output.ToString().Trim());
        }
    }
}
