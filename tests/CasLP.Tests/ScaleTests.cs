/*
 * Drives CasLP through ILabelPrintScale against a CasScale stub and checks the bytes the stub
 * keeps for each PLU and fixed-key page. xUnit builds the class for each test, so the constructor
 * starts a fresh stub on an OS-chosen loopback port with empty Plus and Pages. Dispose closes the
 * driver and stops the stub. Rows are DataTable rows with object columns, and parameters are
 * changed through the device before Open.
 */
using System;
using System.Data;
using System.Text;
using QuaneRen.Globals.Units;
using QuaneRen.Stubs;
using Xunit;

namespace QuaneRen.Devices.Scales.Cas.Tests
{
    /// <summary>
    /// Драйвер с весами-заглушкой на свободном петлевом порту.
    /// </summary>
    public class ScaleTests : IDisposable
    {
        /// <summary>
        /// Port 0 makes the listener take a free port, and Open reads the real one from scale.Port.
        /// </summary>
        private readonly CasScale scale = new CasScale(0);
        private readonly IDevice device = new CasLP();
        private readonly ILabelPrintScale dirs;

        public ScaleTests()
        {
            scale.Start();
            dirs = (ILabelPrintScale)device;
        }

        public void Dispose()
        {
            device.Close();
            scale.Stop();
        }

        private void Open()
        {
            device.Open(new Port(PortType.TCPIP, scale.Port, "127.0.0.1"));
        }

        /// <summary>
        /// Reads all parameters, changes one by position and writes the array back. Positions
        /// follow the keys 1, 4, 6, 5 from GetParameters.
        /// </summary>
        private void SetParameter(int index, int value)
        {
            Parameter[] parameters = device.GetParameters(PortType.TCPIP);
            parameters[index].IntValue = value;
            device.Parameters = parameters;
        }

        /// <summary>
        /// Arguments alternate name and value, so i / 2 is the column index: names at 0, 2 and 4
        /// fill columns 0, 1 and 2. A null value becomes DBNull.Value.
        /// </summary>
        private static DataRow Row(string table, params object[] namesAndValues)
        {
            DataTable data = new DataTable(table);
            for (int i = 0; i < namesAndValues.Length; i += 2)
                data.Columns.Add((string)namesAndValues[i], typeof(object));
            DataRow row = data.NewRow();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row[i / 2] = namesAndValues[i + 1] ?? DBNull.Value;
            return row;
        }

        private static DataRow Article(int code, Quantity.QuantityTypes type, string shortName, string name, int tare, string text)
        {
            // Price 8990, shelf life 7 and DELFLAG 0 are the same for every article built here,
            // and ETXTID is always DBNull.
            return Row("SCALEART", "ARTNUM", code, "DELFLAG", 0, "ARTTYPE", (int)type, "ARTSNAME", shortName, "ARTNAME", name,
                "ARTPRICE", 8990, "TAREWEIGHT", tare, "SHELFLIFE", 7, "ETXTID", null, "ETXTTEXT", text);
        }

        private static DataRow Deleted(int code)
        {
            return Row("SCALEART", "ARTNUM", code, "DELFLAG", 1);
        }

        private static DataRow FixedKey(int key, int code, int delete)
        {
            return Row("SCALEFASTKEYS", "KEYNUMBER", key, "ARTNUM", code, "DELFLAG", delete);
        }

        private static int Int(byte[] data, int start, int length)
        {
            return Consts.ConvertByteArrayToInt(data, start, length);
        }

        [Fact]
        public void OpensAndCloses()
        {
            Open();
            Assert.True(device.IsOpened);

            device.Close();
            Assert.False(device.IsOpened);
        }

        [Fact]
        public void ArticleLandsWithItsFields()
        {
            SetParameter(0, 5);
            SetParameter(1, 30);
            SetParameter(2, 40);
            Open();

            dirs.WriteDir(Article(101, Quantity.QuantityTypes.Wieght, null, "Яблоки", 123, "Хранить при +4"));
            dirs.WriteDir(Article(102, Quantity.QuantityTypes.Piece, "Хлеб", "Хлеб ржаной", 0, null));

            byte[] weighed = scale.Plus[101];
            Assert.Equal(101, Int(weighed, 2, 4));
            Assert.Equal(0x02, weighed[6]);
            // The name field is 85 bytes padded with spaces, and with no short name the full name
            // is used. Code page 1251 is available here because the CasScale constructor
            // registered the code-pages provider.
            Assert.Equal("Яблоки".PadRight(85), Encoding.GetEncoding(1251).GetString(weighed, 7, 85));
            // Offset 94 holds the second parameter (30) for a weighed article. For a piece article
            // it holds the third (40).
            Assert.Equal(30, Int(weighed, 94, 2));
            Assert.Equal(8990, Int(weighed, 113, 4));
            // With the first parameter set to 5, a tare of 123 is stored as 120.
            Assert.Equal(120, Int(weighed, 121, 4));
            Assert.Equal(7, Int(weighed, 135, 4));
            // The text runs from offset 147 up to one zero byte at the end. Its 14 characters give
            // a 162-byte body.
            Assert.Equal("Хранить при +4", Encoding.GetEncoding(1251).GetString(weighed, 147, weighed.Length - 148));
            Assert.Equal(0, weighed[weighed.Length - 1]);

            byte[] piece = scale.Plus[102];
            Assert.Equal(0x01, piece[6]);
            // When both names are given, the short name fills the field instead of the full one.
            Assert.Equal("Хлеб".PadRight(85), Encoding.GetEncoding(1251).GetString(piece, 7, 85));
            Assert.Equal(40, Int(piece, 94, 2));
            // With no text the body ends at 147 bytes and has no zero terminator.
            Assert.Equal(147, piece.Length);
        }

        [Fact]
        public void DeletedArticleLeavesTheScaleAndAMissingOneIsNoError()
        {
            Open();
            dirs.WriteDir(Article(101, Quantity.QuantityTypes.Piece, "Хлеб", "", 0, null));

            dirs.WriteDir(Deleted(101));
            Assert.Empty(scale.Plus);

            // The stub refuses to delete a code it does not hold, with 0x62, yet this second
            // delete must not throw.
            dirs.WriteDir(Deleted(101));
        }

        [Fact]
        public void TooLargeArticleCodeAndUnknownTableAreRefused()
        {
            Open();

            ScaleException tooLarge = Assert.Throws<ScaleException>(() => dirs.WriteDir(Article(1000000, Quantity.QuantityTypes.Piece, "Хлеб", "", 0, null)));
            ScaleException unknown = Assert.Throws<ScaleException>(() => dirs.WriteDir(Row("SCALETARE", "ARTNUM", 1)));

            // 999999 is the largest accepted code. Neither refused row reaches the stub's PLU
            // store.
            Assert.Equal(string.Format(CultureStrings.ArtIdToMuch, 999999), tooLarge.Message);
            Assert.Equal(string.Format(CultureStrings.DirNotSupported, "SCALETARE"), unknown.Message);
            Assert.Empty(scale.Plus);
        }

        [Fact]
        public void FixedKeyLandsAtItsSlotOnTheParameterPageAndIsDeleted()
        {
            // Parameter position 3 chooses the fixed-key page, here page 2.
            SetParameter(3, 2);
            Open();

            dirs.WriteDir(FixedKey(3, 101, 0));
            dirs.WriteDir(FixedKey(144, 999999, 0));
            byte[] page = scale.Pages[2];
            Assert.Equal(580, page.Length);
            Assert.Equal(2, Int(page, 0, 2));
            // Key n is stored as 4 bytes at offset 4 + (n - 1) * 4. Key 3 sits at 12 and key 144
            // at 576, and key 2, never written, reads 0 at offset 8.
            Assert.Equal(101, Int(page, 12, 4));
            Assert.Equal(999999, Int(page, 576, 4));
            Assert.Equal(0, Int(page, 8, 4));

            // The stub keeps each page as the last body written to it. So 999999 still sitting at
            // 576 after this delete means the page sent here carried the other keys.
            dirs.WriteDir(FixedKey(3, 101, 1));
            Assert.Equal(0, Int(scale.Pages[2], 12, 4));
            Assert.Equal(999999, Int(scale.Pages[2], 576, 4));
            Assert.Single(scale.Pages);
        }

        [Fact]
        public void KeyOver144AndPageTheScaleRefusesAreErrors()
        {
            Open();
            // The driver refuses key 145 with the limit 144 in the message.
            ScaleException keyTooLarge = Assert.Throws<ScaleException>(() => dirs.WriteDir(FixedKey(145, 101, 0)));

            SetParameter(3, 6);
            // The stub accepts only pages 1 to 5 and answers page 6 with code 0x52, the code that
            // CasCommandTests maps to NumberIsOver.
            ScaleException pageRefused = Assert.Throws<ScaleException>(() => dirs.WriteDir(FixedKey(1, 101, 0)));

            Assert.Equal(string.Format(CultureStrings.FixedKeyIdToMuch, 144), keyTooLarge.Message);
            Assert.Equal(CultureStrings.NumberIsOver, pageRefused.Message);
            Assert.Empty(scale.Pages);
        }

        [Fact]
        public void ClearDirAndClearAllDirsLeaveNoArticle()
        {
            Open();
            dirs.WriteDir(Article(101, Quantity.QuantityTypes.Piece, "Хлеб", "", 0, null));
            dirs.WriteDir(Article(102, Quantity.QuantityTypes.Piece, "Сыр", "", 0, null));

            // Both clears must leave the stub's PLU store empty. The stub empties it when a PLU
            // write has a 6-byte body that carries code 0.
            dirs.ClearDir("SCALEART");
            Assert.Empty(scale.Plus);

            dirs.WriteDir(Article(103, Quantity.QuantityTypes.Piece, "Молоко", "", 0, null));
            dirs.ClearAllDirs();
            Assert.Empty(scale.Plus);
        }

        [Fact]
        public void OpenDriverReadsNoDirectoryAndHasNoReportsToClear()
        {
            Open();

            // SCALEART is listed and HasDir is true for it, yet ReadDir refuses it. ClearReports
            // on an open driver returns without error.
            ScaleException refused = Assert.Throws<ScaleException>(() => dirs.ReadDir("SCALEART"));
            dirs.ClearReports();

            Assert.Equal(string.Format(CultureStrings.DirNotSupported, "SCALEART"), refused.Message);
        }
    }
}
