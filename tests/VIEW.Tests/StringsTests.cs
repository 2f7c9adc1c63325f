/*
 * Checks that every text in Strings is filled in, and that the DownloadingFile format puts the
 * given path into its result.
 */
using System.Reflection;
using VIEW.Properties;
using Xunit;

namespace VIEW.Tests
{
    public class StringsTests
    {
        [Fact]
        public void EveryLabelHasATextAndDownloadingFileNamesTheFile()
        {
            // Strings exposes its texts as static non-public properties; the type check skips any
            // property that is not a string.
            foreach (PropertyInfo property in typeof(Strings).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (property.PropertyType == typeof(string))
                    Assert.False(string.IsNullOrWhiteSpace((string)property.GetValue(null)), property.Name);
            }

            // Fails if the DownloadingFile format has no placeholder for the path.
            Assert.Contains("/CD/setup.exe", string.Format(Strings.DownloadingFile, "/CD/setup.exe"));
        }
    }
}
