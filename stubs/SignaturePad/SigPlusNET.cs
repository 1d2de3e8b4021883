// Stand-in for the Topaz signature pad's SDK (SigPlusNET) the crib's sessions are signed on: no pad can be attached here,
// so no tablet answers the connect query.
namespace Topaz
{
    public class SigPlusNET
    {
        public bool TabletConnectQuery()
        {
            return false;
        }
    }
}
