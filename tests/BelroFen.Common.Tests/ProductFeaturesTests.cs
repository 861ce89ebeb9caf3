/*
 * Checks that ProductFeatures splits a features string into version, expiry date, trial flag and
 * name, and refuses each string shown. The name is matched through a three-character Checksum
 * appended to the string, and RemapInternationalCharToAscii is checked on accented and plain
 * letters.
 */
using System;
using BelroFen.Common.Licencing;
using Xunit;

namespace BelroFen.Common.Tests
{
    // Every features string here is refused (IsValid false): the licence check stays in force.
    public class ProductFeaturesTests
    {
        const string Name = "Jane Doe";

        [Fact]
        public void ParsesTheFields()
        {
            // Version 1, 2012-03-01, not a trial, checksum "XXX" matches no name.
            var features = new ProductFeatures(Name, "123!!abcXXX");
            Assert.Equal(1, features.Version);
            Assert.Equal(new DateTime(2012, 3, 1), features.ExpiryDate);
            Assert.False(features.Trial);
            // A checksum that matches no name leaves Name null.
            Assert.Null(features.Name);
            Assert.False(features.IsValid);
        }

        [Fact]
        public void RefusesEachFault()
        {
            // Appending the real checksum makes the name match, so each case below fails for one
            // other reason only.
            string checksum = ProductFeatures.Checksum(Name);

            var trial = new ProductFeatures(Name, "1F1!\"abc" + checksum);
            Assert.True(trial.Trial);
            Assert.True(trial.TrialExpired);
            Assert.Equal(Name, trial.Name);
            Assert.False(trial.IsValid);

            var newVersion = new ProductFeatures(Name, "3F1!!abc" + checksum);
            Assert.True(newVersion.MaintenanceExpired);
            Assert.False(newVersion.MaintExpiringSoon);
            Assert.False(newVersion.IsValid);

            // The same string as the trial case with a different name sets InvalidName.
            var wrongName = new ProductFeatures("John Doe", "1F1!\"abc" + checksum);
            Assert.True(wrongName.InvalidName);
            Assert.False(wrongName.IsValid);
            // The build is newer than any expiry one hex digit can write.
            Assert.True(wrongName.MaintExpiringSoon);

            // A string too short to parse falls back to trial values: name "Trial", today's date
            // and version 0.
            var tooShort = new ProductFeatures(Name, "1F1");
            Assert.True(tooShort.Trial);
            Assert.Equal("Trial", tooShort.Name);
            Assert.Equal(DateTime.Today, tooShort.ExpiryDate);
            Assert.Equal(0, tooShort.Version);
            Assert.False(tooShort.IsValid);
        }

        [Fact]
        public void ChecksumIgnoresCaseAndIsThreeCharacters()
        {
            Assert.Equal(ProductFeatures.Checksum("jane doe"), ProductFeatures.Checksum("JANE DOE"));
            Assert.Equal(3, ProductFeatures.Checksum("jane doe").Length);
            // A null name gives a fixed checksum instead of throwing.
            Assert.Equal("0  ", ProductFeatures.Checksum(null));
        }

        [Fact]
        public void RemapsInternationalCharacters()
        {
            // Accented letters map to their upper-case ASCII letter, while a plain ASCII letter
            // comes back unchanged, lower case kept.
            Assert.Equal('E', ProductFeatures.RemapInternationalCharToAscii('é'));
            Assert.Equal('L', ProductFeatures.RemapInternationalCharToAscii('ł'));
            Assert.Equal('b', ProductFeatures.RemapInternationalCharToAscii('b'));
        }
    }
}
