/*
 * Checks that DownloadProgressItem raises PropertyChanged once per real change, under the
 * property's own name.
 */
using System.Collections.Generic;
using Xunit;

namespace VIEW.Tests
{
    public class DownloadProgressItemTests
    {
        [Fact]
        public void ChangesAreReportedOnceUnderTheBoundName()
        {
            var item = new DownloadProgressItem();
            var changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            item.FileName = "Downloading /HASP/driver.exe";
            item.Progress = 40;
            // Setting the same value again must raise nothing, so Progress appears only once in
            // the list.
            item.Progress = 40;

            Assert.Equal(new[] { "FileName", "Progress" }, changed);
        }
    }
}
