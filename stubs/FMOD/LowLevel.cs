// Stand-in for the FMOD low-level API (FMOD namespace): handles that keep their state; nothing is mixed or played.
namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_PARAM,
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }

    public class System
    {
        private readonly ChannelGroup masterGroup = new ChannelGroup();

        public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
        {
            channelgroup = masterGroup;
            return RESULT.OK;
        }
    }

    public class ChannelGroup
    {
        private readonly DSP head = new DSP();

        /// <summary>
        /// Only the head of the chain (index 0) exists.
        /// </summary>
        public RESULT getDSP(int index, ref DSP dsp)
        {
            if (index != 0)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            dsp = head;
            return RESULT.OK;
        }
    }

    public class DSP
    {
        public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
        {
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing is mixed, so no samples are metered and every peak is silent.
        /// </summary>
        public RESULT getMeteringInfo(DSP_METERING_INFO inputInfo, DSP_METERING_INFO outputInfo)
        {
            inputInfo?.Silence();
            outputInfo?.Silence();
            return RESULT.OK;
        }

        public RESULT release()
        {
            return RESULT.OK;
        }
    }

    public class DSP_METERING_INFO
    {
        public int numsamples;
        public float[] peaklevel = new float[32];

        internal void Silence()
        {
            numsamples = 0;
            global::System.Array.Clear(peaklevel);
        }
    }
}
