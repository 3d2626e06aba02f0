// Заглушка: стоит вместо весов CAS LP (самих весов здесь нет). Слушает 127.0.0.1,
// разбирает посылки сама, хранит записанные PLU и страницы фиксированных клавиш
// и отвечает так, как отвечают весы, с отказами. Печатает строку на каждую посылку.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuaneRen.Stubs
{
    /// <summary>
    /// Весы CAS LP на петлевом адресе (заглушка).
    /// </summary>
    public class CasScale
    {
        const int pageLength = 4 + 18 * 8 * 4; //!< Страница фиксированных клавиш: номер, 2 байта, 144 кода.

        private TcpListener listener; //!< Слушатель.
        private Dictionary<int, byte[]> plus = new Dictionary<int, byte[]>(); //!< PLU по коду артикула.
        private Dictionary<int, byte[]> pages = new Dictionary<int, byte[]>(); //!< Страницы клавиш по номеру.
        private Encoding encoding; //!< Кодировка весов (Windows-1251).

        public CasScale(int port)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            encoding = Encoding.GetEncoding(1251);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
        }

        public Dictionary<int, byte[]> Plus
        {
            get
            {
                return plus;
            }
        }

        public Dictionary<int, byte[]> Pages
        {
            get
            {
                return pages;
            }
        }

        public static void Main(string[] args)
        {
            CasScale scale = new CasScale(args.Length > 0 ? int.Parse(args[0]) : 20304);
            scale.Start();
            Console.WriteLine("Весы CAS LP (заглушка) слушают 127.0.0.1:{0}", scale.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Начать прием соединений.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Прекратить прием соединений.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// Прием соединений, каждое в своем потоке.
        /// </summary>
        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // Слушатель остановлен.
            }
        }

        /// <summary>
        /// Ответы на посылки одного соединения, пока оно не закрыто.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte[] frame = new byte[10];
                        stream.ReadExactly(frame, 0, 10);
                        int length = frame[7] | frame[8] << 8;
                        Array.Resize(ref frame, 13 + length);
                        stream.ReadExactly(frame, 10, length + 3);

                        byte[] answer;
                        lock (plus)
                        {
                            answer = Answer(frame);
                        }
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException)
                {
                    // Соединение закрыто.
                }
            }
        }

        /// <summary>
        /// Выполнить посылку и составить ответ.
        /// </summary>
        /// <param name="frame">Посылка.</param>
        private byte[] Answer(byte[] frame)
        {
            char action = (char)frame[0];
            char dir = (char)frame[1];
            byte[] body = new byte[frame.Length - 13];
            Array.Copy(frame, 10, body, 0, body.Length);
            string asked = string.Format("{0}{1}, {2} байт: ", action, dir, body.Length);

            if (frame[frame.Length - 1] != 0x0D || frame[frame.Length - 2] != CheckSum(frame, frame.Length - 2))
                return Refuse(frame, asked + "неверная посылка", 0x54);

            int code = body.Length >= 6 ? ToInt(body, 2, 4) : 0;
            if (action == 'W' && dir == 'L' && body.Length == 6)
            {
                if (code == 0)
                {
                    plus.Clear();
                    return Reply(frame, new byte[0], asked + "все PLU удалены");
                }
                if (!plus.Remove(code))
                    return Refuse(frame, asked + "нет артикула " + code, 0x62);
                return Reply(frame, new byte[0], asked + "удален артикул " + code);
            }
            if (action == 'W' && dir == 'L' && body.Length > 6)
            {
                plus[code] = body;
                return Reply(frame, new byte[0], string.Format("{0}записан артикул {1} «{2}»",
                    asked, code, encoding.GetString(body, 7, Math.Min(85, body.Length - 7)).TrimEnd()));
            }
            if (dir == 'K' && (action == 'R' || action == 'W') && body.Length >= 2)
            {
                int page = ToInt(body, 0, 2);
                if (page < 1 || page > 5)
                    return Refuse(frame, asked + "нет страницы " + page, 0x52);
                if (action == 'W')
                {
                    pages[page] = body;
                    return Reply(frame, new byte[0], asked + "записана страница клавиш " + page);
                }
                byte[] stored;
                if (!pages.TryGetValue(page, out stored))
                {
                    stored = new byte[pageLength];
                    stored[0] = body[0];
                    stored[1] = body[1];
                }
                return Reply(frame, stored, asked + "прочитана страница клавиш " + page);
            }
            return Refuse(frame, asked + "неизвестное действие или каталог", 0x5F);
        }

        /// <summary>
        /// Отказ весов: действие NoGood, код ошибки последним байтом тела.
        /// </summary>
        private byte[] Refuse(byte[] frame, string said, byte error)
        {
            frame[0] = (byte)'N';
            return Reply(frame, new byte[] { error }, string.Format("{0} - отказ 0x{1:X2}", said, error));
        }

        /// <summary>
        /// Ответ весов с тем же действием, каталогом и адресом, что у посылки.
        /// </summary>
        private byte[] Reply(byte[] frame, byte[] body, string said)
        {
            Console.WriteLine(said);

            byte[] answer = new byte[13 + body.Length];
            Array.Copy(frame, 0, answer, 0, 7);
            answer[7] = (byte)body.Length;
            answer[8] = (byte)(body.Length >> 8);
            answer[9] = 0x3A;
            body.CopyTo(answer, 10);
            answer[10 + body.Length] = 0x3A;
            answer[11 + body.Length] = CheckSum(answer, 11 + body.Length);
            answer[12 + body.Length] = 0x0D;
            return answer;
        }

        /// <summary>
        /// Контрольная сумма байт от адреса до заданного индекса, по модулю 256.
        /// </summary>
        private static byte CheckSum(byte[] data, int end)
        {
            int sum = 0;
            for (int i = 2; i < end; i++)
                sum += data[i];
            return (byte)sum;
        }

        /// <summary>
        /// Число из байт, младший первым.
        /// </summary>
        private static int ToInt(byte[] data, int start, int length)
        {
            int result = 0;
            for (int i = length - 1; i >= 0; i--)
                result = result << 8 | data[start + i];
            return result;
        }
    }
}
