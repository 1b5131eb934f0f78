/*
 * Adds collection and remote-ping operations to an RTP media stream. Each method hands this stream
 * and, where needed, the block's pointer and size to AntiRobotNativeLib. That class does the
 * argument checks and turns failures into false or 0.
 */
using Lanvaria.MediaEngine;
using System.Net;

namespace Lanvaria.AntiRobot.Core
{
    public class AntirobotStream : RtpMediaStream
    {
        public bool StartCollect(MemoryBlock memBlock)
        {
            return AntiRobotNativeLib.AntirobotStreamStartCollect(this, memBlock.Ptr, memBlock.Size);
        }

        public bool AddCollect(MemoryBlock memBlock)
        {
            return AntiRobotNativeLib.AntirobotStreamAddCollect(this, memBlock.Ptr, memBlock.Size);
        }

        public bool StopCollect(int index)
        {
            return AntiRobotNativeLib.AntirobotStreamStopCollect(this, index);
        }

        public int GetCollected(int index)
        {
            return AntiRobotNativeLib.AntirobotStreamGetCollected(this, index);
        }

        public bool PingRemote(IPEndPoint remote, int count, int sleep)
        {
            return AntiRobotNativeLib.AntirobotStreamPingRemote(this, remote, count, sleep);
        }
    }
}
