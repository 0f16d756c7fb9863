using System;
using System.Linq;
using TALBETRA.Entities.Objects.Base;

namespace TALBETRA.Display
{
    class Layer : DisplayObject
    {
        /// <summary>
        /// When false, every child is ordered purely by screen position.
        /// </summary>
        public bool BaseObjectSorting = false;

        public Layer() : base() { }
        /// <summary>
        /// Sorts Children in place in ascending Y, then X.
        /// </summary>
        public void SortDepths()
        {
            if (BaseObjectSorting)
            {
                // sort children 
                Children.InsertionSort((a, b) =>
                {
                    // Row-based rules apply as soon as either side is a BaseObject that opts out
                    // of normal depth sorting. Otherwise the plain Y-then-X order below is used.
                    if (a is BaseObject && !(a as BaseObject).UseNormalDepthSort || b is BaseObject && !(b as BaseObject).UseNormalDepthSort)
                    {
                        // if one is a base object and the other is not
                        if ((a is BaseObject) ^ (b is BaseObject))
                        {
                            // depth is determined by the grid row, other objects have 380 subtracted from Y
                            // and are divided by the cell size to get their row
                            float aZ = (a is BaseObject ? (a as BaseObject).GridPos.Y : (int)((a.Position.Y - 380) / 50));
                            // A non-grid object's row comes from its Y; for example, Y = 480 gives
                            // (480 - 380) / 50 = row 2, which is then compared against a
                            // BaseObject's GridPos.Y.
                            float bZ = (b is BaseObject ? (b as BaseObject).GridPos.Y : (int)((b.Position.Y - 380) / 50));
                            // On the same row, left-to-right order decides, so a mixed pair on one
                            // row never falls back to Y.
                            if (aZ == bZ)
                                return a.Position.X.CompareTo(b.Position.X);
                            // Rows differ here, but raw Y still sets the order.
                            return a.Position.Y.CompareTo(b.Position.Y);
                        }
                        // both are base objects or neither are

                        // a ghost on the same grid position is drawn above
                        if (a.Ghost ^ b.Ghost && (a as BaseObject).GridPos == (b as BaseObject).GridPos)
                            return a.Ghost ? 1 : -1;

                        // otherwise compare positions
                        if (a.Position.Y != b.Position.Y)
                            return a.Position.Y.CompareTo(b.Position.Y);
                        return a.Position.X.CompareTo(b.Position.X);
                    }
                    // if both are not base objects, compare depth
                    if (a.Position.Y != b.Position.Y)
                        return a.Position.Y.CompareTo(b.Position.Y);
                    return a.Position.X.CompareTo(b.Position.X);
                });
            }
            else
                Children.Sort((a, b) =>
                {
                    if (a.Position.Y != b.Position.Y)
                        return a.Position.Y.CompareTo(b.Position.Y);
                    return a.Position.X.CompareTo(b.Position.X);
                });
        }
    }
}
