using System;
using System.IO;
using System.Linq;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.Results.Translation;
using Xunit;

namespace Fenreria.Tests.Results
{
    /// <summary>
    /// A frame's values written to a stream and read back, as the logger and the remote clients
    /// pass them on.
    /// </summary>
    public class ResultValueCollectionSerializerTests
    {
        private static readonly ApertureName Aperture = new ApertureName("Aperture 1");

        private static ResultValueIdentifier Key(string result) => new ResultIdentifier(result).ForAperture(Aperture);

        /// <summary>
        /// Serialize leaves the stream at its end, so it is rewound before reading.
        /// </summary>
        private static ResultValueCollection RoundTrip(ResultValueCollection values)
        {
            using (var stream = new MemoryStream())
            {
                values.Serialize(stream);
                stream.Position = 0;
                return ResultValueCollectionSerializer.Deserialize(stream);
            }
        }

        [Fact]
        public void Every_kind_of_value_comes_back_equal()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var mean = new StatisticValueIdentifier(new ResultIdentifier("centroidX"), ApertureName.Full, new StatisticIdentifier("Mean"));
            var values = new ResultValueCollection
            {
                ResultValue.Create(Key("d4SigmaX"), 123.25),
                ResultValue.Create(Key("d4SigmaY"), null),
                ResultValue.Create(mean, 4.5),
                new StringResultValue(Key("frameInfoComment"), "first"),
                new BooleanResultValue(Key("passed"), true),
                new DateTimeResultValue(Key("frameInfoTimestamp"), time),
                new EnumResultValue<LengthUnits>(Key("units"), LengthUnits.Mils),
            };

            var read = RoundTrip(values);

            Assert.Equal(values.Count, read.Count);
            Assert.True(read.TryGetValue(Key("d4SigmaX"), out NumericResultValue width));
            Assert.Equal(123.25, width.Value);
            Assert.True(read.TryGetValue(Key("d4SigmaY"), out NumericResultValue none));
            // A null numeric value comes back as null, not as an error.
            Assert.Null(none.Value);
            Assert.True(read.TryGetValue(mean, out NumericResultValue meanValue));
            Assert.Equal(4.5, meanValue.Value);
            // Statistic identifiers are gathered into Statistics; plain results add none.
            Assert.Equal(new[] { new StatisticIdentifier("Mean") }, read.Statistics);
            Assert.True(read.TryGetValue(Key("frameInfoComment"), out StringResultValue comment));
            Assert.Equal("first", comment.Value);
            Assert.True(read.TryGetValue(Key("passed"), out BooleanResultValue passed));
            Assert.True(passed.Value);
            Assert.True(read.TryGetValue(Key("frameInfoTimestamp"), out DateTimeResultValue stamp));
            Assert.Equal(time, stamp.Value);
            Assert.True(read.TryGetValue(Key("units"), out EnumResultValue<LengthUnits> units));
            Assert.Equal(LengthUnits.Mils, units.Value);
        }

        [Fact]
        public void An_empty_collection_comes_back_empty_and_a_value_of_unknown_kind_as_an_error()
        {
            Assert.Empty(RoundTrip(new ResultValueCollection()));

            // The writer knows no kind for PointValue, so it writes an error value naming the
            // type.
            var read = RoundTrip(new ResultValueCollection { new PointValue(Key("centroid")) });

            Assert.True(read.TryGetValue(Key("centroid"), out ErrorResultValue error));
            Assert.Equal("Value is not serializable", error.Message);
            Assert.Contains(typeof(PointValue).FullName, error.Details);
        }

        [Fact]
        public void A_value_that_cannot_be_read_is_dropped_and_the_next_value_still_comes_back()
        {
            byte[] one;
            using (var stream = new MemoryStream())
            {
                new ResultValueCollection { ResultValue.Create(Key("d4SigmaX"), 123.25) }.Serialize(stream);
                one = stream.ToArray();
            }
            // Before the one value (its array header 0x91 cut off): a value of a kind this reader
            // does not know, [99, [1, 2]], and a numeric one whose payload is a string, [0, "ab"].
            var bytes = new byte[] { 0x93, 0x92, 99, 0x92, 1, 2, 0x92, 0, 0xa2, (byte)'a', (byte)'b' }.Concat(one.Skip(1)).ToArray();

            var read = ResultValueCollectionSerializer.Deserialize(bytes);

            Assert.True(read.TryGetValue(Key("d4SigmaX"), out NumericResultValue width));
            Assert.Equal(123.25, width.Value);
            // Both bad entries are dropped rather than turned into error values, and reading goes
            // on to the third.
            Assert.Equal(1, read.Count);
        }

        /// <summary>
        /// Carries only an identifier, so no serializable kind matches it.
        /// </summary>
        private sealed class PointValue : IResultValue
        {
            public PointValue(ResultValueIdentifier resultValueIdentifier)
            {
                ResultValueIdentifier = resultValueIdentifier;
            }

            public ResultValueIdentifier ResultValueIdentifier { get; }
        }
    }
}
