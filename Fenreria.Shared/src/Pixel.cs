/*
 * Mutable integer X/Y coordinate with value equality. The == operator compares coordinates, treats
 * two nulls as equal, and Equals and GetHashCode follow the same rule. CompareTo orders by Y first
 * and then X, which is row-major order. Changing X or Y changes the hash, so a pixel held as a
 * dictionary key must not be mutated.
 */
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
  [System.Serializable]
  public class Pixel : IPixel
  {
    private int _x;
    private int _y;

    public Pixel()
    {
      _x = 0;
      _y = 0;
    }

    public Pixel(int X, int Y)
    {
      _x = X;
      _y = Y;
    }


    public int X
    {
      get
      {
        return _x;
      }
      set
      {
        if (_x != value)
        {
          _x = value;
        }
      }
    }

    public int Y
    {
      get
      {
        return _y;
      }
      set
      {
        if (_y != value)
        {
          _y = value;
        }
      }
    }

    public static bool operator ==(Pixel one, Pixel two)
    {
      // The reference check covers both the same instance and two nulls before the null test
      // below.
      if (ReferenceEquals(one, two))
      {
        return true;
      }

      if ((null == (object)one) || (null == (object)two))
      {
        return false;
      }

      return ((one.X == two.X) && (one.Y == two.Y));
    }

    public static bool operator !=(Pixel one, Pixel two)
    {
      return !(one == two);
    }

    /// <summary>
    /// Multiplying X by 397 before the XOR separates swapped coordinates: (1,0) hashes to 397,
    /// while (0,1) hashes to 1.
    /// </summary>
    public override int GetHashCode()
    {
      // If two objects compare as equal, 
      // the GetHashCode method for each object must return 
      // the same value.
      return unchecked((_x * 397) ^ _y);
    }

    public override bool Equals(object obj)
    {
      // A null or any other IPixel type returns false, even with equal coordinates.
      if (!(obj is Pixel))
      {
        return false;
      }
      return (this == ((Pixel)obj));
    }

    /// <summary>
    /// For example, (9,1) compared with (0,2) returns -1, because the lower Y decides before X is
    /// looked at. A null other returns 0.
    /// </summary>
    public int CompareTo(IPixel other)
    {
      if (this == null || other == null)
      {
        return 0;
      }
      if (this.Y > other.Y)
      {
        return 1;
      }
      else if (this.Y < other.Y)
      {
        return -1;
      }
      if (this.X > other.X)
      {
        return 1;
      }
      else if (this.X < other.X)
      {
        return -1;
      }
      return 0;
    }
  }
}
