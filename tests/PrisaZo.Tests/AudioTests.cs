/*
 * Tests the audio capture with real sound and the FFT and beat detector with made-up data. The
 * capture test plays generated tones, clicks and silence into the audio input and checks the
 * spectrum peak, volume, samples and beat spacing. It also checks that restarting capture leaves
 * one recording stream. The other two tests drive FftComp and BeatProcessor directly with
 * synthetic segments. A segment of 1024 samples at 44100 Hz lasts about 0.02322 s and gives FFT
 * bins about 43.07 Hz wide.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PrisaZo.Audio;
using Xunit;

namespace PrisaZo.Tests
{
    public class AudioTests : ProgramTest
    {
        private const int SEGMENT = 1024;
        private const float RATE = 44100f;
        /// <summary>
        /// Frame counter kept across calls to Capture, so frame numbers keep rising through the
        /// whole test, as they do in a running render loop.
        /// </summary>
        private int mFrame;

        /// <summary>
        /// Feeds the capture as the render loop does, one UpdateBuffer a frame at about 60 frames a
        /// second, and gives the times in seconds of the frames on which a beat was found.
        /// </summary>
        private List<double> Capture(OpenAlCapture iAudio, double iSeconds)
        {
            List<double> lBeats = new List<double>();
            Stopwatch lClock = Stopwatch.StartNew();
            while (lClock.Elapsed.TotalSeconds < iSeconds)
            {
                // A sleep of 16 ms per frame gives the roughly 60 frames a second the summary
                // names; the true rate varies with the scheduler, so beat times are read from the
                // stopwatch, not from frame counts.
                Thread.Sleep(16);
                mFrame++;
                iAudio.UpdateBuffer(mFrame);
                if (iAudio.BeatProcessor.IsNewBeat(mFrame))
                    lBeats.Add(lClock.Elapsed.TotalSeconds);
            }
            return lBeats;
        }

        [Fact]
        public void CapturedToneClicksAndSilenceGiveTheirSpectrumVolumeAndBeats()
        {
            OpenAlCapture lAudio = OpenAlCapture.Singleton;

            Helpers.Shell("play_audio_input '" + Helpers.MakeSound("tone", "sine=frequency=1000:sample_rate=44100:duration=4,volume=4") + "'");
            // 1.5 s is enough for the 4 s tone to fill the buffer before the spectrum is read.
            Capture(lAudio, 1.5);
            float[] lFft = lAudio.Fft;
            int lPeak = Array.IndexOf(lFft, lFft.Max());
            // 1000 Hz falls in bin 1000 × 1024 / 44100 ≈ 23.22, which rounds to bin 23.
            Assert.Equal((int)Math.Round(1000 * SEGMENT / RATE), lPeak);
            Assert.True(lAudio.BufferVolume > 5, "volume " + lAudio.BufferVolume);
            // At least one of the last SEGMENT samples from AudioLatestUpdateIndex must exceed
            // 10000 in magnitude, so loud raw samples reach the indexer and not only the spectrum.
            Assert.Contains(Enumerable.Range(lAudio.AudioLatestUpdateIndex, SEGMENT), i => Math.Abs((int)lAudio[i]) > 10000);

            // A noise burst decays with exp(-10·(t mod 0.5)), so it restarts every 0.5 s: 20
            // clicks over 10 s, for an expected beat spacing of 0.5 s.
            Helpers.Shell("play_audio_input '" + Helpers.MakeSound("clicks", "aevalsrc=0.9*(random(0)*2-1)*exp(-10*mod(t\\,0.5)):s=44100:d=10") + "'");
            // Beats in the first 3 s are dropped while the detector settles. The remaining 6 s
            // should hold about 12 beats; at least 8 are required.
            List<double> lBeats = Capture(lAudio, 9).Where(t => t > 3).ToList();
            Assert.True(lBeats.Count >= 8, "beats " + lBeats.Count);
            double[] lSpacings = lBeats.Zip(lBeats.Skip(1), (a, b) => b - a).OrderBy(d => d).ToArray();
            // The middle of the sorted spacings is used, so a missed or extra beat does not move
            // the result out of 0.45–0.55 s.
            Assert.InRange(lSpacings[lSpacings.Length / 2], 0.45, 0.55);

            Helpers.Shell("play_audio_input '" + Helpers.MakeSound("silence", "anullsrc=r=44100:cl=mono:d=5") + "'");
            // The first 1.5 s of silence are captured and thrown away so the clicks' history can
            // drain; only the following 2 s must give no beat.
            Capture(lAudio, 1.5);
            Assert.Empty(Capture(lAudio, 2));
            Assert.True(lAudio.BufferVolume < 5, "volume " + lAudio.BufferVolume);

            // Starting again, as on a change of device, leaves the sound server one recording stream.
            lAudio.StartCapture(OpenAlCapture.getDefaultDevice());
            // Shell throws when the test command exits non-zero, so a count other than one
            // recording stream fails the test.
            Helpers.Shell("[ $(pactl list short source-outputs | wc -l) -eq 1 ]");
        }

        [Fact]
        public void FftPutsASineInItsBinAtItsAmplitude()
        {
            FftComp lFft = new FftComp(SEGMENT);
            short[] lSamples = new short[SEGMENT];
            for (int i = 0; i < SEGMENT; i++)
                lSamples[i] = (short)(1000 + 8000 * Math.Sin(2 * Math.PI * 40 * i / SEGMENT));
            float[] lSpectrum = new float[SEGMENT / 2];

            lFft.ComputeFft(lSamples, 0, lSpectrum);

            Assert.InRange(lSpectrum[40], 7900, 8100);
            Assert.InRange(lSpectrum[0], 990, 1010);
            // Every other bin must stay under 50, so no energy may leak out of bin 40.
            Assert.True(lSpectrum.Where((v, i) => i != 0 && i != 40).All(v => v < 50));
        }

        /// <summary>
        /// Onsets every iPeriod segments, as the FFT of a segment with or without a click.
        /// </summary>
        private static List<int> FeedBeats(BeatProcessor iBeats, ref int ioSegment, int iCount, double iPeriod, float iVolume)
        {
            List<int> lBeats = new List<int>();
            float[] lQuiet = new float[SEGMENT / 2];
            float[] lClick = Enumerable.Repeat(500f, SEGMENT / 2).ToArray();
            // lNext is a double that moves forward by the fractional period. With iPeriod ≈ 19.88,
            // onsets fall on segments 1, 21 (≥ 20.88) and 41 (≥ 40.76), so the average spacing
            // keeps the exact tempo.
            double lNext = ioSegment;
            for (int i = 0; i < iCount; i++, ioSegment++)
            {
                bool lOnset = ioSegment >= lNext;
                if (lOnset)
                    lNext += iPeriod;
                iBeats.ComputeBeatValue(lOnset ? lClick : lQuiet, iVolume, ioSegment);
                if (iBeats.IsNewBeat(ioSegment))
                    lBeats.Add(ioSegment);
            }
            return lBeats;
        }

        [Fact]
        public void BeatsFollowTheTempoAcrossAChangeAndStopBelowTheMinimumVolume()
        {
            BeatProcessor lBeats = new BeatProcessor(SEGMENT, SEGMENT / RATE);
            // Segment 0 is used by the single loud frame below, so the fed segments start at 1.
            int lSegment = 1;
            // Both tempos lie where the combs cannot take their double (over 190 BPM).
            double lAt130 = 60 / (130 * SEGMENT / RATE);
            double lAt100 = 60 / (100 * SEGMENT / RATE);

            // A loud frame before any onset: no comb matches the history yet, so there is no beat.
            lBeats.ComputeBeatValue(new float[SEGMENT / 2], 50, 0);
            Assert.Equal(0, lBeats.BeatValue);

            // Segments 1–600 run at 130 BPM; only beats after segment 300 are kept, once the
            // detector has locked on.
            List<int> lFirst = FeedBeats(lBeats, ref lSegment, 600, lAt130, 50).Where(s => s > 300).ToList();
            // Segments 601–1200 run at 100 BPM; keeping only beats after 900 gives the detector
            // 300 segments to follow the change.
            List<int> lSecond = FeedBeats(lBeats, ref lSegment, 600, lAt100, 50).Where(s => s > 900).ToList();
            // The same onsets at volume 4 instead of 50 must give no beat, and BeatValue must fall
            // back to 0.
            List<int> lQuiet = FeedBeats(lBeats, ref lSegment, 300, lAt100, 4);

            // Index (Count − 1) / 2 of the Count − 1 sorted spacings is their middle one.
            Func<List<int>, double> lMedianSpacing = b => b.Zip(b.Skip(1), (x, y) => y - x).OrderBy(d => d).ElementAt((b.Count - 1) / 2);
            // Beats land on whole segments while the period is fractional, so the spacings
            // alternate around it; a tolerance of ±1.5 segments allows for that.
            Assert.InRange(lMedianSpacing(lFirst), lAt130 - 1.5, lAt130 + 1.5);
            Assert.InRange(lMedianSpacing(lSecond), lAt100 - 1.5, lAt100 + 1.5);
            Assert.Empty(lQuiet);
            Assert.Equal(0, lBeats.BeatValue);
        }
    }
}
