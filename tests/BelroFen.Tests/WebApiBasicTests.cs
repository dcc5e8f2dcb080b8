/*
 * Pins down Format.ConvertToSeconds, which turns a duration text of space-separated
 * number-and-unit parts into seconds, and DTOVersionInfo, a major.minor version with compatibility
 * checks and operators. The tests show that parts with no unit are skipped, and that a malformed
 * number turns the whole result into -1. Compatibility allows a minor gap of four either way, with
 * tens carried into the major. The + operator changes the version in place.
 */
using System;
using SellaNor.WebAPI.Basic.Dates;
using SellaNor.WebAPI.Basic.DTOs.InfoRequest;
using Xunit;

namespace BelroFen.Tests
{
    public class WebApiBasicTests
    {
        [Fact]
        public void ConvertToSecondsAddsTheParts()
        {
            // 86400 for one day plus 7200 for two hours gives 93600.
            Assert.Equal(93600, Format.ConvertToSeconds("1d 2h"));
            Assert.Equal(31536000 + 2592000 + 604800 + 86400 + 3600 + 60 + 1, Format.ConvertToSeconds("1Y 1M 1w 1d 1h 1' 1\""));
        }

        [Fact]
        public void ConvertToSecondsSkipsPartsWithNoUnit()
        {
            Assert.Equal(0, Format.ConvertToSeconds(""));
            // Only 3600 and 60 count; the bare 15 and the empty part from the double space add
            // nothing.
            Assert.Equal(3660, Format.ConvertToSeconds("1h  15 1'"));
        }

        [Fact]
        public void ConvertToSecondsOfAPartThatIsNotANumberIsMinusOne()
        {
            Assert.Equal(-1, Format.ConvertToSeconds("1d xh"));
            // A repeated unit letter also makes the whole result -1.
            Assert.Equal(-1, Format.ConvertToSeconds("2hh"));
        }

        [Fact]
        public void IsCompatibleAllowsFourMinorStepsEitherWay()
        {
            Assert.True(DTOVersionInfo.IsCompatible(new DTOVersionInfo(1, 5), new DTOVersionInfo(1, 9)));
            Assert.True(DTOVersionInfo.IsCompatible(new DTOVersionInfo(1, 9), new DTOVersionInfo(1, 5)));
            // Counting minors across the carry, 1.5 to 2.1 is six steps, which is beyond four.
            Assert.False(DTOVersionInfo.IsCompatible(new DTOVersionInfo(1, 5), new DTOVersionInfo(2, 1)));
        }

        [Fact]
        public void IsCompatibleRoundsUpNonProductionVersionsAndCarries()
        {
            var client = new DTOVersionInfo(1, 8);
            // Going from 1.8 to 2.2 is four steps across the carry, so the pair is compatible.
            Assert.True(DTOVersionInfo.IsCompatible(client, new DTOVersionInfo(2, 2)));
            // The check leaves the client version unchanged.
            Assert.Equal("1.8", client.ToString());
            // 1.4 to 2.0 is six steps, so the pair is refused.
            Assert.False(DTOVersionInfo.IsCompatible(new DTOVersionInfo(1, 4), new DTOVersionInfo(2, 0)));
        }

        [Fact]
        public void IsCompatibleRefusesOtherVersionTypes()
        {
            // Only the version type differs from the server here, yet the numbers alone do not
            // make the pair compatible.
            var client = new DTOVersionInfo(1, 5) { versionType = (VersionType)0 };
            Assert.False(DTOVersionInfo.IsCompatible(client, new DTOVersionInfo(1, 5)));
        }

        [Fact]
        public void ComparisonOperatorsOrderByMajorThenMinor()
        {
            Assert.True(new DTOVersionInfo(1, 9) < new DTOVersionInfo(2, 1));
            Assert.True(new DTOVersionInfo(2, 3) > new DTOVersionInfo(2, 1));
            Assert.True(new DTOVersionInfo(2, 1) >= new DTOVersionInfo(2, 1));
            Assert.True(new DTOVersionInfo(2, 1) <= new DTOVersionInfo(2, 3));
            Assert.True(new DTOVersionInfo(2, 1) != new DTOVersionInfo(2, 3));
        }

        [Fact]
        public void OperatorsWithNull()
        {
            DTOVersionInfo none = null;
            var v = new DTOVersionInfo(1, 5);
            Assert.True(none == null);
            Assert.False(v == none);
            Assert.True(v != none);
            Assert.False(v < none);
            Assert.False(v > none);
            // Comparisons with null just return a result, but + on a null version throws.
            Assert.Throws<NullReferenceException>(() => none + 1);
        }

        [Fact]
        public void PlusCarriesTensIntoMajorInPlace()
        {
            var v = new DTOVersionInfo(1, 8);
            // + returns the same object, and minor 8 plus 4 gives 12, which carries to 2.2.
            Assert.Same(v, v + 4);
            Assert.Equal("2.2", v.ToString());
        }
    }
}
