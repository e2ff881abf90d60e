// Stand-in for the DALVITIX_KP health-card library, its CT-API card reader and the card, which
// can't be had here. The card in the reader is a text file of name=value lines, one per field,
// named after RumCardCOM's out parameters (plus otwarciePole1..3 and cardType); the name passed to
// f_initializeLib as the CT-API driver names that file. The error codes are this stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DALVITIX_KP {
    public delegate void isCardInsertedEvent(byte cardType);

    public delegate void isCardRemovedEvent();

    public class RumCardKP {
        public const int ErrorNotInitialized = 1;
        public const int ErrorNoCard = 2;
        public const int ErrorWrongCard = 3;
        public const int ErrorNoReader = 4;

        /// <summary>How often the reader is polled for the card coming and going, in milliseconds.</summary>
        const int PollInterval = 200;

        public event isCardInsertedEvent isCardInserted;
        public event isCardRemovedEvent isCardRemoved;

        readonly object sync = new object();
        string cardFile;
        Timer watcher;
        bool cardSeen;
        int lastError;
        string lastErrorDescription = "";

        /// <summary>
        /// ctn and pn are ignored in this stub, which opens no reader and only remembers the file
        /// name, whereas in CT-API they are the card terminal number and port number that CT_init
        /// takes to open a reader.
        /// </summary>
        public bool f_initializeLib(string ctAPIDllName, int ctn, int pn) {
            lock (sync) {
                StopWatching();
                if (string.IsNullOrEmpty(ctAPIDllName)) {
                    return Fail(ErrorNoReader, "No CT-API reader driver named");
                }
                cardFile = ctAPIDllName;
                cardSeen = false;
                watcher = new Timer(_ => Poll(), null, 0, PollInterval);
                return Succeed();
            }
        }

        public bool f_dispose() {
            lock (sync) {
                if (cardFile == null) {
                    return Fail(ErrorNotInitialized, "The library is not initialised");
                }
                StopWatching();
                return Succeed();
            }
        }

        public bool f_isCardPresent(out int cardType) {
            var card = Open();
            cardType = Number(card, "cardType");
            return card != null;
        }

        public int f_getLastError(out string errorDescription) {
            errorDescription = lastErrorDescription;
            return lastError;
        }

        public bool f_getCardNo(out string nrKarty, out int nrDuplikatu) {
            var card = Open();
            nrKarty = Field(card, "nrKarty");
            nrDuplikatu = Number(card, "nrDuplikatu");
            return card != null;
        }

        public bool f_getMainCardData(out string nrKarty, out int nrDuplikatu, out int nrWersji, out string nazwisko, out string imiona, out string pesel,
            out string typDokumentu, out string dokument, out string dataUr, out string miejsceUrodzenia, out string plec,
            out string miasto, out string kodPocztowy, out string ulica, out string nrDomu, out string nrLokalu, out string kodGminy,
            out string telefon, out string kodPlatnika, out string dataWaznosci, out string dataPersonalizacji, out string imieOjca, out string imieMatki) {
            var card = Open();
            nrKarty = Field(card, "nrKarty");
            nrDuplikatu = Number(card, "nrDuplikatu");
            nrWersji = Number(card, "nrWersji");
            nazwisko = Field(card, "nazwisko");
            imiona = Field(card, "imiona");
            pesel = Field(card, "pesel");
            typDokumentu = Field(card, "typDokumentu");
            dokument = Field(card, "dokument");
            dataUr = Field(card, "dataUr");
            miejsceUrodzenia = Field(card, "miejsceUrodzenia");
            plec = Field(card, "plec");
            miasto = Field(card, "miasto");
            kodPocztowy = Field(card, "kodPocztowy");
            ulica = Field(card, "ulica");
            nrDomu = Field(card, "nrDomu");
            nrLokalu = Field(card, "nrLokalu");
            kodGminy = Field(card, "kodGminy");
            telefon = Field(card, "telefon");
            kodPlatnika = Field(card, "kodPlatnika");
            dataWaznosci = Field(card, "dataWaznosci");
            dataPersonalizacji = Field(card, "dataPersonalizacji");
            imieOjca = Field(card, "imieOjca");
            imieMatki = Field(card, "imieMatki");
            return card != null;
        }

        public bool f_getCounter(string nrKarty, int nrDuplikatu, out int counter) {
            var card = Open(nrKarty, nrDuplikatu);
            counter = Number(card, "counter");
            return card != null;
        }

        /// <summary>Records a modification on the card: its counter goes up by one.</summary>
        public bool f_modifyCard(string nrKarty, int nrDuplikatu) {
            var card = Open(nrKarty, nrDuplikatu);
            return Save(card, "counter", (Number(card, "counter") + 1).ToString());
        }

        public bool f_getCompanyInfo(string nrKarty, int nrDuplikatu, out string NIP, out string nazwa) {
            var card = Open(nrKarty, nrDuplikatu);
            NIP = Field(card, "NIP");
            nazwa = Field(card, "nazwa");
            return card != null;
        }

        public bool f_setCompanyInfo(string nrKarty, int nrDuplikatu, string NIP, string nazwa) {
            return Save(Open(nrKarty, nrDuplikatu), "NIP", NIP, "nazwa", nazwa);
        }

        public bool f_setExtendedPersonalData(string nrKarty, int nrDuplikatu, string imieOjca, string imieMatki,
                                       string miejsceUrodzenia, string typDokumentu, string dokument) {
            return Save(Open(nrKarty, nrDuplikatu), "imieOjca", imieOjca, "imieMatki", imieMatki,
                "miejsceUrodzenia", miejsceUrodzenia, "typDokumentu", typDokumentu, "dokument", dokument);
        }

        public bool f_setPOZLekarz(string nrKarty, int nrDuplikatu, string REGONLekarz, string NPWZLekarz) {
            return Save(Open(nrKarty, nrDuplikatu), "REGONLekarz", REGONLekarz, "NPWZLekarz", NPWZLekarz);
        }

        public bool f_setPOZPielegniarka(string nrKarty, int nrDuplikatu, string REGONPielegniarka) {
            return Save(Open(nrKarty, nrDuplikatu), "REGONPielegniarka", REGONPielegniarka);
        }

        public bool f_setPOZPolozna(string nrKarty, int nrDuplikatu, string REGONPolozna) {
            return Save(Open(nrKarty, nrDuplikatu), "REGONPolozna", REGONPolozna);
        }

        public bool f_setDeklaracjaExt1(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt) {
            return Save(Open(nrKarty, nrDuplikatu), "DekExt1REGON", REGONExt, "DekExt1NPWZ", NPWZExt);
        }

        public bool f_setDeklaracjaExt2(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt) {
            return Save(Open(nrKarty, nrDuplikatu), "DekExt2REGON", REGONExt, "DekExt2NPWZ", NPWZExt);
        }

        public bool f_getPOZData(string nrKarty, int nrDuplikatu, out string REGONLekarz, out string NPWZLekarz, out string REGONPielegniarka,
                          out string REGONPolozna, out string DekExt1REGON, out string DekExt1NPWZ, out string DekExt2REGON, out string DekExt2NPWZ) {
            var card = Open(nrKarty, nrDuplikatu);
            REGONLekarz = Field(card, "REGONLekarz");
            NPWZLekarz = Field(card, "NPWZLekarz");
            REGONPielegniarka = Field(card, "REGONPielegniarka");
            REGONPolozna = Field(card, "REGONPolozna");
            DekExt1REGON = Field(card, "DekExt1REGON");
            DekExt1NPWZ = Field(card, "DekExt1NPWZ");
            DekExt2REGON = Field(card, "DekExt2REGON");
            DekExt2NPWZ = Field(card, "DekExt2NPWZ");
            return card != null;
        }

        public bool f_setOtwarciePole1(string nrKarty, int nrDuplikatu, string pole) {
            return Save(Open(nrKarty, nrDuplikatu), "otwarciePole1", pole);
        }

        public bool f_getOtwarciePole1(string nrKarty, int nrDuplikatu, out string pole) {
            return Read(nrKarty, nrDuplikatu, "otwarciePole1", out pole);
        }

        public bool f_setOtwarciePole2(string nrKarty, int nrDuplikatu, string pole) {
            return Save(Open(nrKarty, nrDuplikatu), "otwarciePole2", pole);
        }

        public bool f_getOtwarciePole2(string nrKarty, int nrDuplikatu, out string pole) {
            return Read(nrKarty, nrDuplikatu, "otwarciePole2", out pole);
        }

        public bool f_setOtwarciePole3(string nrKarty, int nrDuplikatu, string pole) {
            return Save(Open(nrKarty, nrDuplikatu), "otwarciePole3", pole);
        }

        public bool f_getOtwarciePole3(string nrKarty, int nrDuplikatu, out string pole) {
            return Read(nrKarty, nrDuplikatu, "otwarciePole3", out pole);
        }

        /// <summary>The fields of the card in the reader, or null with the error set.</summary>
        Dictionary<string, string> Open() {
            string file = cardFile;
            if (file == null) {
                Fail(ErrorNotInitialized, "The library is not initialised");
                return null;
            }
            var card = ReadCard(file);
            if (card == null) {
                Fail(ErrorNoCard, "No card in the reader");
                return null;
            }
            Succeed();
            return card;
        }

        /// <summary>Like Open, but fails unless the card in the reader is the one named.</summary>
        Dictionary<string, string> Open(string nrKarty, int nrDuplikatu) {
            var card = Open();
            if (card != null && (Field(card, "nrKarty") != nrKarty || Number(card, "nrDuplikatu") != nrDuplikatu)) {
                Fail(ErrorWrongCard, "The card in the reader is not card " + nrKarty + "/" + nrDuplikatu);
                return null;
            }
            return card;
        }

        /// <summary>One field of the card named, "" with the error set when that card can't be read.</summary>
        bool Read(string nrKarty, int nrDuplikatu, string name, out string value) {
            var card = Open(nrKarty, nrDuplikatu);
            value = Field(card, name);
            return card != null;
        }

        static Dictionary<string, string> ReadCard(string file) {
            string[] lines;
            try {
                lines = File.ReadAllLines(file);
            } catch (IOException) {
                return null;
            }
            var card = new Dictionary<string, string>();
            foreach (string line in lines) {
                int split = line.IndexOf('=');
                if (split > 0) {
                    card[line.Substring(0, split).Trim()] = line.Substring(split + 1);
                }
            }
            return card;
        }

        /// <summary>Writes the given name, value pairs to the card; false when card is null.</summary>
        bool Save(Dictionary<string, string> card, params string[] namesAndValues) {
            if (card == null) {
                return false;
            }
            for (int i = 0; i < namesAndValues.Length; i += 2) {
                card[namesAndValues[i]] = namesAndValues[i + 1] ?? "";
            }
            File.WriteAllLines(cardFile, card.Select(field => field.Key + "=" + field.Value));
            return true;
        }

        static string Field(Dictionary<string, string> card, string name) {
            string value;
            return card != null && card.TryGetValue(name, out value) ? value : "";
        }

        static int Number(Dictionary<string, string> card, string name) {
            int value;
            return int.TryParse(Field(card, name), out value) ? value : 0;
        }

        /// <summary>Raises isCardInserted when the card file appears and isCardRemoved when it goes.</summary>
        void Poll() {
            lock (sync) {
                if (cardFile == null) {
                    return;
                }
                var card = ReadCard(cardFile);
                if ((card != null) == cardSeen) {
                    return;
                }
                cardSeen = card != null;
                if (cardSeen) {
                    isCardInserted?.Invoke((byte)Number(card, "cardType"));
                } else {
                    isCardRemoved?.Invoke();
                }
            }
        }

        void StopWatching() {
            if (watcher != null) {
                watcher.Dispose();
                watcher = null;
            }
            cardFile = null;
        }

        bool Succeed() {
            lastError = 0;
            lastErrorDescription = "";
            return true;
        }

        bool Fail(int code, string description) {
            lastError = code;
            lastErrorDescription = description;
            return false;
        }
    }
}
