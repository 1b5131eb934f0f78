using System;
using galriTra.Controls;
using Xunit;

namespace Client.Tests
{
	public class lanvariaTimerProgressBarTests
	{
		[Fact]
		public void ZeroMillisecondsIsRefused()
		{
			var bar = new lanvariaTimerProgressBar();
			Assert.Throws<ArgumentException>(() => bar.Milliseconds = 0);
			Assert.Equal(5000, bar.Milliseconds);
			bar.Milliseconds = 3000;
			Assert.Equal(3000, bar.Milliseconds);
		}
	}
}
