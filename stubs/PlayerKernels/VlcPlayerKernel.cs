// Stand-in for the VLC kernel (libvlc, a native media library): the plain kernel of StandInPlayerKernel.
namespace Zensatec.Player
{
    public class VlcPlayerKernel : StandInPlayerKernel
    {
    }
}
