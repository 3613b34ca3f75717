/*
 * Parses a datagram of back-to-back device records into DeviceSignalData objects. A private cursor
 * reader walks the byte array. Parse loops until every byte is consumed, reading a length-prefixed
 * ASCII device id and then port records until the 255 terminator. Any read past the end raises
 * IndexOutOfRangeException, which Parse turns into FormatException, so a truncated message yields
 * no list at all, not even the devices read before the break.
 */
using NorraTo.Application.Services.AbonentSignalMonitoring;
using System;
using System.Collections.Generic;
using System.Text;

namespace NorraTo.Application.Infrastructure.AbonentSignalLevelsListener
{
    /// <summary>
    /// Чтение и преобразование бинарных данных об уровне сигнала устройства
    /// Формат данных вывода такой:
    ///     - Длина идентификатора устройства: 1 unsigned byte
    ///     - Идентификатор устройства: string
    ///     - Сигналы портов абонентов, представленные в циклическом перечислении полями:
    ///         - номер порта: 1 unsigned byte
    ///         - уровень сигнала на линии ST1: signed short
    ///         - уровень сигнала на линии ST2: signed short
    ///     - Если номер порта равен 0xFF (unsigned byte 255) - то это конец данных устройства
    /// </summary>
    class BinarySignalDataParser
    {
        /// <summary>
        /// Forward-only cursor over one buffer: each read advances _pos and nothing moves it back.
        /// </summary>
        private class BinaryDataReader
        {
            private byte[] _buffer;
            private int _pos;

            /// <summary>
            /// True only when every byte has been read, so a stray byte after a terminator is taken
            /// as the length of another device id.
            /// </summary>
            public bool Done => _pos == _buffer.Length;

            public BinaryDataReader(byte[] buffer)
            {
                _buffer = buffer;
            }

            public string ReadString()
            {
                var len = ReadByte();
                // Checked before GetString so an oversized length fails with the same exception
                // type as the other reads; with 5 bytes left and len 10 this throws.
                if(_pos + len > _buffer.Length)
                {
                    throw new IndexOutOfRangeException("Невозможно считать строку указанной длины");
                }
                var s = Encoding.ASCII.GetString(_buffer, _pos, len);
                _pos += len;
                return s;
            }

            public byte ReadByte()
            {
                if (Done)
                {
                    throw new IndexOutOfRangeException("Данные уже закончились, невозможно считать байт");
                }    
                return _buffer[_pos++];
            }

            /// <summary>
            /// Widens the 16-bit value to Int32 with its sign kept; BitConverter uses host byte
            /// order, so on little-endian machines bytes 0x18 0xFC give -1000.
            /// </summary>
            public Int32 ReadInt16()
            {
                if(_pos + 2 > _buffer.Length)
                {
                    throw new IndexOutOfRangeException("Невозможно считать Int16");
                }
                Int16 res = BitConverter.ToInt16(_buffer, _pos);
                _pos += 2;
                return res;
            }

            /// <summary>
            /// Port number -1 signals the end of a device; the default PortSignal returned with it
            /// is never used.
            /// </summary>
            public (int, DeviceSignalData.PortSignal) ReadPort()
            {
                var pn = ReadByte();
                if (pn == 0xFF) // конец данных
                {
                    return (-1, default(DeviceSignalData.PortSignal));
                }
                var st1 = ReadInt16();
                var st2 = ReadInt16();
                // Raw -1000 becomes null, anything else is tenths: raw 125 gives 12.5, raw -35
                // gives -3.5.
                return (pn, new DeviceSignalData.PortSignal(
                        (st1 == -1000) ? default(double?) : st1 / 10.0,
                        (st2 == -1000) ? default(double?) : st2 / 10.0
                    ));
            }

        }

        public List<DeviceSignalData> Parse(byte [] data)
        {
            try
            {
                var list = new List<DeviceSignalData>();
                var dataReader = new BinaryDataReader(data);
                while (!dataReader.Done)
                {
                    DeviceSignalData deviceSignalData = new DeviceSignalData(dataReader.ReadString());
                    (int pn, DeviceSignalData.PortSignal ps) = dataReader.ReadPort();
                    // Ports 0 to 254 are stored; a device whose first port byte is 255 is still
                    // added, with no signals.
                    while (pn >= 0)
                    {
                        deviceSignalData.SetPortSignal(pn, ps);
                        (pn, ps) = dataReader.ReadPort();
                    }
                    list.Add(deviceSignalData);

                }
                return list;
            }
            catch (IndexOutOfRangeException e)
            {
                // Keeps the original read failure as the inner exception.
                throw new FormatException("Не удалось разобрать сообщение с данными об уровнях сигнала", e);
            }
        }
    }
}
