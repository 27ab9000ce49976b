/*
 * Checks how DestinationPath parses a comma-separated list, prints it with ports filled in,
 * clones, clears and rejects a bad port. Each test builds a path from a string and asserts on
 * Destinations and Path.
 */
using System;
using Agilent.TMFramework.Lxi.Event;
using Xunit;

namespace Agilent.TMFramework.Lxi.Event.Tests
{
    public class DestinationPathTests
    {
        [Fact]
        public void PathParsesAndPrintsDestinations()
        {
            // The two entries given without a port get 5044, as the assertions below show, so
            // "ALL" prints as "ALL:5044".
            DestinationPath path = new DestinationPath("203.0.113.10, 127.0.0.1:2000, ALL");

            Assert.Equal(3, path.Destinations.Length);
            Assert.Equal("203.0.113.10", path.Destinations[0].Address);
            Assert.Equal(5044, path.Destinations[0].Port);
            Assert.Equal(2000, path.Destinations[1].Port);
            Assert.Equal("203.0.113.10:5044, 127.0.0.1:2000, ALL:5044", path.Path);
            Assert.Equal(path.Path, path.ToString());
        }

        [Fact]
        public void CloneIsIndependentAndClearEmpties()
        {
            DestinationPath path = new DestinationPath("127.0.0.1:2000");
            // The copy is taken before Clear, so its unchanged Path shows that clearing the
            // original does not reach the clone.
            DestinationPath copy = path.Clone();
            path.Clear();

            Assert.Empty(path.Destinations);
            Assert.Equal("", path.Path);
            Assert.Equal("127.0.0.1:2000", copy.Path);
        }

        [Fact]
        public void BadDestinationThrows()
        {
            Assert.Throws<ArgumentException>(() => new DestinationPath("host:x"));
        }
    }
}
