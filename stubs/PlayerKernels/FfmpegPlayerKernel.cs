// Stand-in for the FFmpeg kernel (native FFmpeg libraries), also behind the stream players: the plain kernel of
// StandInPlayerKernel.
namespace Zensatec.Player
{
    public class FfmpegPlayerKernel : StandInPlayerKernel
    {
    }
}
