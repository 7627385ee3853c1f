/*
 * Models a pulse train of Gaussian peaks at one period and phase and correlates it with a shared
 * history array over a sliding window. The constructor fills a cache of pulse values for window
 * positions 0 to N-1, along with the three running sums. Each UpdateAndComputeDP call replaces the
 * oldest cache slot with the pulse value at NextIndex and reads the history slot at the same ring
 * position, so the caller must have written that slot first.
 */
using System;

namespace PrisaZo.Audio
{
    class Comb
    {
        float mPeakLocation;
        float mPeakVar;
        float mPeriod;

        int mCombIndex = 0;
        float[] mCombCache;
        float[] mBeatTrain;

        float mCombTotal = 0;
        float mAudioCombProd = 0;
        float mAudioTotal = 0;
        float mOldestAudio = 0;

        float mDotProd = 0;
        long mNextIndex = 0;

        public Comb(float iPeakLocation, float iPeakVariance, float iPeriod, float[] iBeatTrain)
        {
            mBeatTrain = iBeatTrain;

            while (iPeakLocation < 0) iPeakLocation += iPeriod;

            // After this the peak lies in [0, period).
            mPeakLocation = iPeakLocation % iPeriod;

            mPeakVar = iPeakVariance;

            mPeriod = iPeriod;

            mCombCache = new float[iBeatTrain.Length];
            for (int i = 0; i < mCombCache.Length; i++)
            {
                mCombCache[i] = CombValueAt(i, mPeakVar);

                mCombTotal += mCombCache[i];
                mAudioTotal += mBeatTrain[i];

                mAudioCombProd += mBeatTrain[i] * mCombCache[i];
            }

            // NextIndex counts pulse positions: it starts at the window length and rises by one
            // per update.
            mNextIndex = mCombCache.Length;

            mOldestAudio = iBeatTrain[mCombIndex];
        }

        public float Period { get { return mPeriod; } }
        public float Peak { get { return mPeakLocation; } }
        public long NextIndex { get { return mNextIndex; } }
        public float DotProd { get { return mDotProd; } }

        public float NextPeakLocation
        {
            // Gives the peak in the period cycle that holds NextIndex, which may lie before it:
            // period 21.5, NextIndex 200 and peak 4 give 9 * 21.5 + 4 = 197.5.
            get { return (float)Math.Floor( (double)mNextIndex / mPeriod ) * mPeriod + mPeakLocation; }
        }

        public float UpdateAndComputeDP()
        {
            // Removes the oldest pair from the running sums so each update costs O(1) instead of
            // summing the window again.
            mCombTotal -= mCombCache[mCombIndex];
            mAudioCombProd -= mCombCache[mCombIndex] * mOldestAudio;
            mAudioTotal -= mOldestAudio;

            mCombCache[mCombIndex] = CombValueAt(mNextIndex++, mPeakVar);

            mCombTotal += mCombCache[mCombIndex];
            mAudioTotal += mBeatTrain[mCombIndex];

            mAudioCombProd += mCombCache[mCombIndex] * mBeatTrain[mCombIndex];

            mCombIndex = (mCombIndex + 1) % mCombCache.Length;
            mOldestAudio = mBeatTrain[mCombIndex];

            // this is the equivalent of the correlation at offset 0
            mDotProd = mAudioCombProd - (mCombTotal / mCombCache.Length) * mAudioTotal;

            return mDotProd;
        }

        public float CombValueAt(float iOffset, float iPeakVar)
        {
            while (iOffset < 0)
                iOffset += mPeriod;

            iOffset = iOffset % mPeriod;

            // Moves the wrapped offset into the same half-period as the peak: with period 20 and
            // peak 1, offset 19 becomes -1, one unit before the peak rather than 18 after it.
            if (iOffset > mPeriod / 2 && mPeakLocation < mPeriod / 2)
            {
                iOffset -= mPeriod;
            }
            else if (iOffset < mPeriod / 2 && mPeakLocation > mPeriod / 2)
            {
                iOffset += mPeriod;
            }

            return GaussianValueAt(iOffset, iPeakVar);
        }

        public float OffsetToNearestPeak(float iIndex)
        {
            while (iIndex < 0)
                iIndex += mPeriod;

            iIndex = iIndex % mPeriod;

            if (iIndex > mPeriod / 2 && mPeakLocation < mPeriod / 2)
            {
                iIndex -= mPeriod;
            }
            else if (iIndex < mPeriod / 2 && mPeakLocation > mPeriod / 2)
            {
                iIndex += mPeriod;
            }

            // Negative before the peak, positive after it.
            return iIndex - mPeakLocation;
        }

        public float CurrentCombValue(int iDelay)
        {
            // mCombIndex points at the oldest slot, so a delay of 0 reads the oldest cached value.
            return mCombCache[(mCombIndex + iDelay) % mCombCache.Length];
        }

        float GaussianValueAt(float iOffset, float iPeakVar)
        {
            double xVal = iOffset - mPeakLocation;
            // Normal density with variance iPeakVar, whose peak height is 1 / sqrt(2 pi iPeakVar).
            return (float)(1f / Math.Sqrt(iPeakVar * 2 * Math.PI) * Math.Exp(-xVal * xVal / (2 * iPeakVar)));
        }
    }
}
