/*
 * Drives a step-based decoder over a KByteStream. PackBuffer appends the received bytes, then runs
 * the current step again and again while enough bytes are readable for it. Each step's byte
 * requirement comes from KPackStatusMgr, and the overridable DecodePackWithStep reads those bytes
 * and returns how many steps to advance. When the step counter wraps back to 0, the finished
 * packet is queued, and the next one is created lazily on the following first step. Buffered bytes
 * and step state persist across calls, so a packet split over several reads is completed once the
 * rest arrives.
 */
using UnityEngine;
using ValnoVia.Util;

namespace ValnoVia.Net
{
	public class KBasePackMgr<T> : KPackMgr<T> where T : IKPack
	{
        public KBasePackMgr(int AnalyseMaxStep,Endian netEndian,int packCacheSize)  :base(packCacheSize)
        {
            byteStream = new KByteStream();
            byteStream.Endian = netEndian;

            pstatusMgr = new KPackStatusMgr();
            pstatusMgr.MaxStep = AnalyseMaxStep;

            // Runs after the stream and step manager exist, so an override can set the initial
            // step sizes.
            KPostInit();
        }

        protected KPackStatusMgr pstatusMgr;
        protected KByteStream byteStream;

        protected T curPack;

        public override void PackBuffer(byte[] buffer, int offset, int length)
        {
            byteStream.Write(buffer, offset, length);
            bool isNextStep = true;
            while (isNextStep)
            {
                isNextStep = CheckPackWithStep(pstatusMgr.CurStep);
            }
        }

        protected bool CheckPackWithStep(int step)
        {
            // A step whose size was never set needs 0 bytes and runs even on an empty stream.
            if (byteStream.ReadableSize >= pstatusMgr.GetStepSize(step))
            {
				//read one status to decode data.
                if (pstatusMgr.ISFirst && curPack == null)
                {
                    //lazy create pack.
                    curPack = System.Activator.CreateInstance<T>();
				}
				
				// DecodePackWithStep return n> 1 means preCall n step to next step
				// return n <= 0 means wait for peer data against the currentStep	
				// return 1 means default go the next step
                int has = DecodePackWithStep(step);
                // A positive result advances the step; zero or less stops the loop in PackBuffer
                // until more data arrives.
                if (has > 0)
                {
                    WillDecodeWithNextStep(has);
                }

                return has > 0;
            }
            else
            {
                return false;
            }
        }

        protected virtual int DecodePackWithStep(int step)
        {
            return 1;
        }

        protected virtual void KPostInit()
        {
        }

        /// <summary>
        /// Runs when the step counter wraps: it queues the completed pack and clears curPack so the
        /// next first step creates a new one.
        /// </summary>
        protected void WillDecodeNewPack()
        {
            pstatusMgr.ResetStep();
            bool wasNull = curPack == null;
            if (!wasNull)
            {
                PushPack(curPack);
                curPack = default(T);
            }

            KDebug.Log("KBasePackMgr WillDecodeNewPack null:{0}", wasNull);
        }

        protected void WillDecodeWithNextStep(int n = 1)
        {
            pstatusMgr.NextStep(n);

            if (pstatusMgr.ISFirst)
            {
                WillDecodeNewPack();
            }
        }

		

		#region temp
        protected void SetStepSize(int size, int step = -1)
        {
			pstatusMgr.SetStepSize(size,step);
        }

        protected int GetStepSize(int step = -1)
        {
            return pstatusMgr.GetStepSize(step);
		}
		#endregion
	}
}
