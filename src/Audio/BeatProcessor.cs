/*
 * Tracks the beat of live audio, one call per spectrum segment. ComputeBeatValue turns each FFT
 * into an onset strength by comparing every bin with its own decaying envelope. It writes that
 * strength into a 200-slot history and advances every Comb; all combs share this history array,
 * and each correlates it with a pulse train of one tempo and phase. The best-correlating comb
 * becomes the selected one, guarded by a confidence score that resists sudden tempo jumps. The
 * selected comb's Gaussian pulse, sampled eight segments back, gives BeatValue and the flag read
 * by IsNewBeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrisaZo.Audio
{
    public class BeatProcessor
    {
        int mFrameIndexAtLastBeat = 0;
        double mNearestPeakOffset = 0;
        long mLastPeakIndex = 0;

        int mMinBass = 0;
        int mMaxBass = 50;

        int mMinTreble = 256;
        int mMaxTreble = 512;

        float mTrebleEnergy = 0;
        float mBaseEnergy = 0;
        
        float mMinVolume = 5;

        int mBeatIndex = 0;
        /// <summary>
        /// Onset history shared by reference with every Comb; slot mBeatIndex is overwritten each
        /// loud frame, and combs read that same slot when they are advanced right after the write.
        /// </summary>
        float[] mBeatValues = new float[200];

        /// <summary>
        /// Per-bin envelope, sized to half the buffer length to match the FFT bin count; a bin
        /// counts as an onset when it rises above its envelope.
        /// </summary>
        float[] mBoostVals;
        float mBoost = 1.000f;
        float mDecayVal = 0.97f;

        float mComputedBeatValue = 0;
        float mSmoothedBeatEnergy = 0;

        /// <summary>
        /// Lag in segments at which the selected comb is sampled for BeatValue and for the peak
        /// crossing.
        /// </summary>
        int mShiftOffset = 8;

        List<Comb> mCombs;
        Comb mSelectedComb;
        float mMinBpm = 40;
        float mMaxBpm = 190;
        float mBpmStep = 1;
        float mConfidence = 1;
        float mPeakToMean = 0;

        public BeatProcessor(int iBufferLength, float iPeriodBetweenSegments)
        {
            mBoostVals = new float[iBufferLength / 2];

            mCombs = new List<Comb>();
            // One set of combs per integer BPM from 40 to 189, one comb per phase step. With
            // 1024-sample segments at 44100 Hz a segment lasts about 0.0232 s, so 120 BPM gives a
            // period of about 21.5 segments, a phase step of max(2, 1.08) = 2 and offsets 0, 2,
            // ..., 20: eleven combs.
            for (float bpm = mMinBpm; bpm < mMaxBpm; bpm += mBpmStep)
            {
                //convert bpm to time
                float bpmInTime = 60.0f / (bpm * iPeriodBetweenSegments);

                for (float combOffset = 0; combOffset < bpmInTime; combOffset += Math.Max(2, (float)bpmInTime / 20))
                {
                    // The period/20 argument becomes the variance of the comb's Gaussian pulses.
                    mCombs.Add(new Comb(combOffset, (float)bpmInTime / 20, (float)bpmInTime, mBeatValues));
                }
            }
            mSelectedComb = mCombs[0]; // arbitrary default
        }

        internal void ComputeBeatValue(float[] iFft, float iBufferVolume, int iFrameIndex)
        {
            float totalVolumeBoost = iBufferVolume;

            // At or below mMinVolume nothing is written and no comb moves, so the history and the
            // combs' ring positions stay in step.
            if (totalVolumeBoost > mMinVolume)
            {
                float totalBoost = 0; ;

                mTrebleEnergy = 0;
                mBaseEnergy = 0;

                int i = 0;
                for (; i < iFft.Length; ++i)
                {
                    float val = iFft[i];
                    // On an onset the ratio to the old envelope is added (capped at 6) and the
                    // envelope jumps to the current value; every bin's envelope then decays by
                    // 0.97 per frame.
                    if (val > mBoostVals[i] * mBoost) // have to multiply the decay just to balance out when it doesnt boost
                    {
                        if (i >= mMinBass && i <= mMaxBass)
                            mBaseEnergy++;

                        if (i >= mMinTreble && i <= mMaxTreble)
                            mTrebleEnergy++;

                        // avoid having a huge boost inc ase a frequency just flashes for a nanosecond
                        if (mBoostVals[i] > 0.0001)
                            totalBoost += Math.Min(iFft[i] / mBoostVals[i], 6);
                        else
                            totalBoost += 6;

                        mBoostVals[i] = iFft[i] * mBoost;
                    }
                    mBoostVals[i] *= mDecayVal; // adds a decay factor
                }

                //total boost in our case is the energy
                totalBoost /= iFft.Length;
                // Averaged over all bins, so each history value lies between 0 and 6.
                mBeatValues[mBeatIndex] = totalBoost;
                mBeatIndex = (mBeatIndex + 1) % mBeatValues.Length;

                // Treble and bass are the fractions of onset bins in their bands.
                mTrebleEnergy /= (mMaxTreble - mMinTreble);
                mBaseEnergy /= (mMaxBass - mMinBass);

                //compute which comb is current BEST
                float bestDP = 0;
                Comb bestComb = null;

                float meanDP = 0;

                // Each comb slides its window one step and returns its covariance with the
                // history; only positive values count toward the mean, and bestComb stays null
                // unless some product is above zero.
                for (i = 0; i < mCombs.Count; i++)
                {
                    float dotProd = mCombs[i].UpdateAndComputeDP();
                    meanDP += Math.Max(dotProd, 0);
                    if (bestDP < dotProd)
                    {
                        bestDP = dotProd;
                        bestComb = mCombs[i];
                    }
                }

                meanDP /= mCombs.Count;

                // No comb correlates with the onset history (a flat or silent one): there is no
                // beat to follow in this frame.
                if (bestComb == null)
                {
                    mPeakToMean = 0;
                    mComputedBeatValue = 0;
                    mSmoothedBeatEnergy = 0.55f * mSmoothedBeatEnergy;
                    return;
                }


                //we need to detect if the beat is changing tempo, therefore we need confidence
                if (bestComb == mSelectedComb)
                {
                    // gain confidence
                    mConfidence += bestComb.DotProd / meanDP;
                    // While the same comb keeps winning, confidence grows by its peak-to-mean
                    // ratio each frame, capped at 400.
                    mConfidence = Math.Min(mConfidence, 400f);
                }
                else
                {
                    // to be a new beat the bpm has to be similar and the next peak locations close together
                    float diff = Math.Abs(bestComb.NextPeakLocation - mSelectedComb.NextPeakLocation) % mSelectedComb.Period;
                    // Circular distance between the two next peaks within one selected period:
                    // with period 21.5 and a raw difference of 20, diff becomes |20 - 21.5| = 1.5.
                    if (diff > mSelectedComb.Period / 2) diff = Math.Abs(diff - mSelectedComb.Period);

                    // A winner within 2 segments of period and about two phase steps of phase
                    // counts as the same beat, so it is adopted and confidence keeps growing.
                    if (Math.Abs(bestComb.Period - mSelectedComb.Period) < 2 && diff < 2.01 * Math.Max(2, mSelectedComb.Period / 20))
                    {
                        mConfidence += bestComb.DotProd / meanDP;
                        mConfidence = Math.Min(mConfidence, 400f);

                        mSelectedComb = bestComb;
                    }
                    else
                    {
                        //if the bpms are too far off or peak locations 

                        float newCombConfidence = bestComb.DotProd / meanDP;
                        float oldCombConfidence = mSelectedComb.DotProd / meanDP;

                        // A rival comb drains confidence by its own ratio; it takes over, with
                        // confidence reset to 0, only when the two ratios differ by more than 2.5
                        // or confidence goes negative.
                        mConfidence -= newCombConfidence;

                        if (Math.Abs(newCombConfidence - oldCombConfidence) > 2.5f || mConfidence < 0)
                        {
                            mConfidence = 0;
                            mSelectedComb = bestComb;
                        }

                        bestDP = mSelectedComb.DotProd;
                    }
                }

                float confidence = mSelectedComb.DotProd / meanDP;

                // Signed distance of the position eight segments behind the newest one from the
                // selected comb's nearest peak: negative before the peak, positive after.
                double distanceToPeak = mSelectedComb.OffsetToNearestPeak(mSelectedComb.NextIndex - mShiftOffset);

                // A beat is marked when the offset crosses from non-positive to positive and more
                // than two thirds of a period has passed since the last marked peak; all combs
                // share the same NextIndex, so this spacing holds across a comb switch.
                if (mNearestPeakOffset <= 0 && distanceToPeak > 0 && (mSelectedComb.NextIndex - mLastPeakIndex) > mSelectedComb.Period / 1.5f)
                {
                    mFrameIndexAtLastBeat = iFrameIndex;

                    mLastPeakIndex = mSelectedComb.NextIndex;
                }
                mNearestPeakOffset = distanceToPeak;

                // The pulse variance narrows as confidence rises above 8: with period 21.5 and
                // confidence 10 it is 21.5 / 2 = 10.75; at 8.5 or below it is twice the period; it
                // never falls under period/30.
                float fwhm = Math.Max(mSelectedComb.Period / 30, 1 / Math.Max(0.5f, confidence-8) * mSelectedComb.Period);
                float combVal = mSelectedComb.CombValueAt(mSelectedComb.NextIndex - mShiftOffset, fwhm);

                mComputedBeatValue = Math.Max(combVal * 60, 0);
                // Each loud frame the smoothed value keeps 55 percent of its old value and takes
                // 45 percent of the new one.
                mSmoothedBeatEnergy = 0.55f * mSmoothedBeatEnergy + 0.45f * (mComputedBeatValue);
                mPeakToMean = mSelectedComb.DotProd / meanDP;
            }
            else
            {
                // Quiet frame: the outputs drop to zero and the smoothed value decays, while
                // Treble and Bass keep their previous values.
                mPeakToMean = 0;
                mComputedBeatValue = 0;
                mSmoothedBeatEnergy = 0.55f * mSmoothedBeatEnergy;
            }
        }

        public float Treble
        {
            get { return mTrebleEnergy; }
        }

        public float Bass
        {
            get { return mBaseEnergy; }
        }

        public float BeatValue
        {
            get { return mComputedBeatValue; }
        }

        public float SmoothedBeatValue
        {
            get { return mSmoothedBeatEnergy; }
        }

        /// <summary>
        /// True only when the frame index passed here matches the one passed to the call that
        /// marked the last beat.
        /// </summary>
        public bool IsNewBeat(int iFrameIndex)
        {
            return mFrameIndexAtLastBeat == iFrameIndex;
        }

        /// <summary>
        /// Returns the selected comb's product relative to the mean, not the accumulated
        /// mConfidence.
        /// </summary>
        public float Confidence
        {
            get { return mPeakToMean; }
        }
    }
}
