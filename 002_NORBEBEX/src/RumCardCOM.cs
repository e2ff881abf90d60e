/*
 * Exposes card operations to COM clients through a late-bound dispatch interface. Every operation
 * is forwarded unchanged to one RumCardKP instance. Insertion and removal notifications from that
 * instance are re-raised as COM connection-point events. The instance is created in the
 * constructor and released by Dispose, which then sets it to null. After Dispose, any forwarding
 * method throws instead of reaching the card layer. Each method returns exactly what RumCardKP
 * returns, including its out values; the wrapper adds no checks or conversions of its own.
 */
using System;
using System.Runtime.InteropServices;
using DALVITIX_KP;

namespace NORBEBEX {
    /// <summary>
    /// The GUID identifies this interface in the COM registration. Changing it makes clients built
    /// against the registered interface stop resolving it.
    /// </summary>
    [Guid("D7A5E3D5-D03C-451F-BE79-5769B339B429")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface RumCardCOMInterface {
        /// <summary>
        /// Late-bound clients may cache these dispatch numbers. Keep each number bound to the same
        /// method when adding or reordering members.
        /// </summary>
        [DispId(1)]
        bool f_getCardNo(out string nrKarty, out int nrDuplikatu);
        /// <summary>
        /// Returns all main data fields through out parameters in a single call. Callers should
        /// check the bool result before trusting the outputs.
        /// </summary>
        [DispId(2)]
        bool f_getMainCardData(out string nrKarty, out int nrDuplikatu, out int nrWersji, out string nazwisko, out string imiona,
            out string pesel, out string typDokumentu, out string dokument, out string dataUr, out string miejsceUrodzenia, out string plec,
            out string miasto, out string kodPocztowy, out string ulica, out string nrDomu, out string nrLokalu, out string kodGminy,
            out string telefon, out string kodPlatnika, out string dataWaznosci, out string dataPersonalizacji, out string imieOjca, out string imieMatki);
        [DispId(3)]
        bool f_getCounter(string nrKarty, int nrDuplikatu, out int counter);
        [DispId(4)]
        bool f_modifyCard(string nrKarty, int nrDuplikatu);
        [DispId(5)]
        bool f_getCompanyInfo(string nrKarty, int nrDuplikatu, out string NIP, out string nazwa);
        [DispId(6)]
        bool f_setCompanyInfo(string nrKarty, int nrDuplikatu, string NIP, string nazwa);
        [DispId(7)]
        bool f_setExtendedPersonalData(string nrKarty, int nrDuplikatu, string imieOjca, string imieMatki,
                                       string miejsceUrodzenia, string typDokumentu, string dokument);
        [DispId(8)]
        bool f_setPOZLekarz(string nrKarty, int nrDuplikatu, string REGONLekarz, string NPWZLekarz);
        [DispId(9)]
        bool f_setPOZPielegniarka(string nrKarty, int nrDuplikatu, string REGONPielegniarka);
        [DispId(10)]
        bool f_setPOZPolozna(string nrKarty, int nrDuplikatu, string REGONPolozna);
        [DispId(11)]
        bool f_setDeklaracjaExt1(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt);
        [DispId(12)]
        bool f_setDeklaracjaExt2(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt);
        [DispId(13)]
        bool f_getPOZData(string nrKarty, int nrDuplikatu, out string REGONLekarz, out string NPWZLekarz, out string REGONPielegniarka,
                          out string REGONPolozna, out string DekExt1REGON, out string DekExt1NPWZ, out string DekExt2REGON, out string DekExt2NPWZ);
        [DispId(14)]
        bool f_setOtwarciePole1(string nrKarty, int nrDuplikatu, string pole);
        [DispId(15)]
        bool f_getOtwarciePole1(string nrKarty, int nrDuplikatu, out string pole);
        [DispId(16)]
        bool f_setOtwarciePole2(string nrKarty, int nrDuplikatu, string pole);
        [DispId(17)]
        bool f_getOtwarciePole2(string nrKarty, int nrDuplikatu, out string pole);
        [DispId(18)]
        bool f_setOtwarciePole3(string nrKarty, int nrDuplikatu, string pole);
        [DispId(19)]
        bool f_getOtwarciePole3(string nrKarty, int nrDuplikatu, out string pole);
        /// <summary>
        /// Unlike most members, this one takes no card number and duplicate number. It only reports
        /// presence and a numeric card type.
        /// </summary>
        [DispId(20)]
        bool f_isCardPresent(out int cardType);
        [DispId(21)]
        bool f_initializeLib(string ctAPIDllName, int ctn, int pn);
        [DispId(22)]
        bool f_dispose();
        /// <summary>
        /// Unlike the other members, this returns an int code instead of a bool. The text comes
        /// back through the out parameter.
        /// </summary>
        [DispId(23)]
        int f_getLastError(out string errorDescription);
    }
    

    /// <summary>
    /// Outgoing event interface for COM clients. The method names here must match the event names
    /// declared on RumCardCOM, because COM maps each source method to the event of the same name.
    /// </summary>
    [Guid("EED3E84E-8F49-42F6-8187-78037CA3D187")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface RumCardCOMEvents {
        /// <summary>
        /// The card type arrives as a byte here, while f_isCardPresent reports it as an int.
        /// </summary>
        void isCardInserted(byte cardType);
        void isCardRemoved();
    }
    

    /// <summary>
    /// With ClassInterfaceType.None, no automatic class interface is generated. COM clients reach
    /// the object only through RumCardCOMInterface and the RumCardCOMEvents source interface.
    /// </summary>
    [Guid("DB8EF2FB-DCCB-47B0-B094-9B079595694F")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(RumCardCOMEvents))]
    public class RumCardCOM : RumCardCOMInterface, IDisposable {
        /// <summary>
        /// The single backing instance that every COM call goes through. It is null only after
        /// Dispose has run.
        /// </summary>
        private RumCardKP _kp;
        /// <summary>
        /// Creates the backing instance and subscribes to its events before any COM method can run,
        /// so notifications are relayed for this object's whole lifetime.
        /// </summary>
        public RumCardCOM() {
            _kp = new RumCardKP();
            _kp.isCardInserted += OnCardInserted;
            _kp.isCardRemoved += OnCardRemoved;
        }
        

        [ComVisible(true)]
        public bool f_getCardNo(out string nrKarty, out int nrDuplikatu) {
            return _kp.f_getCardNo(out nrKarty, out nrDuplikatu);
        }
        [ComVisible(true)]
        public bool f_getMainCardData(out string nrKarty, out int nrDuplikatu, out int nrWersji, out string nazwisko, out string imiona, out string pesel,
            out string typDokumentu, out string dokument, out string dataUr, out string miejsceUrodzenia, out string plec,
            out string miasto, out string kodPocztowy, out string ulica, out string nrDomu, out string nrLokalu, out string kodGminy,
            out string telefon, out string kodPlatnika, out string dataWaznosci, out string dataPersonalizacji, out string imieOjca, out string imieMatki) {
            return _kp.f_getMainCardData(out nrKarty, out nrDuplikatu, out nrWersji, out nazwisko, out imiona, out pesel,
                out typDokumentu, out dokument, out dataUr, out miejsceUrodzenia, out plec, out miasto, out kodPocztowy,
                out ulica, out nrDomu, out nrLokalu, out kodGminy, out telefon, out kodPlatnika, out dataWaznosci,
                out dataPersonalizacji, out imieOjca, out imieMatki);
        }
        [ComVisible(true)]
        public bool f_getCounter(string nrKarty, int nrDuplikatu, out int counter) {
            return _kp.f_getCounter(nrKarty, nrDuplikatu, out counter);
        }
        [ComVisible(true)]
        public bool f_modifyCard(string nrKarty, int nrDuplikatu) {
            return _kp.f_modifyCard(nrKarty, nrDuplikatu);
        }
        [ComVisible(true)]
        public bool f_getCompanyInfo(string nrKarty, int nrDuplikatu, out string NIP, out string nazwa) {
            return _kp.f_getCompanyInfo(nrKarty, nrDuplikatu, out NIP, out nazwa);
        }
        [ComVisible(true)]
        public bool f_setCompanyInfo(string nrKarty, int nrDuplikatu, string NIP, string nazwa) {
            return _kp.f_setCompanyInfo(nrKarty, nrDuplikatu, NIP, nazwa);
        }
        [ComVisible(true)]
        public bool f_setExtendedPersonalData(string nrKarty, int nrDuplikatu, string imieOjca, string imieMatki,
                                       string miejsceUrodzenia, string typDokumentu, string dokument) {
            return _kp.f_setExtendedPersonalData(nrKarty, nrDuplikatu, imieOjca, imieMatki,
                                       miejsceUrodzenia, typDokumentu, dokument);
        }
        [ComVisible(true)]
        public bool f_setPOZLekarz(string nrKarty, int nrDuplikatu, string REGONLekarz, string NPWZLekarz) {
            return _kp.f_setPOZLekarz(nrKarty, nrDuplikatu, REGONLekarz, NPWZLekarz);
        }
        [ComVisible(true)]
        public bool f_setPOZPielegniarka(string nrKarty, int nrDuplikatu, string REGONPielegniarka) {
            return _kp.f_setPOZPielegniarka(nrKarty, nrDuplikatu, REGONPielegniarka);
        }
        [ComVisible(true)]
        public bool f_setPOZPolozna(string nrKarty, int nrDuplikatu, string REGONPolozna) {
            return _kp.f_setPOZPolozna(nrKarty, nrDuplikatu, REGONPolozna);
        }
        [ComVisible(true)]
        public bool f_setDeklaracjaExt1(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt) {
            return _kp.f_setDeklaracjaExt1(nrKarty, nrDuplikatu, REGONExt, NPWZExt);
        }
        [ComVisible(true)]
        public bool f_setDeklaracjaExt2(string nrKarty, int nrDuplikatu, string REGONExt, string NPWZExt) {
            return _kp.f_setDeklaracjaExt2(nrKarty, nrDuplikatu, REGONExt, NPWZExt);
        }
        [ComVisible(true)]
        public bool f_getPOZData(string nrKarty, int nrDuplikatu, out string REGONLekarz, out string NPWZLekarz, out string REGONPielegniarka,
                          out string REGONPolozna, out string DekExt1REGON, out string DekExt1NPWZ, out string DekExt2REGON, out string DekExt2NPWZ) {
            return _kp.f_getPOZData(nrKarty, nrDuplikatu, out REGONLekarz, out NPWZLekarz, out REGONPielegniarka,
                          out REGONPolozna, out DekExt1REGON, out DekExt1NPWZ, out DekExt2REGON, out DekExt2NPWZ);
        }
        [ComVisible(true)]
        public bool f_setOtwarciePole1(string nrKarty, int nrDuplikatu, string pole) {
            return _kp.f_setOtwarciePole1(nrKarty, nrDuplikatu, pole);
        }
        [ComVisible(true)]
        public bool f_getOtwarciePole1(string nrKarty, int nrDuplikatu, out string pole) {
            return _kp.f_getOtwarciePole1(nrKarty, nrDuplikatu, out pole);
        }
        [ComVisible(true)]
        public bool f_setOtwarciePole2(string nrKarty, int nrDuplikatu, string pole) {
            return _kp.f_setOtwarciePole2(nrKarty, nrDuplikatu, pole);
        }
        [ComVisible(true)]
        public bool f_getOtwarciePole2(string nrKarty, int nrDuplikatu, out string pole) {
            return _kp.f_getOtwarciePole2(nrKarty, nrDuplikatu, out pole);
        }
        [ComVisible(true)]
        public bool f_setOtwarciePole3(string nrKarty, int nrDuplikatu, string pole) {
            return _kp.f_setOtwarciePole3(nrKarty, nrDuplikatu, pole);
        }
        [ComVisible(true)]
        public bool f_getOtwarciePole3(string nrKarty, int nrDuplikatu, out string pole) {
            return _kp.f_getOtwarciePole3(nrKarty, nrDuplikatu, out pole);
        }
        [ComVisible(true)]
        public bool f_isCardPresent(out int cardType) {
            return _kp.f_isCardPresent(out cardType);
        }
        [ComVisible(true)]
        public bool f_initializeLib(string ctAPIDllName, int ctn, int pn) {
            return _kp.f_initializeLib(ctAPIDllName, ctn, pn);
        }
        [ComVisible(true)]
        public bool f_dispose() {
            return _kp.f_dispose();
        }
        [ComVisible(true)]
        public int f_getLastError(out string errorDescription) {
            return _kp.f_getLastError(out errorDescription);
        }
        /// <summary>
        /// COM clients subscribe to this event through the connection point declared by
        /// ComSourceInterfaces. The event stays null while no client has connected.
        /// </summary>
        public event isCardInsertedEvent isCardInserted;

        public event isCardRemovedEvent isCardRemoved;

        /// <summary>
        /// Relays the card type from RumCardKP to COM subscribers unchanged.
        /// </summary>
        private void OnCardInserted(byte cardType) {
            // Without this check, an insertion with no connected client would throw
            // NullReferenceException inside the RumCardKP callback.
            if (isCardInserted != null) {
                isCardInserted(cardType);
            }
        }

        /// <summary>
        /// Relays removal from RumCardKP to COM subscribers, with the same null guard as insertion.
        /// </summary>
        private void OnCardRemoved() {
            if (isCardRemoved != null) {
                isCardRemoved();
            }
        }

        /// <summary>
        /// Safe to call twice: the second call finds _kp null and does nothing. Any exception from
        /// f_dispose is swallowed, so Dispose itself never throws from that step.
        /// </summary>
        public void Dispose() {
            if(_kp != null) {
                try {
                    // The bool result is ignored here, so a failed release is not reported to the
                    // caller.
                    _kp.f_dispose();
                } catch(Exception) { 
                }
            }
            // Runs even if f_dispose threw. After this, every forwarding method dereferences null
            // and throws, so Dispose must be the last call on the object.
            _kp = null;
        }
    }
}
