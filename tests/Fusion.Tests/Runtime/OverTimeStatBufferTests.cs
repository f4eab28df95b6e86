/*
 * Drives OverTimeStatBuffer on the real clock. NextFrame moves the buffer's locked time forward
 * before each sample, so samples land in separate frames. The tests then check the statistics, how
 * samples within one frame merge, the ring's capacity, and the time and count windows.
 */
using System.Threading;
using Fusion;
using Xunit;
using Assert = Xunit.Assert;

namespace FusionTests.Runtime
{
    public class OverTimeStatBufferTests
    {
        // The runtime's frame loop locks the time once per frame before adding samples.
        private static void NextFrame()
        {
            // Spins until the clock reads a new value, so UpdateTime never locks the same time
            // twice and no two frames share a timestamp.
            double t = OverTimeStatBuffer.GetTime();
            while (OverTimeStatBuffer.GetTime() == t) { }
            OverTimeStatBuffer.UpdateTime();
        }

        [Fact]
        public void Samples_added_over_time_give_average_deviation_min_and_max()
        {
            var buffer = default(OverTimeStatBuffer);
            foreach (var v in new[] { 1.0, 2.0, 3.0 }) { NextFrame(); buffer.Add(v); }

            Assert.Equal(3, buffer.Length);
            Assert.Equal(2.0, buffer.CalculateAverage());
            // 1.0 is the sample deviation: the squared gaps 1 + 0 + 1 = 2, divided by n − 1 = 2,
            // give 1.
            Assert.Equal(1.0, buffer.CalculateStandardDeviation());
            Assert.Equal(1.0, buffer.CalculateMin());
            Assert.Equal(3.0, buffer.CalculateMax());
            Assert.True(buffer.GetTimeSpan() > 0);
        }

        [Fact]
        public void Samples_of_one_frame_merge_and_the_ring_drops_the_oldest_past_capacity()
        {
            var buffer = default(OverTimeStatBuffer);
            NextFrame();
            buffer.Add(2); buffer.Add(3);
            Assert.Equal(1, buffer.Length);
            Assert.Equal(5.0, buffer[0].Value);

            // One merged sample plus 69 more make 70. The ring keeps the last 64, dropping the
            // merged 5 and the values 1 to 5, so index 0 holds 6 and index 63 holds 69.
            for (int i = 1; i < 70; i++) { NextFrame(); buffer.Add(i); }
            Assert.Equal(OverTimeStatBuffer.CAPACITY, buffer.Length);
            Assert.Equal(6.0, buffer[0].Value);
            Assert.Equal(69.0, buffer[63].Value);
            Assert.Equal(65.0 + 66 + 67 + 68 + 69, buffer.GetStatsForLastSamples(5).Value.CalculateSum());
        }

        [Fact]
        public void Stats_for_the_last_seconds_and_samples_keep_the_window_and_are_null_when_empty()
        {
            var buffer = default(OverTimeStatBuffer);
            NextFrame(); buffer.Add(1);
            NextFrame(); buffer.Add(2);
            // The 600 ms gap puts 1 and 2 outside a 0.4 s window, while 10 and 20 stay inside it.
            Thread.Sleep(600);
            NextFrame(); buffer.Add(10);
            NextFrame(); buffer.Add(20);

            var recent = buffer.GetStatsForLastSeconds(0.4).Value;
            Assert.Equal(2, recent.Length);
            Assert.Equal(15.0, recent.CalculateAverage());
            Assert.Equal(4, buffer.GetStatsForLastSeconds(60).Value.Length);
            // Asking for more samples than exist returns all four, not null.
            Assert.Equal(4, buffer.GetStatsForLastSamples(10).Value.Length);

            Assert.Null(buffer.GetStatsForLastSamples(0));
            Assert.Null(default(OverTimeStatBuffer).GetStatsForLastSeconds(60));
            // No frame follows, yet the wait alone ages 10 and 20 out of the 0.4 s window.
            Thread.Sleep(500);
            Assert.Null(buffer.GetStatsForLastSeconds(0.4));
        }
    }
}
