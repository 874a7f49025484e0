using System;

namespace Fenreria.Shared
{
  public class Crc16Ccitt
  {
    const ushort POLY = 0x1021; // (x^16 + x^12 + x^5) 
    readonly ushort _initialValue;
    readonly ushort[] _table = new ushort[256];


    public Crc16Ccitt(InitialCrcValue initialValue)
    {
      this._initialValue = (ushort)initialValue;

      // Entry i is byte i run through the polynomial for 8 bit steps, MSB first, so
      // ComputeChecksum needs one lookup per byte.
      for (int i = 0; i < _table.Length; ++i)
      {
        ushort temp = 0, a = (ushort)(i << 8);
        for (int j = 0; j < 8; ++j, a <<= 1)
        {
          if (((temp ^ a) & (1 << 15)) != 0)
          {
            temp = (ushort)((temp << 1) ^ POLY);
          }
          else
          {
            temp <<= 1;
          }
        }
        _table[i] = temp;
      }
    }

    /// <summary>
    /// Computes the checksum for the provided data.
    /// </summary>
    /// <param name="bytes">The byte array to calculate the checksum for</param>
    /// <returns>The CRC-CCITT checksum as an integer</returns>
    public int ComputeChecksum(byte[] bytes)
    {
      ushort crc = this._initialValue;
      for (int i = 0; i < bytes.Length; ++i)
      {
        // The high byte XOR the next data byte picks the table entry, and the ushort cast drops
        // the bits shifted out. An empty array returns the initial value.
        crc = (ushort)((crc << 8) ^ _table[((crc >> 8) ^ (0xff & bytes[i]))]);
      }
      return crc;
    }

    public byte[] ComputeChecksumBytes(byte[] bytes)
    {
      ushort crc = (ushort)ComputeChecksum(bytes);
      // BitConverter follows the machine's byte order, so on little-endian machines the low byte
      // comes first.
      return BitConverter.GetBytes(crc);
    }
  }
}
