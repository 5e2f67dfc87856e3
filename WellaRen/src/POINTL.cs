/*
 * Holds the x and y pair passed to the IDropTarget methods; ToString formats it as (x,y).
 */
namespace WellaRen
{
    public struct POINTL
    {
        public long x;
        public long y;

        public POINTL(long xx, long yy)
        {
            x = xx;
            y = yy;
        }

        public override string ToString()
        {
            return string.Format("({0},{1})", x, y);
        }
    }
}
