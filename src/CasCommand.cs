/*
 * Builds and parses the scale's binary frames: action byte, directory byte, four-byte address,
 * separator 0x2C, two-byte body length, separator 0x3A, body, separator 0x3A, checksum and a
 * closing CR. Every frame is therefore 13 bytes plus the body. One constructor takes the parts for
 * sending, and DataForSend serializes them. The other takes a received frame, and ParseCommand
 * checks its CR and checksum before filling the same fields. CalcCheckSum serves both directions,
 * so they sum the same bytes, and ErrorToString turns a device error code into localized text.
 */
using System;
using System.Collections.Generic;

namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Класс описывает формат посылки весов. 
    /// Если необходимо передать команду вида stx DirName SEP Address SEP Body sep CS CR
    /// необходимо использовать этот класс.
    /// </summary>
    class CasCommand
    {
        private Action action; //!< Действие.
        private DirName dirName; //!< Каталог.
        /// <summary>
        /// The part-based constructor does not set this, so commands built for sending carry
        /// address 0 unless the Address property is assigned.
        /// </summary>
        private int address; //!< Адрес.
        private byte[] body; //!< Тело.

        const byte sep1 = 0x2C; //!< Разделитель1.
        const byte sep2 = 0x3A; //!< Разделитель2.
        const byte CR = 0x0D; //!< Конец.

        public CasCommand(Action action, DirName dirName, byte[] body)
        {
            this.action = action;
            this.dirName = dirName;
            this.body = body;
        }

        public CasCommand(byte[] commandData)
        {
            ParseCommand(commandData);
        }

        public Action Action
        {
            set
            {
                action = value;
            }
            get
            {
                return action;
            }
        }

        public DirName DirName
        {
            set
            {
                dirName = value;
            }
            get
            {
                return dirName;
            }
        }

        public int Address
        {
            set
            {
                address = value;
            }
            get
            {
                return address;
            }
        }

        public byte[] Body
        {
            set
            {
                body = value;
            }
            get
            {
                return body;
            }
        }

        public byte[] DataForSend
        {
            get
            {
                List<byte> result = new List<byte>();

                result.Add((byte)action);
                result.Add((byte)dirName);
                result.AddRange(Consts.ConvertIntToByteArray(address, 4));
                result.Add(sep1);
                // The declared length tells the receiving side the frame size, which is the 13
                // fixed bytes plus the body.
                result.AddRange(Consts.ConvertIntToByteArray(body.Length, 2));
                result.Add(sep2);
                result.AddRange(body);
                result.Add(sep2);
                // The sum starts at index 2, skipping the action and directory bytes, and includes
                // the trailing separator just added; ParseCommand checks the same range on
                // received frames.
                result.Add(CalcCheckSum(result.ToArray(), 2, result.Count - 2));
                result.Add(CR);

                return result.ToArray();
            }
        }

        /// <summary>
        /// Интерпретация сообщения об ошибки.
        /// </summary>
        /// <param name="errorByte">Код ошибки.</param>
        public static string ErrorToString(byte errorByte)
        {
            switch (errorByte)
            {
                case 0x63:
                    return CultureStrings.DataEnd;
                case 0x62:
                    return CultureStrings.DataIsNotExit;
                case 0x61:
                    return CultureStrings.DataStuctFail;
                case 0x5F:
                    return CultureStrings.UnknownDataType;
                case 0x59:
                    return CultureStrings.MemoryFull;
                case 0x58:
                    return CultureStrings.DirectMessageFull;
                case 0x54:
                    return CultureStrings.HeaderTailOrCKFail;
                case 0x52:
                    return CultureStrings.NumberIsOver;
                default:
                    // Codes outside the list keep their number in the text, so 0x10 yields the
                    // unknown-error text followed by 16.
                    return CultureStrings.UnknownError + errorByte.ToString();
            }
        }

        /// <summary>
        /// Расчитывает контольную сумму.
        /// </summary>
        /// <param name="dataForSend">Данные.</param>
        /// <param name="begin">С какого индекса считать.</param>
        /// <param name="count">Сколько элементов считать.</param>
        private byte CalcCheckSum(byte[] dataForSend, int begin, int count)
        {
            int checkSum = 0;

            for (int i = 0; i < count; i++)
                checkSum += dataForSend[begin + i];

            // The sum is taken modulo 256, so bytes 0xFF, 0x02 and 0x01 sum to 258 and give
            // checksum 2.
            return (byte)(checkSum % 256);
        }

        /// <summary>
        /// Разбор пакета.
        /// </summary>
        /// <param name="commandData">Данные.</param>
        private void ParseCommand(byte[] commandData)
        {
            if (commandData[commandData.Length - 1] != CR)
            {
                throw new DeviceException(CultureStrings.PacketNotCorrect);
            }
            // The checksum covers index 2 through Length-3, everything between the directory byte
            // and the checksum byte itself; the length field and separators are not otherwise
            // checked.
            if (commandData[commandData.Length - 2] != CalcCheckSum(commandData, 2, commandData.Length - 4))
            {
                throw new DeviceException(CultureStrings.PacketNotCorrect);
            }

            action = (Action)commandData[0];
            dirName = (DirName)commandData[1];
            address = Consts.ConvertByteArrayToInt(commandData, 2, 4);
            // The body is whatever lies between the separator at index 9 and the trailing
            // separator, so a 20-byte frame yields a 7-byte body starting at index 10.
            body = new byte[commandData.Length - 13];
            Array.Copy(commandData, 7 + 3, body, 0, commandData.Length - 13);
        }
    }
}
