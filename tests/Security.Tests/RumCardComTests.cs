/*
 * Exercises NORBEBEX.RumCardCOM against a card kept as a text file of name=value lines in a
 * temporary folder. xUnit builds a new instance for each test and calls Dispose after it, so every
 * test gets its own folder and its own RumCardCOM. Initialize writes a known card and starts the
 * library on that file. The tests then check reads against the values written, check writes by
 * reading them back or looking in the file, and check failures against the codes
 * DALVITIX_KP.RumCardKP defines. The insert and remove events are tested by creating and deleting
 * the file.
 */
using System;
using System.IO;
using System.Threading;
using NORBEBEX;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Drives NORBEBEX.RumCardCOM as a COM client does, over the stand-in reader whose card is a file.
    /// </summary>
    public class RumCardComTests : IDisposable
    {
        /// <summary>
        /// The card number InsertCard writes; only calls naming it with duplicate 2 match the card
        /// in the reader.
        /// </summary>
        const string Card = "1234567890123456";

        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string cardFile;
        readonly RumCardCOM com = new RumCardCOM();

        public RumCardComTests()
        {
            Directory.CreateDirectory(folder);
            cardFile = Path.Combine(folder, "card.txt");
        }

        public void Dispose()
        {
            com.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>Puts a card in the reader at once, as a whole file.</summary>
        void InsertCard()
        {
            // Written under another name and then moved into place, so a poll of cardFile never
            // finds a half-written file and reports a card with only some of its fields.
            string written = cardFile + ".new";
            File.WriteAllLines(written, new[] {
                "cardType=3", "nrKarty=" + Card, "nrDuplikatu=2", "nrWersji=5", "nazwisko=Wójcik",
                "imiona=Zofia", "pesel=85010112345", "miasto=Łódź", "counter=7", "imieOjca=Adam" });
            File.Move(written, cardFile);
        }

        void Initialize()
        {
            InsertCard();
            Assert.True(com.f_initializeLib(cardFile, 1, 1));
        }

        /// <summary>f_getMainCardData's 23 outputs, in order.</summary>
        object[] MainCardData()
        {
            string nrKarty, nazwisko, imiona, pesel, typDokumentu, dokument, dataUr, miejsceUrodzenia, plec, miasto, kodPocztowy, ulica,
                nrDomu, nrLokalu, kodGminy, telefon, kodPlatnika, dataWaznosci, dataPersonalizacji, imieOjca, imieMatki;
            int nrDuplikatu, nrWersji;
            Assert.True(com.f_getMainCardData(out nrKarty, out nrDuplikatu, out nrWersji, out nazwisko, out imiona, out pesel,
                out typDokumentu, out dokument, out dataUr, out miejsceUrodzenia, out plec, out miasto, out kodPocztowy, out ulica,
                out nrDomu, out nrLokalu, out kodGminy, out telefon, out kodPlatnika, out dataWaznosci, out dataPersonalizacji,
                out imieOjca, out imieMatki));
            // Boxed in out-parameter order: index 3 is nazwisko, 6 typDokumentu, 7 dokument, 9
            // miejsceUrodzenia, 11 miasto, 21 imieOjca and 22 imieMatki. The two ints stay ints,
            // so they compare equal to int literals.
            return new object[] { nrKarty, nrDuplikatu, nrWersji, nazwisko, imiona, pesel, typDokumentu, dokument, dataUr,
                miejsceUrodzenia, plec, miasto, kodPocztowy, ulica, nrDomu, nrLokalu, kodGminy, telefon, kodPlatnika, dataWaznosci,
                dataPersonalizacji, imieOjca, imieMatki };
        }

        int LastError()
        {
            string description;
            int code = com.f_getLastError(out description);
            // Code 0 must come with an empty description, and any other code with a non-empty one.
            Assert.Equal(code == 0, description == "");
            return code;
        }

        [Fact]
        public void ReaderLifecycle()
        {
            int cardType;
            // Before f_initializeLib no card file is known, so this fails with
            // ErrorNotInitialized; an empty driver name is then refused with ErrorNoReader.
            Assert.False(com.f_isCardPresent(out cardType));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorNotInitialized, LastError());
            Assert.False(com.f_initializeLib("", 1, 1));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorNoReader, LastError());

            Initialize();
            Assert.True(com.f_isCardPresent(out cardType));
            Assert.Equal(3, cardType);
            Assert.Equal(0, LastError());

            // f_dispose forgets the card file, so the read after it fails as if the library had
            // never been started, even though the file still exists.
            Assert.True(com.f_dispose());
            string nrKarty;
            int nrDuplikatu;
            Assert.False(com.f_getCardNo(out nrKarty, out nrDuplikatu));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorNotInitialized, LastError());

            com.Dispose();
            // After Dispose, the test expects a call to throw NullReferenceException rather than
            // return false.
            Assert.Throws<NullReferenceException>(() => com.f_isCardPresent(out cardType));
        }

        [Fact]
        public void ReadsCardNumberAndMainData()
        {
            Initialize();
            string nrKarty;
            int nrDuplikatu;
            Assert.True(com.f_getCardNo(out nrKarty, out nrDuplikatu));
            Assert.Equal(Card + "/2", nrKarty + "/" + nrDuplikatu);
            // Fields missing from the card file come back as empty strings and missing numbers as
            // 0, so only the values InsertCard wrote for these fields appear.
            Assert.Equal(new object[] { Card, 2, 5, "Wójcik", "Zofia", "85010112345", "", "", "", "", "", "Łódź",
                "", "", "", "", "", "", "", "", "", "Adam", "" }, MainCardData());
        }

        [Fact]
        public void ModifyCardRaisesTheCounter()
        {
            Initialize();
            int counter;
            Assert.True(com.f_getCounter(Card, 2, out counter));
            Assert.Equal(7, counter);
            // The counter goes from the 7 InsertCard wrote to 8, and the second read shows the
            // change reached the file.
            Assert.True(com.f_modifyCard(Card, 2));
            Assert.True(com.f_getCounter(Card, 2, out counter));
            Assert.Equal(8, counter);
        }

        [Fact]
        public void CompanyInfoIsWrittenToTheCard()
        {
            Initialize();
            string NIP, nazwa;
            Assert.True(com.f_setCompanyInfo(Card, 2, "5261040828", "Przychodnia"));
            Assert.True(com.f_getCompanyInfo(Card, 2, out NIP, out nazwa));
            Assert.Equal("5261040828 Przychodnia", NIP + " " + nazwa);
            // Checks the file itself, where each field is stored as a name=value line.
            Assert.Contains("NIP=5261040828", File.ReadAllLines(cardFile));
        }

        [Fact]
        public void ExtendedPersonalDataReadsBackThroughMainData()
        {
            Initialize();
            Assert.True(com.f_setExtendedPersonalData(Card, 2, "Jan", "Anna", "Kraków", "D", "ABC123456"));
            object[] data = MainCardData();
            // imieOjca replaces the value InsertCard wrote, while nazwisko at index 3 shows that
            // fields not named in the call are kept.
            Assert.Equal(new object[] { "Jan", "Anna", "Kraków", "D", "ABC123456", "Wójcik" },
                new[] { data[21], data[22], data[9], data[6], data[7], data[3] });
        }

        [Fact]
        public void PozDeclarationsReadBack()
        {
            Initialize();
            Assert.True(com.f_setPOZLekarz(Card, 2, "R1", "N1"));
            Assert.True(com.f_setPOZPielegniarka(Card, 2, "R2"));
            Assert.True(com.f_setPOZPolozna(Card, 2, "R3"));
            Assert.True(com.f_setDeklaracjaExt1(Card, 2, "R4", "N4"));
            Assert.True(com.f_setDeklaracjaExt2(Card, 2, "R5", "N5"));
            string REGONLekarz, NPWZLekarz, REGONPielegniarka, REGONPolozna, DekExt1REGON, DekExt1NPWZ, DekExt2REGON, DekExt2NPWZ;
            Assert.True(com.f_getPOZData(Card, 2, out REGONLekarz, out NPWZLekarz, out REGONPielegniarka, out REGONPolozna,
                out DekExt1REGON, out DekExt1NPWZ, out DekExt2REGON, out DekExt2NPWZ));
            Assert.Equal(new[] { "R1", "N1", "R2", "R3", "R4", "N4", "R5", "N5" },
                new[] { REGONLekarz, NPWZLekarz, REGONPielegniarka, REGONPolozna, DekExt1REGON, DekExt1NPWZ, DekExt2REGON, DekExt2NPWZ });
        }

        [Fact]
        public void OpeningFieldsReadBack()
        {
            Initialize();
            string pole1, pole2, pole3;
            Assert.True(com.f_setOtwarciePole1(Card, 2, "jeden"));
            Assert.True(com.f_setOtwarciePole2(Card, 2, "dwa"));
            Assert.True(com.f_setOtwarciePole3(Card, 2, "trzy"));
            Assert.True(com.f_getOtwarciePole1(Card, 2, out pole1));
            Assert.True(com.f_getOtwarciePole2(Card, 2, out pole2));
            Assert.True(com.f_getOtwarciePole3(Card, 2, out pole3));
            Assert.Equal("jeden dwa trzy", pole1 + " " + pole2 + " " + pole3);
        }

        [Fact]
        public void CardCallsFailForAnotherCardOrNoCard()
        {
            Initialize();
            int counter;
            // Duplicate 3 does not match the card's 2, so the call fails with ErrorWrongCard.
            Assert.False(com.f_getCounter(Card, 3, out counter));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorWrongCard, LastError());
            Assert.False(com.f_setCompanyInfo("6543210987654321", 2, "1", "x"));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorWrongCard, LastError());
            // The refused write leaves the file without this NIP line.
            Assert.DoesNotContain("NIP=1", File.ReadAllLines(cardFile));

            File.Delete(cardFile);
            Assert.False(com.f_modifyCard(Card, 2));
            Assert.Equal(DALVITIX_KP.RumCardKP.ErrorNoCard, LastError());
            // With the file gone, the call fails with ErrorNoCard and does not create the file
            // again.
            Assert.False(File.Exists(cardFile));
        }

        [Fact]
        public void CardEventsReachTheClient()
        {
            var inserted = new ManualResetEventSlim();
            var removed = new ManualResetEventSlim();
            byte insertedType = 0;
            com.isCardInserted += cardType => { insertedType = cardType; inserted.Set(); };
            com.isCardRemoved += () => removed.Set();
            // Started before any card file exists; f_initializeLib accepts a missing file, so the
            // first polls see no card and the insertion below is a change that raises
            // isCardInserted.
            Assert.True(com.f_initializeLib(cardFile, 1, 1));

            InsertCard();
            // Polls come every 200 ms, so 5000 ms leaves ample room. The handler sets insertedType
            // before signalling, so it holds type 3 once Wait returns.
            Assert.True(inserted.Wait(5000));
            Assert.Equal(3, insertedType);
            File.Delete(cardFile);
            Assert.True(removed.Wait(5000));
        }
    }
}
