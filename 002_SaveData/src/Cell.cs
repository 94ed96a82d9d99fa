/*
 * Holds a grid coordinate pair that protobuf-net can serialize. Cells compare by value, so lists
 * and hash sets of cells match on x and y rather than on the object reference.
 */
using ProtoBuf;

namespace SaveData
{
    [ProtoContract()]
    public class Cell
    {
        private int _x;
        private int _y;
        public Cell()
        {
            x = 0;
            y = 0;
        }
        public Cell(int xx, int yy)
        {
            x = xx;
            y = yy;
        }

        [ProtoMember(1)]
        public int x
        {
            get
            {
                return _x;
            }
            set
            {

                _x = value;
            }
        }

        [ProtoMember(2)]
        public int y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// A null argument or one that is not a Cell gives false. Otherwise both coordinates must
        /// match.
        /// </summary>
        public override bool Equals(object o)
        {
            Cell other = o as Cell;

            if (other == null)
            {
                return false;
            }
            if (other.x == x && other.y == y)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Equal cells always hash alike. Mirrored cells collide as well: (1,2) and (2,1) both give
        /// 1^2 = 3.
        /// </summary>
        public override int GetHashCode()
        {
            return x ^ y;
        }
		
	}

}
