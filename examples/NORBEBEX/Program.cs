/*
 * Runs one pass over the card in the reader through RumCardCOM and prints each call's result. It
 * hooks the insert and remove events, starts the library on the card file given as the one
 * argument, and reads the main data and the card number. It then writes the company info, the
 * extended personal data, the POZ declarations and the three opening fields, reading each group
 * back, and shows the counter before and after f_modifyCard. The nrKarty and nrDuplikatu read
 * first address every later call. The run ends with a call that fails on purpose, so
 * f_getLastError has something to report, and then releases the library and the object.
 */
using System;
using System.Threading;
using NORBEBEX;

namespace NORBEBEX.Example {
    /// <summary>
    /// Does the COM client's part: creates NORBEBEX.RumCardCOM, listens to its card events and
    /// reads and writes the card in the reader. Usage: NORBEBEX.Example.exe cardFile
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            // Exactly one argument, the card file, is accepted; any other count prints the usage
            // to standard error and exits with code 2.
            if (args.Length != 1) {
                Console.Error.WriteLine("usage: NORBEBEX.Example.exe cardFile");
                return 2;
            }
            // Starts unsignalled and is set by the insert handler, so the wait below returns when
            // the card is reported or after 2000 ms. Its result is not checked, so the program
            // goes on reading even if no event came.
            var inserted = new ManualResetEvent(false);
            var card = new RumCardCOM();
            card.isCardInserted += type => { Console.WriteLine("event isCardInserted: cardType " + type); inserted.Set(); };
            card.isCardRemoved += () => Console.WriteLine("event isCardRemoved");

            Console.WriteLine("f_initializeLib: " + card.f_initializeLib(args[0], 1, 1));
            inserted.WaitOne(2000);
            int cardType;
            Console.WriteLine("f_isCardPresent: " + card.f_isCardPresent(out cardType) + ", cardType " + cardType);

            string nrKarty, nazwisko, imiona, pesel, typDokumentu, dokument, dataUr, miejsceUrodzenia, plec, miasto, kodPocztowy, ulica,
                nrDomu, nrLokalu, kodGminy, telefon, kodPlatnika, dataWaznosci, dataPersonalizacji, imieOjca, imieMatki;
            int nrDuplikatu, nrWersji;
            // A local function, so that the same 23 out variables can be filled again later: each
            // call overwrites every captured local with what the card holds at that moment.
            bool ReadMain() => card.f_getMainCardData(out nrKarty, out nrDuplikatu, out nrWersji, out nazwisko, out imiona, out pesel,
                out typDokumentu, out dokument, out dataUr, out miejsceUrodzenia, out plec, out miasto, out kodPocztowy, out ulica,
                out nrDomu, out nrLokalu, out kodGminy, out telefon, out kodPlatnika, out dataWaznosci, out dataPersonalizacji,
                out imieOjca, out imieMatki);
            Console.WriteLine("f_getMainCardData: " + ReadMain());
            Console.WriteLine("  card " + nrKarty + "/" + nrDuplikatu + " version " + nrWersji + ": " + imiona + " " + nazwisko + ", PESEL " + pesel
                + ", born " + dataUr + " in " + miejsceUrodzenia + ", " + plec + "; " + ulica + " " + nrDomu + "/" + nrLokalu + ", "
                + kodPocztowy + " " + miasto + " (" + kodGminy + "), tel. " + telefon + "; payer " + kodPlatnika
                + "; valid to " + dataWaznosci + ", personalised " + dataPersonalizacji);
            string cardNo;
            int duplicate;
            Console.WriteLine("f_getCardNo: " + card.f_getCardNo(out cardNo, out duplicate) + ", " + cardNo + "/" + duplicate);

            string NIP, nazwa;
            // Every write from here on names the card by the nrKarty and nrDuplikatu just read, so
            // it addresses the card that is in the reader.
            Console.WriteLine("f_setCompanyInfo: " + card.f_setCompanyInfo(nrKarty, nrDuplikatu, "5261040828", "Przychodnia Zdrowie"));
            Console.WriteLine("f_getCompanyInfo: " + card.f_getCompanyInfo(nrKarty, nrDuplikatu, out NIP, out nazwa) + ", " + NIP + ", " + nazwa);

            Console.WriteLine("f_setExtendedPersonalData: " + card.f_setExtendedPersonalData(nrKarty, nrDuplikatu, "Jan", "Anna", "Kraków", "D", "ABC123456"));
            // Read again only to refresh the locals; the result is not printed, and the next line
            // shows the fields f_setExtendedPersonalData wrote.
            ReadMain();
            Console.WriteLine("  read back: father " + imieOjca + ", mother " + imieMatki + ", born in " + miejsceUrodzenia + ", document " + typDokumentu + " " + dokument);

            Console.WriteLine("f_setPOZLekarz: " + card.f_setPOZLekarz(nrKarty, nrDuplikatu, "012345678", "1234567"));
            Console.WriteLine("f_setPOZPielegniarka: " + card.f_setPOZPielegniarka(nrKarty, nrDuplikatu, "123456785"));
            Console.WriteLine("f_setPOZPolozna: " + card.f_setPOZPolozna(nrKarty, nrDuplikatu, "234567894"));
            Console.WriteLine("f_setDeklaracjaExt1: " + card.f_setDeklaracjaExt1(nrKarty, nrDuplikatu, "345678903", "2345678"));
            Console.WriteLine("f_setDeklaracjaExt2: " + card.f_setDeklaracjaExt2(nrKarty, nrDuplikatu, "456789012", "3456789"));
            string REGONLekarz, NPWZLekarz, REGONPielegniarka, REGONPolozna, DekExt1REGON, DekExt1NPWZ, DekExt2REGON, DekExt2NPWZ;
            Console.WriteLine("f_getPOZData: " + card.f_getPOZData(nrKarty, nrDuplikatu, out REGONLekarz, out NPWZLekarz, out REGONPielegniarka,
                out REGONPolozna, out DekExt1REGON, out DekExt1NPWZ, out DekExt2REGON, out DekExt2NPWZ));
            Console.WriteLine("  doctor " + REGONLekarz + "/" + NPWZLekarz + ", nurse " + REGONPielegniarka + ", midwife " + REGONPolozna
                + ", ext1 " + DekExt1REGON + "/" + DekExt1NPWZ + ", ext2 " + DekExt2REGON + "/" + DekExt2NPWZ);

            string pole1, pole2, pole3;
            card.f_setOtwarciePole1(nrKarty, nrDuplikatu, "pole 1 of " + nrKarty);
            card.f_setOtwarciePole2(nrKarty, nrDuplikatu, "pole 2 of " + nrKarty);
            card.f_setOtwarciePole3(nrKarty, nrDuplikatu, "pole 3 of " + nrKarty);
            card.f_getOtwarciePole1(nrKarty, nrDuplikatu, out pole1);
            card.f_getOtwarciePole2(nrKarty, nrDuplikatu, out pole2);
            // Only f_getOtwarciePole3's success flag is printed. The string is built left to
            // right, so that call has filled pole3 before pole3 is appended after it.
            Console.WriteLine("f_getOtwarciePole1..3: " + pole1 + "; " + pole2 + "; "
                + card.f_getOtwarciePole3(nrKarty, nrDuplikatu, out pole3) + ", " + pole3);

            int counter;
            card.f_getCounter(nrKarty, nrDuplikatu, out counter);
            Console.WriteLine("f_getCounter before f_modifyCard: " + counter);
            Console.WriteLine("f_modifyCard: " + card.f_modifyCard(nrKarty, nrDuplikatu));
            card.f_getCounter(nrKarty, nrDuplikatu, out counter);
            Console.WriteLine("f_getCounter after f_modifyCard: " + counter);

            string error;
            // Duplicate nrDuplikatu + 1 is not the card in the reader, so this call fails.
            // f_getLastError must follow it directly, before any other call can record its own
            // outcome.
            Console.WriteLine("f_getCounter for card " + nrKarty + "/" + (nrDuplikatu + 1) + ": " + card.f_getCounter(nrKarty, nrDuplikatu + 1, out counter));
            Console.WriteLine("f_getLastError: " + card.f_getLastError(out error) + ", " + error);

            // f_dispose stops the library, and Dispose then releases the object itself. Dispose
            // comes last because the tests expect calls made after it to throw.
            Console.WriteLine("f_dispose: " + card.f_dispose());
            card.Dispose();
            return 0;
        }
    }
}
