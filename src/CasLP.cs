using System;
using System.Collections.Generic;
using QuaneRen.Devices;
using System.Data;
using QuaneRen.Globals.Units;
using QuaneRen.Globals;
using System.Collections;

namespace QuaneRen.Devices.Scales.Cas
{
    /// <summary>
    /// Driver for label-printing scales reached over TCP/IP only. Open must succeed before any
    /// directory operation.
    /// </summary>
    public class CasLP : ILabelPrintScale, IDevice
    {
        CasLPProtocol scale; //!< Протокол весов.
        bool isOpen; //!< Открыты ли весы.

        /// <summary>
        /// These defaults match GetDefaultParameters, so a fresh instance reports the same values
        /// as the defaults.
        /// </summary>
        int precision = 2; //!< Точность.
        string barCodePrefix = "22"; //!< Префикс штрихкода.
        int barCodeArtCodeLength = 5; //!< Длина кода артикула в штрихкоде.
        int labelNumber = 17; //!< Номер этикетки для печати.
        int labelNumberForNoWeigth = 17; //!< Дополнительный номер этикетки.
        int fixedKeyPage = 1; //!< Номер страницы фиксированных клавиш.

        /// <summary>
        /// Ключи параметров.
        /// </summary>
        private enum ParametersKey : int
        {
            Precision = 1,
            LabelNumber = 4,
            FixedKeyPage = 5,
            LabelNumberForNoWeigth = 6,
        }

        // События. Порядок импользования таков: сначала подписаться на события, затем (после Open) отправлять данные.

        /// <summary>
        /// Сообщения от весов.
        /// </summary>
        public event ScaleMessageEventHandler ScaleMessage;

        /// <summary>
        /// Сообщения от весов.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        protected void OnScaleMessage(string message)
        {
            if (ScaleMessage != null)
                ScaleMessage(this, new ScaleMessageArgs(message));
        }

        /// <summary>
        /// Перечень параметров весов.
        /// </summary>
        /// <param name="portType">Тип порта.</param>
        public Parameter[] GetParameters(PortType portType)
        {
            if (portType != PortType.TCPIP)
                throw new ScaleException(CultureStrings.PortTypeCorrupt);

            return Parameters;
        }

        /// <summary>
        /// Параметры по умолчанию.
        /// </summary>
        public Parameter[] GetDefaultParameters(PortType portType)
        {
            List<Parameter> parameters = new List<Parameter>();

            // Точность
            parameters.Add(new Parameter((int)ParametersKey.Precision, 2, new int[] { 2, 5 }, CultureStrings.Precision));
            
            // Номер этикетки для печати
            parameters.Add(new Parameter((int)ParametersKey.LabelNumber, 17, 1, 100, CultureStrings.LabelNumber));

            // Дополнительный номер этикетки
            parameters.Add(new Parameter((int)ParametersKey.LabelNumberForNoWeigth, 17, 1, 100, CultureStrings.LabelNumberForNoWeigth));

            // Номер страницы на весах для фиксированных клавиш
            parameters.Add(new Parameter((int)ParametersKey.FixedKeyPage, 1, 1, 5, CultureStrings.FixedKeyPage));

            // The port check comes after the list is built, so a non-TCP/IP port still gets an
            // exception and no list.
            if (portType != PortType.TCPIP)
                throw new ScaleException(CultureStrings.PortTypeCorrupt);

            return parameters.ToArray(); 
        }

        /// <summary>
        /// Поддерживается ли данный тип порта?
        /// </summary>
        /// <param name="portType">Тип порта для проверки.</param>
        public  bool IsPortSupported(PortType portType)
        {
            foreach (PortType pt in PortTypes)
                if (pt == portType)
                    return true;

            return false;
        }

        /// <summary>
        /// Открыты ли весы?
        /// </summary>
        public bool IsOpened
        {
            get { return isOpen; }
        }

        /// <summary>
        /// Перечень каталогов с артикулами которые поддерживает данное устройство. 
        /// Особенностью данных каталогов является то, что операции чтение/добавление/удаление для них поддерживается устройством напрямую за одну команду.
        /// </summary>
        public string[] NomDirsList
        {
            get
            {
                ArrayList list = new ArrayList();
                list.Add("SCALEART");
                list.Add("SCALEFASTKEYS");
                return (string[])list.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Перечень каталогов с отчетами, работа с которыми осуществляется путем подсчета контрольных сумм средствами QuaneRen.
        /// </summary>
        public string[] ReportDirsList
        {
            get 
            {
                // Empty, so HasDir accepts only the two names in NomDirsList.
                ArrayList list = new ArrayList();
                return (string[])list.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Записать данные в каталоге.
        /// </summary>
        /// <param name="record">Строка, описывающая каталог в соответствии с его структурой в виде DataRow подлежащие передаче на весы из QuaneRen.</param>
        public void WriteDir(DataRow record)
        {
            if (!IsOpened)
                throw new ScaleException(CultureStrings.DeviceNotOpen);

            if (!HasDir(record.Table.TableName))
                throw new ScaleException(string.Format(CultureStrings.DirNotSupported, record.Table.TableName)); 

            // Every failure, including the unsupported-directory default branch, is logged and
            // rethrown as ScaleException with the original message.
            try
            {
                switch(record.Table.TableName)
                {
                    case "SCALEFASTKEYS":
                        // Записать фиксированную кнопку.
                        WriteFixedKey(record);
                        break;
                    case "SCALEART":
                        // Записать артикул.
                        WriteArticle(record);
                        break;
                    default:
                        throw new ScaleException(string.Format(CultureStrings.DirNotSupported, record.Table.TableName));
                }
            }
            catch (Exception e_)
            {
                Log.Write(e_, this);
                throw new ScaleException(e_.Message, e_);
            }
        }

        /// <summary>
        /// Прочитать данные из каталога.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        /// <returns>Данные каталога.</returns>
        public DataTable ReadDir(string dirName)
        {
            if (!IsOpened)
                throw new ScaleException(CultureStrings.DeviceNotOpen);

            // No directory can be read. A closed device reports DeviceNotOpen first; otherwise
            // every name is rejected.
            throw new ScaleException(string.Format(CultureStrings.DirNotSupported, dirName)); 
        }

        /// <summary>
        /// Поддерживает ли весы данный каталог.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        public bool HasDir(string dirName)
        {
            foreach (string dir in NomDirsList)
                if (dir == dirName)
                    return true;

            foreach (string dir in ReportDirsList)
                if (dir == dirName)
                    return true;

            return false;
        }

        /// <summary>
        /// Удаляет все данные на устройстве.
        /// </summary>
        public void ClearAllDirs()
        {
            // Only the article directory is cleared; fast keys are left on the scale.
            ClearDir("SCALEART");
        }

        /// <summary>
        /// Удалить отчеты.
        /// </summary>
        public void ClearReports()
        {
            // Nothing is cleared; the method only requires that the device is open.
            if (!IsOpened)
                throw new ScaleException(CultureStrings.DeviceNotOpen);
        }

        /// <summary>
        /// Удаляет записи в выбранном каталоге.
        /// </summary>
        /// <param name="dirName">Имя каталога.</param>
        public void ClearDir(string dirName)
        {
            if (!IsOpened)
                throw new ScaleException(CultureStrings.DeviceNotOpen);

            if (!HasDir(dirName))
                throw new ScaleException(string.Format(CultureStrings.DirNotSupported,dirName));

            try
            {
                CasCommand command;
                switch(dirName)
                {
                    case "SCALEART":
                        // Six zero bytes have the shape of the prefix that WriteArticle sends
                        // alone for a deletion: a 2-byte PLU number and a 4-byte article code,
                        // both zero here.
                        command = new CasCommand(Action.Write, DirName.PLU, new byte[6]);
                        break;
                    default:
                        throw new ScaleException(string.Format(CultureStrings.DirNotSupported, dirName));
                }
                scale.SendCommand(command);
            }
            catch (Exception e_)
            {
                Log.Write(e_, this);
                throw new ScaleException(e_.Message, e_);
            }

        }

        #region Свойства

        /// <summary>
        /// ProgID.
        /// </summary>
        public string DeviceName
        {
            get 
            { 
                return "02735483-99E3-4fb8-B1F9-2B05D0805C35"; 
            }
        }

        /// <summary>
        /// Описание устройства. Советуются использовать полный перечень поддерживаемых устройством типов портов, например, 
        /// "Весы Штрих-М - Ethernet, RS-232".
        /// </summary>
        public string DeviceFriendlyName
        {
            get 
            { 
                return CultureStrings.CasLPScaleNativeFriendlyName; 
            }
        }

        /// <summary>
        /// Устройство по умолчанию.
        /// </summary>
        public Port DefaultPort
        {
            // Local default on port 20304; Open accepts only TCP/IP.
            get { return new Port(PortType.TCPIP, 20304, "127.0.0.1"); }
        }

        /// <summary>
        /// Поддерживаемые прибором типы портов.
        /// </summary>
        public PortType[] PortTypes
        {
            get { return new PortType[] {PortType.TCPIP}; }
        }

        /// <summary>
        /// Параметры.
        /// </summary>
        public Parameter[] Parameters
        {
            set
            {
                // Unknown keys are ignored, and values are taken without range checks; the ranges
                // are only declared in the getter.
                foreach (Parameter param in value)
                {
                    switch (param.Key)
                    {
                        case (int)ParametersKey.Precision:
                            precision = param.IntValue;
                            break;
                        case (int)ParametersKey.LabelNumber:
                            labelNumber = param.IntValue;
                            break;
                        case (int)ParametersKey.LabelNumberForNoWeigth:
                            labelNumberForNoWeigth = param.IntValue;
                            break;
                        case (int)ParametersKey.FixedKeyPage:
                            fixedKeyPage = param.IntValue;
                            break;
                    }
                }
            }

            get
            {
                List<Parameter> parameters = new List<Parameter>();

                // Точность
                parameters.Add(new Parameter((int)ParametersKey.Precision, precision, new int[] { 2, 5 }, CultureStrings.Precision));

                // Номер этикетки для печати
                parameters.Add(new Parameter((int)ParametersKey.LabelNumber, labelNumber, 1, 100, CultureStrings.LabelNumber));

                // Дополнительный номер этикетки
                parameters.Add(new Parameter((int)ParametersKey.LabelNumberForNoWeigth, labelNumberForNoWeigth, 1, 100, CultureStrings.LabelNumberForNoWeigth));

                // Номер страницы на весах для фиксированных клавиш
                parameters.Add(new Parameter((int)ParametersKey.FixedKeyPage, fixedKeyPage, 1, 5, CultureStrings.FixedKeyPage));

                return parameters.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Открытие устройства.
        /// </summary>
        /// <param name="port">Порт.</param>
        public void Open(Port port)
        {
            if (port.Type != PortType.TCPIP)
                throw new ScaleException(CultureStrings.PortTypeCorrupt);            

            // Each Open makes a new protocol object. isOpen is set only after the connection
            // succeeds, so a failed Open leaves IsOpened false.
            scale = new CasLPProtocol();
            scale.Open(port);
            isOpen = true;
        }

        /// <summary>
        /// Потушить устройства (вызывать в конце работы, перед Dispose; 
        /// серия таких вызовов пропускается, а при необходимости оборудование переоткрывается).
        /// </summary>
        public void Close()
        {
            // A repeated call does nothing beyond clearing the flag.
            if(isOpen && scale != null)
                scale.Close();
            isOpen = false;
        }

        #region Методы записывающие каталоги

        /// <summary>
        /// Запись артикула на весы.
        /// </summary>
        /// <param name="record">Артикул на записиь.</param>
        private void WriteArticle(DataRow record)
        {
            // ARTNUM must fit in six decimal digits. It is sent twice: in the 6-byte prefix and
            // again in the article field further on.
            int artcode = Convert.ToInt32(record["ARTNUM"]);
            // The PLU number is always 1.
            int pluNumber = 1;

            if (artcode > 999999)
                throw new ScaleException(string.Format(CultureStrings.ArtIdToMuch, 999999));

            //Номер PLU
            List<byte> data = new List<byte>();
            // The body is a fixed sequence of fixed-width fields. Adding, removing or resizing one
            // shifts every field after it.
            data.AddRange(Consts.ConvertIntToByteArray(pluNumber, 2));
            data.AddRange(Consts.ConvertIntToByteArray(artcode, 4));

            // Deletion sends only the PLU number and code. A ScaleException from the scale is
            // logged and ignored; any other exception propagates.
            if (Convert.ToInt32(record["DELFLAG"]) == 1)
            {
                try
                {
                    scale.SendCommand(new CasCommand(Action.Write, DirName.PLU, data.ToArray()));
                }
                catch (ScaleException e)
                {
                    Log.Write(e, this);
                }

                return;            
            }


            // ARTTYPE is an integer cast to Quantity.QuantityTypes. Only Wieght gets 0x02; every
            // other type gets 0x01.
            Quantity.QuantityTypes quantityType = (Quantity.QuantityTypes)Convert.ToInt32(record["ARTTYPE"]);
            // Штучный ли артикул?
            data.Add(quantityType == Quantity.QuantityTypes.Wieght ? (byte)0x02 : (byte)0x01);
            
            //Имя артикула.
            string artname = "";
            // The short name is preferred; ARTNAME is used when ARTSNAME is DBNull or empty.
            if (record["ARTSNAME"] is DBNull || ((string)record["ARTSNAME"]).Length == 0)
                artname = (string)record["ARTNAME"];
            else
                artname = (string)record["ARTSNAME"];

            // The name is forced to exactly 85 characters so the three slices below (40, 40 and 5)
            // never go out of range. For example, a 10-character name gets 75 spaces.
            if(artname.Length > 85) artname = artname.Substring(0, 85);
            if(artname.Length < 85) artname += new String(' ', 85 - artname.Length);

            data.AddRange(Consts.ConvertStringToByteArray(artname.Substring(0, 40)));
            data.AddRange(Consts.ConvertStringToByteArray(artname.Substring(40, 40)));
            data.AddRange(Consts.ConvertStringToByteArray(artname.Substring(80, 5)));            

            //Шаг ввода веса
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));

            // Weighed articles use labelNumber; all others use labelNumberForNoWeigth.
            data.AddRange(Consts.ConvertIntToByteArray(quantityType == Quantity.QuantityTypes.Wieght ? labelNumber : labelNumberForNoWeigth, 2));

            // Тара
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));

            //Дата истечения срока годности
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));

            //Тип маркировки (0: Внутренний; 1: EAN13 код)
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            //Цена = 0
            data.AddRange(Consts.ConvertIntToByteArray(0, 4));

            //Артикул
            data.AddRange(Consts.ConvertIntToByteArray(artcode, 4));

            //Ориентировочная масса товара.
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));

            //Формат за держки показа массы и стоимости
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            //Число разделов (Min./Max.)
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            //Цена
            data.AddRange(Consts.ConvertIntToByteArray(Convert.ToInt32(record["ARTPRICE"]), 4));

            //Специальная
            data.AddRange(Consts.ConvertIntToByteArray(0, 4));

            int tareWeigth = 0;
            // A DBNull tare is sent as 0.
            if (!(record["TAREWEIGHT"] is DBNull))
                tareWeigth = Convert.ToInt32(record["TAREWEIGHT"]);
            // Округление тары.
            data.AddRange(Consts.ConvertIntToByteArray(RoundTare(tareWeigth), 4));

            //Премиум 1,2 тип
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            //Срок годности
            int shelflife = 0;
            // A DBNull shelf life is sent as 0.
            if (!(record["SHELFLIFE"] is DBNull))
                shelflife = Convert.ToInt32(record["SHELFLIFE"]);
            data.AddRange(Consts.ConvertIntToByteArray(shelflife, 4));            
            

            //Единица отсчета срока годности (Час / День / Месяц / Год)
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            //Доп. текст
            int indMessageNumber = 0;
            if (!(record["ETXTID"] is DBNull))
                indMessageNumber = Convert.ToInt32(record["ETXTID"]);
            
            if (indMessageNumber > 100)
                indMessageNumber = 0;            

            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 1));

            // Добавление текста.
            if (!(record["ETXTTEXT"] is DBNull))
            {
                string addText = (string)record["ETXTTEXT"];
                // Empty or DBNull text appends nothing, so the body ends after the fixed fields.
                // Otherwise at most 299 characters and a zero terminator follow.
                if (!String.IsNullOrEmpty(addText))
                {                  
                    if (addText.Length > 299)
                        addText = addText.Substring(0, 299);
                    data.AddRange(Consts.ConvertStringToByteArray(addText));
                    data.Add(0);   
                }
            }

            scale.SendCommand(new CasCommand(Action.Write, DirName.PLU, data.ToArray()));
        }

        /// <summary>
        /// Запись фиксированной клавиши на весы.
        /// </summary>
        /// <param name="record">Фиксированная клавиша.</param>
        private void WriteFixedKey(DataRow record)
        {
            // Читаем страницу.
            List<byte> data = new List<byte>();
            // The page is read first because the write below sends the whole page back with one
            // slot changed. The read body is the page number followed by a 2-byte zero.
            data.AddRange(Consts.ConvertIntToByteArray(fixedKeyPage, 2));
            data.AddRange(Consts.ConvertIntToByteArray(0, 2));

            CasCommand answerForRead = 
                scale.SendCommand(new CasCommand(Action.Read, DirName.SpeedKey, data.ToArray()));

            int keyNum = Convert.ToInt32(record["KEYNUMBER"]);

            // Only the upper bound of 144 (18 keys times 8) is checked, and only after the page
            // has been read.
            if (keyNum > 18*8)
                throw new ScaleException(string.Format(CultureStrings.FixedKeyIdToMuch, 18*8));

            int artCode = Convert.ToInt32(record["ARTNUM"]);
            // Deleting a key writes article code 0 into its slot.
            if (Convert.ToInt32(record["DELFLAG"]) == 1)
                artCode = 0;
            
            if (artCode > 999999)
                throw new ScaleException(string.Format(CultureStrings.ArtIdToMuch, 999999));

            data.Clear();
            data.AddRange(answerForRead.Body);

            byte[] artCodeB = Consts.ConvertIntToByteArray(artCode, 4);

            // The first 4 bytes of the read body are kept as read, then each key takes 4 bytes.
            // Key 1 maps to bytes 4..7 and key 144 to bytes 576..579, so the read page must hold
            // at least 580 bytes for that key.
            int start = 4 + (keyNum - 1) * 4;
            data[start] = artCodeB[0];
            data[start + 1] = artCodeB[1];
            data[start + 2] = artCodeB[2];
            data[start + 3] = artCodeB[3];

            scale.SendCommand(new CasCommand(Action.Write, DirName.SpeedKey, data.ToArray()));
        }

        /// <summary>
        /// Записать дополнительный текст. 
        /// </summary>
        /// <param name="record">Дополнительный текст.</param>
        private void WriteExtendedText(DataRow record)
        {
            int indMessageNumber = Convert.ToInt32(record["ETXTID"]);

            List<byte> data = new List<byte>();
            data.AddRange(Consts.ConvertIntToByteArray(indMessageNumber, 4));

            if (Convert.ToInt32(record["DELFLAG"]) == 1)
            {
                try
                {
                    scale.SendCommand(new CasCommand(Action.Write, DirName.IndirectMessage, data.ToArray()));
                }
                catch (ScaleException e)
                {
                    Log.Write(e, this);
                }  
                return;              
            }

            // Дополнительный текст.
            if (!(record["ETXTTEXT"] is DBNull))
            {
                string addText = (string)record["ETXTTEXT"];
                if(!string.IsNullOrEmpty(addText))
                {
                    if(addText.Length > 400)
                        addText = addText.Substring(0, 400);
                    data.AddRange(Consts.ConvertStringToByteArray(addText));   
                    data.Add(0);
                }
            }

            scale.SendCommand(new CasCommand(Action.Write, DirName.IndirectMessage, data.ToArray()));
        }

        /// <summary>
        /// Записать тару. 
        /// </summary>
        /// <param name="record">Тара.</param>
        private void WriteTare(DataRow record)
        {
        }
        #endregion

        /// <summary>
        /// Округлить тару.
        /// </summary>
        /// <param name="tareWeigth">Неокругленный вес тары.</param>
        /// <returns>Округленный вес тары.</returns>
        private int RoundTare(int tareWeigth)
        {
            // With precision 5, a tare of 13 gives modulo 3 and is sent as 10; a multiple of the
            // precision comes back unchanged. Adding precision first keeps modulo non-negative for
            // tares down to minus precision.
            int modulo = (precision + tareWeigth) % precision;

            if (modulo != 0)
            {
                if(precision/modulo > 0)
                    tareWeigth -= modulo;
                else
                    tareWeigth += precision - modulo;
            }

            return tareWeigth;
        }      
    }
}
