/*
 * Runs a CAS LP scale driver from the console from start to finish. It prints the default TCP/IP
 * parameters and changes two of them. It then opens the default port, writes two articles and one
 * fast-key row, resends one article with its delete flag set, clears the article catalog and
 * closes. Catalog records are passed to the driver as DataRows of named tables. Any
 * DeviceException, ScaleException included, ends the run with exit code 1.
 */
using System;
using System.Data;
using QuaneRen.Devices;
using QuaneRen.Devices.Scales.Cas;
using QuaneRen.Globals.Units;

namespace QuaneRen.Example
{
    /// <summary>
    /// Роль бэк-офиса QuaneRen: загрузить драйвер, настроить его и передать на весы каталоги.
    /// </summary>
    class Program
    {
        static int Main()
        {
            IDevice device = new CasLP();
            ILabelPrintScale scale = (ILabelPrintScale)device;
            // The handler is attached before Open, so every message the driver raises later in the
            // session is printed.
            scale.ScaleMessage += (sender, e) => Console.WriteLine("Сообщение весов: " + e.Message);

            Console.WriteLine(device.DeviceFriendlyName);
            Parameter[] parameters = device.GetDefaultParameters(PortType.TCPIP);
            // A parameter shows its list of allowed values when Values is set; otherwise it shows
            // its MinValue..MaxValue range.
            foreach (Parameter parameter in parameters)
                Console.WriteLine("  {0} = {1} ({2})", parameter.Name, parameter.IntValue,
                    parameter.Values != null ? string.Join(", ", parameter.Values) : parameter.MinValue + ".." + parameter.MaxValue);

            // Indexes 0 and 3 depend on the order in which GetDefaultParameters returns the
            // parameters.
            parameters[0].IntValue = 5; // Точность.
            parameters[3].IntValue = 2; // Страница фиксированных клавиш.
            device.Parameters = parameters;
            Console.WriteLine("Точность 5, фиксированные клавиши на странице 2");

            try
            {
                Port port = device.DefaultPort;
                device.Open(port);
                Console.WriteLine("Весы открыты: {0}:{1}", port.IPAddress, port.Number);

                // Rows.Add below takes its values in this column order.
                DataTable articles = new DataTable("SCALEART");
                articles.Columns.Add("ARTNUM", typeof(int));
                articles.Columns.Add("DELFLAG", typeof(int));
                articles.Columns.Add("ARTTYPE", typeof(int));
                articles.Columns.Add("ARTSNAME", typeof(string));
                articles.Columns.Add("ARTNAME", typeof(string));
                articles.Columns.Add("ARTPRICE", typeof(int));
                articles.Columns.Add("TAREWEIGHT", typeof(int));
                articles.Columns.Add("SHELFLIFE", typeof(int));
                articles.Columns.Add("ETXTID", typeof(int));
                articles.Columns.Add("ETXTTEXT", typeof(string));
                // This is a weighed article with tare, shelf life and extra text. The quantity
                // type is stored as the enum's int value (Wieght = 0).
                articles.Rows.Add(101, 0, (int)Quantity.QuantityTypes.Wieght, null, "Яблоки Антоновка", 8990, 12, 7, 1, "Хранить при +4");
                // This is a piece article (Piece = 1) with a short name. Its null cells leave
                // tare, extra-text id and extra text empty.
                articles.Rows.Add(102, 0, (int)Quantity.QuantityTypes.Piece, "Хлеб", "Хлеб ржаной нарезной", 4500, null, 3, null, null);

                foreach (DataRow article in articles.Rows)
                {
                    scale.WriteDir(article);
                    Console.WriteLine("Записан артикул {0}", article["ARTNUM"]);
                }

                DataTable fastKeys = new DataTable("SCALEFASTKEYS");
                fastKeys.Columns.Add("KEYNUMBER", typeof(int));
                fastKeys.Columns.Add("ARTNUM", typeof(int));
                fastKeys.Columns.Add("DELFLAG", typeof(int));
                // Rows.Add returns the new row, so it can be written at once; this binds key 1 to
                // article 101.
                scale.WriteDir(fastKeys.Rows.Add(1, 101, 0));
                Console.WriteLine("Клавиша 1 -> артикул 101");

                // The same row is written again with DELFLAG set to 1, which this program reports
                // as deleting article 102.
                articles.Rows[1]["DELFLAG"] = 1;
                scale.WriteDir(articles.Rows[1]);
                Console.WriteLine("Удален артикул 102");

                scale.ClearDir("SCALEART");
                Console.WriteLine("Каталог SCALEART очищен");

                device.Close();
                Console.WriteLine("Весы закрыты");
                return 0;
            }
            catch (DeviceException e)
            {
                Console.WriteLine("Ошибка: " + e.Message);
                // Exit code 1 signals a device error, while 0 above signals a completed run.
                return 1;
            }
        }
    }
}
