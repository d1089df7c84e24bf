/*
 * Checks two shared string helpers: an access code made into a folder name must hold no invalid
 * path characters, must differ from a code with another first character, and must create one real
 * directory; the e-mail check must accept only a well-formed address.
 */
using System.IO;
using System.Linq;
using Common.XamarinForms.Toolkit;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class CommonXamarinFormsTests
    {
        [Theory]
        [InlineData("*ABC123")]
        [InlineData("*SU|X7Q")]
        public void ReplaceInvalidIoCharacters_MakesOneFolderOfAnAccessCode_KeptApartFromOtherPrefixes(string accessCode)
        {
            var name = accessCode.ReplaceInvalidIoCharacters();

            // The Windows set is listed by hand because on Linux the platform's invalid file-name
            // characters are only '/' and the null character.
            Assert.DoesNotContain(name, c => "\\/:*?\"<>|".Contains(c) || Path.GetInvalidFileNameChars().Contains(c));
            // If the leading '*' were simply swapped for '_', this code and its underscore twin
            // would share one folder, so the two names must differ.
            Assert.NotEqual(("_" + accessCode.Substring(1)).ReplaceInvalidIoCharacters(), name);
            var root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(root, name));
                Assert.Equal(name, Path.GetFileName(Assert.Single(Directory.GetDirectories(root))));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void IsValidEmail_AcceptsANormalAddressOnly()
        {
            Assert.True(ExtensionForString.IsValidEmail("jane.doe@example.co.uk"));
            // Each of the four must fail: a domain without a dot, a space inside, a doubled at
            // sign and a trailing space.
            Assert.DoesNotContain(new[] { "jane@example", "jane doe@example.com", "jane@@example.com", "jane@example.com " }, ExtensionForString.IsValidEmail);
        }
    }
}
