using System.Globalization;
using System.Linq;
using System.Windows;
using Normeza.Controls.Testing;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Normeza.Controls.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheTimelineWeek()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            var app = new App();
            Driver.Start(app);
            string screen = Driver.Dump();
            Assert.Contains("TextBlock #TextBlockCurrentDate \"28 February - 6 March 2011\"", screen);
        }
    }
}
