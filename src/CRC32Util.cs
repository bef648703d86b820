/*
 * Computes the standard reflected CRC-32 checksum (polynomial 0xEDB88320, register starting at all
 * ones, result inverted) over a stream, a string or a byte array. The constructor builds a
 * 256-entry lookup table, and each public overload feeds its bytes one by one through CalcCrc32.
 * The three overloads give the same value for the same bytes; for the ASCII text "123456789" the
 * result is 0xCBF43926.
 */
using System;
using System.IO;

namespace taltaVel.CeeWriter
{
    /// <summary>
    /// calculate CRC code;
    /// </summary>
    public class CRC32Util
    {
        protected UInt32[] tableCRC32_;

        public CRC32Util()
        {
            tableCRC32_ = new UInt32[256];
            UInt32 nEntry;
            UInt32 POLY = 0xEDB88320;

            // look couner
            for (int i = 0; i < 256; i++)
            {
                nEntry = (UInt32)i;

                // Eight rounds of shift-right-and-conditional-XOR give the CRC of the single byte
                // i; entry 0 stays 0.
                for (int j = 8; j > 0; j--)
                    if ((nEntry & 1) == 1)
                        nEntry = (nEntry >> 1) ^ POLY;
                    else
                        nEntry >>= 1;

                tableCRC32_[i] = nEntry;
            }
        }

        public Int64 getCRC32(BufferedStream _obj_buff_stream)
        {
            Int32 _rd_byte = 0;
            UInt32 _out_crc32 = UInt32.MaxValue;

            // Reads from the stream's current position until ReadByte returns -1, which leaves the
            // stream at its end.
            while ((_rd_byte = _obj_buff_stream.ReadByte()) != -1)
            {
                // calc 
                CalcCrc32((byte)_rd_byte, ref _out_crc32);
            }

            // output
            _out_crc32 = ~_out_crc32;
            // The value lies between 0 and 4294967295, so the Int64 result is never negative.
            return _out_crc32;
        }

        public Int64 getCRC32(string _str_buff)
        {
            UInt32 _out_crc32 = UInt32.MaxValue;

            for (int i = 0; i < _str_buff.Length; i++)
            {
                // The cast keeps only the low 8 bits of each UTF-16 character, so this overload
                // matches the byte-array overload only for characters up to U+00FF.
                CalcCrc32((byte)_str_buff[i], ref _out_crc32);
            }

            _out_crc32 = ~_out_crc32;
            return _out_crc32;
        }

        public Int64 getCRC32(byte[] _buffer)
        {
            UInt32 _out_crc32 = UInt32.MaxValue;

            for (int i = 0; i < _buffer.Length; i++)
            {
                CalcCrc32(_buffer[i], ref _out_crc32);
            }

            _out_crc32 = ~_out_crc32;
            return _out_crc32;
        }

        private void CalcCrc32(byte _byte_buff, ref UInt32 _crc32_value)
        {
            _crc32_value = (_crc32_value >> 8) ^ (tableCRC32_[(_byte_buff ^ _crc32_value) & 0xFF]);
        }
    }
}
