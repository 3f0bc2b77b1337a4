// Stand-in for the FMOD sound library's event API: plays nothing, every call answers OK.
namespace FMOD
{
    public enum RESULT
    {
        OK
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public class EventInstance
    {
        public RESULT setVolume(float volume) => RESULT.OK;

        public RESULT setTimelinePosition(int position) => RESULT.OK;

        public RESULT stop(STOP_MODE mode) => RESULT.OK;
    }
}
