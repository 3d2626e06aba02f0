/*
 * Talks to the scale over a single TCP connection. Open records the port and connects, and
 * SendCommand writes one serialized CasCommand frame, reads the reply and parses it back into a
 * CasCommand. Any socket or stream failure during connect, write or read logs the error, drops the
 * socket and raises DeviceException. Because IsOpen only checks whether a socket object exists,
 * the next SendCommand then reconnects on its own. A reply whose action is NoGood becomes a
 * ScaleException carrying the decoded device error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using QuaneRen.Devices;
using QuaneRen.Globals;

namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Работа непосредственно с устройством.
    /// </summary>
    class CasLPProtocol
    {
        private TcpClient socket; //!< Сокет для обращения с весами.
        private Port port; //!< Порт весов.

        public bool IsOpen
        {
            get
            {
                // This is true whenever a TcpClient object exists, even if the remote side has
                // since closed; only Disconnect clears it.
                return socket != null;
            }
        }

        /// <summary>
        /// Открыть весы.
        /// </summary>
        /// <param name="port">Порт.</param>
        public void Open(Port port)
        {
            if (port.Type != PortType.TCPIP)
                throw new DeviceException(CultureStrings.PortTypeCorrupt);

            this.port = port;
            Connect();
        }

        /// <summary>
        /// Закрыть весы.
        /// </summary>
        public void Close()
        {
            Disconnect();
        }

        /// <summary>
        /// Отправить команду.
        /// </summary>
        /// <param name="command">Команда для весов.</param>
        /// <returns>Ответ весов.</returns>
        public CasCommand SendCommand(CasCommand command)
        {
            if (!this.IsOpen)
                Connect();

            WriteData(command.DataForSend);
            CasCommand answer = new CasCommand(ReadData());

            // The device reports its failure code in the last byte of the reply body; an empty
            // body gives the generic unknown-error text.
            if (answer.Action == Action.NoGood)
                throw new ScaleException(answer.Body.Length == 0 ? 
                    CultureStrings.UnknownError : CasCommand.ErrorToString(answer.Body[answer.Body.Length - 1]));

            return answer;
        }

        /// <summary>
        /// Установка соединения.
        /// </summary>
        private void Connect()
        {
            try
            {
                // Closing any previous socket first means a reconnect never leaves an old
                // TcpClient open.
                Disconnect();
                socket = new TcpClient();
                socket.Connect(port.IPAddress, port.Number);
                // Reads that wait longer than 8 seconds throw IOException, which ReadData handles
                // by disconnecting.
                socket.ReceiveTimeout = 8000;
                socket.LingerState.Enabled = false;
                socket.LingerState.LingerTime = 0;
                // Disabling Nagle's algorithm sends each short command frame immediately instead
                // of holding it back for coalescing.
                socket.NoDelay = true;
            }
            catch (SocketException e)
            {
                Log.Write(e, this);
                Disconnect();
                // Socket errors keep the system message on a second line after the not-connected
                // text; any other failure maps to the port-data message.
                throw new DeviceException(string.Format("{0}{1}{2}", CultureStrings.NotConnect, Environment.NewLine, e.Message), e);
            }
            catch (Exception e)
            {
                Log.Write(e, this);
                Disconnect();
                throw new DeviceException(CultureStrings.PortDataCorrupt, e);
            }            
        }

        /// <summary>
        /// Разрыв соеднинения.
        /// </summary>
        private void Disconnect()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>
        /// Запись данных.
        /// </summary>
        /// <param name="data">Данные для записи.</param>
        private void WriteData(string data)
        {
            WriteData(Encoding.GetEncoding(1251).GetBytes(data));
        }
        
        /// <summary>
        /// Запись данных.
        /// </summary>
        /// <param name="data">Данные для записи.</param>
        private void WriteData(byte[] data)
        {
            try
            {
                if (!this.IsOpen)
                    throw new DeviceException(CultureStrings.DeviceNotOpened);

                NetworkStream netStream = socket.GetStream();
                netStream.Write(data, 0, data.Length);
            }
            catch (SocketException e)
            {
                Log.Write(e, this);
                Disconnect();
                throw new DeviceException(CultureStrings.NotConnect);
            }
            catch (System.IO.IOException e)
            {
                Log.Write(e, this);
                Disconnect();
                throw new DeviceException(CultureStrings.NotConnect);
            }
        }

        /// <summary>
        /// Чтение данных.
        /// </summary>
        /// <returns>Данные.</returns>
        private byte[] ReadData()
        {
            try
            {
                if (!this.IsOpen)
                    throw new DeviceException(CultureStrings.DeviceNotOpened);

                NetworkStream netStream = socket.GetStream();

                ArrayList data = new ArrayList();

                if (netStream.CanRead)
                {
                    byte[] buffer = new byte[1024];

                    int ttlRead = 0;
                    do
                    {
                        int ttlLen = data.Count;
                        ttlRead = netStream.Read(buffer, 0, buffer.Length);
                        // The whole 1024-byte buffer is appended, and then the tail past the bytes
                        // actually read is removed, so data holds only received bytes.
                        data.AddRange(buffer);
                        ttlLen += ttlRead;
                        data.RemoveRange(ttlLen, data.Count - ttlLen); // Только фактически считанное.
                    }
                    // Reading continues while more bytes are pending, or, if the last read was not
                    // end-of-stream, until the header and body are complete. Bytes 7 and 8 give
                    // the body length low byte first, so 0x2C, 0x01 means 300 and the loop waits
                    // for 313 bytes. Checking the count first keeps bytes 7 and 8 from being
                    // indexed before 13 bytes have arrived.
                    while (netStream.DataAvailable || (ttlRead > 0 && // Пока не пришла вся посылка: 13 байт и тело.
                        (data.Count < 13 || data.Count < 13 + (byte)data[7] + ((byte)data[8] << 8))));

                    // A connection closed by the scale before it sends anything ends with an empty
                    // buffer, which is treated as a lost link.
                    if (data.Count == 0)
                    {
                        Disconnect();
                        throw new DeviceException(CultureStrings.PacketNotRecived);
                    }

                }
                return (byte[])data.ToArray(typeof(byte));
            }
            catch (SocketException e)
            {
                Log.Write(e, this);
                Disconnect();
                throw new DeviceException(CultureStrings.NotConnect);
            }
            catch (System.IO.IOException e)
            {
                Log.Write(e, this);
                Disconnect();
                throw new DeviceException(CultureStrings.NotConnect);
            }
        }
    }
}
