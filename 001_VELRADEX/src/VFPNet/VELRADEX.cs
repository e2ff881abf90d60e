/*
 * Encrypts a caller's string through the native dklib32 library for COM+ callers, and offers a
 * keyed SHA-1 hash helper. A koduj call builds a fresh CallBackFunc, whose constructor writes
 * three keyring files under Config in the current directory. initParams then fills the two static
 * parameter structs and copies them into unmanaged memory, and DK_LoadKeyrings and DK_Encode run
 * in that order, calling back into CallBackFunc, which captures the encoded message. koduj then
 * frees the memory, releases the library, deletes the keyring files and returns an error code that
 * getInfoErrorCode turns into text.
 */
using System;
using System.Web.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using VELRADEX;
namespace VFPNet
{  
		/// <summary>
		/// Derives from ServicedComponent so it can be hosted in COM+. Each instance keeps its own
		/// result and error fields, but the two parameter structs are static and so shared by all
		/// instances, and every koduj call overwrites them.
		/// </summary>
		public class VELRADEX : ServicedComponent
	{	
        /// <summary>
        /// Passed to the library as the opaque lpAppData pointer of both parameter structs; neither
        /// callback reads the AppData argument it gets back.
        /// </summary>
        public static int AppData = 1003309;
        public static TdkLoadKeyringsParam load_params;
        public static TdkEncodeParam enc_params;
        /// <summary>
        /// Recreated on every koduj call; it owns the keyring files and receives the encoded
        /// message through its callbacks.
        /// </summary>
        public CallBackFunc cbf;
        /// <summary>
        /// Unmanaged copies of load_params and enc_params made by initParams; koduj frees both
        /// after the library calls, so they are valid only within one koduj call.
        /// </summary>
        public IntPtr point_load_params;
        public IntPtr point_enc_params;
        public StringBuilder ToEncodeData;
        /// <summary>
        /// Starts empty and, after koduj, holds whatever the encode callback captured, which is
        /// null if the library never reported event 21.
        /// </summary>
        public string EncodeData="";
        /// <summary>
        /// Set only when koduj catches a managed exception and never cleared, so after a later
        /// successful call it still holds the older message; getInfoErrorCode shows it for code
        /// 1111.
        /// </summary>
        public string TryInfoError="";

        /// <summary>
        /// 0 on success, a library code from DK_GetLastError, or 1111 for a managed exception;
        /// koduj returns the same value.
        /// </summary>
        public uint error;
        MachineKeySection machineKey;

		/// <summary>
		/// The section is built in memory, not read from configuration; afterwards only
		/// ValidationKey is used, by GetHash.
		/// </summary>
		public VELRADEX()
		{
            machineKey = new MachineKeySection();
            machineKey.ValidationKey = "364C135DE6D985E63CA03B89C6AEFA88A0F6D9687AEB529B9ADB9C45D9ABDCC59E3F1EFB9014AD938F3C745B3391CB13F024740428D6849236C885BBC165E2F3";
            machineKey.DecryptionKey = "DECRYPTION_KEY_PLACEHOLDER";
            machineKey.Validation = MachineKeyValidation.SHA1;
        }

        public string Test()
		{
            return "OK";
        }

        /// <summary>
        /// Reads two hex digits per byte, so "0A1F" gives { 0x0A, 0x1F }. An odd-length string
        /// drops its last digit, and a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        private byte[] HexToByte(string hexString)   
		{  
			byte[] returnBytes = new byte[hexString.Length / 2];  
			for (int i = 0; i < returnBytes.Length; i++)  
				returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);  
			return returnBytes;  
		}  

		/// <summary>
		/// Returns the Base64 HMAC-SHA1 of the UTF-16LE bytes of ToHashpassword, keyed with the
		/// stored validation key, but only when the caller passes that same key string; otherwise
		/// it returns ".". The digest is 20 bytes, so a match always yields 28 characters, and "ab"
		/// hashes 4 input bytes.
		/// </summary>
		public string GetHash(string validationKey,
								 string ToHashpassword)
		{
			// CompareTo is a culture-sensitive comparison called on validationKey, so a null
			// argument throws NullReferenceException here.
			if (validationKey.CompareTo(machineKey.ValidationKey) == 0)
			{
				HMACSHA1 hmac = new HMACSHA1();
				// The hex key string becomes the raw HMAC key, for example 128 hex digits give 64
				// key bytes.
				hmac.Key = HexToByte(machineKey.ValidationKey);
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.Unicode.GetBytes(ToHashpassword)));
			}
			else return (".");
		}		


        /// <summary>
        /// koduj calls DK_LoadKeyrings before DK_Encode, reads DK_GetLastError right after a false
        /// return, and calls DK_Free afterwards whatever the outcome.
        /// </summary>
        [DllImport("dklib32.dll")]
        public static extern uint DK_GetLastError();
        [DllImport("dklib32.dll")]
        public static extern bool DK_Free();
        [DllImport("dklib32.dll")]
        public static extern bool DK_LoadKeyrings(System.IntPtr TdkLoadKeyringsParam_data);
        [DllImport("dklib32.dll")]
        public static extern bool DK_Encode(System.IntPtr TdkEncodeParam_data);
        
	
        /// <summary>
        /// Encrypts to_code and returns the error code. When to_file is not null, the encoded
        /// message is also written to to_file and other callback events to to_file + ".bad".
        /// Callers read the encoded text afterwards with getEncoded.
        /// </summary>
        public uint koduj(string to_code, string to_file)
        {   
            // Reset so that a successful run returns 0 even after an earlier failure on this
            // instance.
            error = 0;
            // The constructor writes the keyring files, so it must run before initParams points
            // the library at them.
            cbf = new CallBackFunc();
            cbf.file = to_file; 
            // initParams reads this both for the source string and for srcSize.
            ToEncodeData = new StringBuilder(to_code); 
            initParams();
            try
            {
                // DK_Encode is attempted only after the keyrings have loaded; each false return is
                // turned into the library's own error code.
                if (DK_LoadKeyrings(point_load_params))
                {
                    if (!DK_Encode(point_enc_params))
                    { error = DK_GetLastError(); }
                }
                else
                {
                    error = DK_GetLastError();
                }
            }
            catch (Exception ex) 
            {
                // Only exceptions thrown inside the try block land here; 1111 is the code
                // getInfoErrorCode pairs with this message.
                TryInfoError = ex.Message;
                error = 1111;
            }
            // These run after the try/catch, so the unmanaged blocks and the library state are
            // released on success, on library failure and on caught exceptions alike.
            Marshal.FreeHGlobal(point_load_params);
            Marshal.FreeHGlobal(point_enc_params);
            // Called even when DK_LoadKeyrings failed.
            DK_Free();
            // Copied only now, because the message arrives solely through EncodeCallback during
            // DK_Encode.
            EncodeData = cbf.PGP_Message;
            // Removes the keyring files written by the CallBackFunc constructor, so they exist on
            // disk only for the duration of the call.
            cbf.DeleteXksop();
            return error;

        }
        /// <summary>
        /// Returns the message from the last koduj call: empty before any call, null if that call
        /// produced no message.
        /// </summary>
        public string getEncoded() {
            return(EncodeData);
        }

        /// <summary>
        /// Returns the directory under whose Config subfolder the keyring files are written and
        /// looked up.
        /// </summary>
        public string getPath()
        {
          return System.IO.Directory.GetCurrentDirectory();
        }


        /// <summary>
        /// Fills the static structs and copies them into fresh unmanaged blocks; koduj must already
        /// have set cbf and ToEncodeData. Every path is built from the current directory, so it has
        /// to match the one the CallBackFunc constructor used.
        /// </summary>
        private void initParams()
        {
            string path = System.IO.Directory.GetCurrentDirectory();
            load_params.lpszPubring = path + @"\Config\PubXksop.bin";
            load_params.lpszSecring = path + @"\Config\SecXksop.bin";
            load_params.lpszRandseed = path + @"\Config\RandXksop.bin";
            // If the library cannot find the default key with these ids, it reports code 7, as the
            // text in getInfoErrorCode describes.
            load_params.dwDefaultKeyIdA = 3485242045;
            load_params.dwDefaultKeyIdB = 3791514942;
            // The delegate is bound to the current cbf instance, so load events for this call
            // reach the CallBackFunc created in koduj.
            load_params.lpfnLoadKeyringsCallback = new Callback(cbf.LoadKeysCallback);
            load_params.lpAppData = new IntPtr(VELRADEX.AppData);
            // Keys come only from the files above: no smart card and no keyboard input.
            load_params.bUseSmartCard = false;
            load_params.bUseKeyboard = false;
            load_params.dwReaderComIndex = 0;
            // Set from the same Marshal.SizeOf as the block allocated below, so the size the
            // library reads matches the memory it is given.
            load_params.cbSize = Marshal.SizeOf(typeof(TdkLoadKeyringsParam));

            point_load_params = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TdkLoadKeyringsParam)));
            // false because the block is freshly allocated and holds no earlier structure whose
            // fields would need releasing.
            Marshal.StructureToPtr(load_params, point_load_params, false);


            // One recipient, matching nRcpts; if its public key cannot be prepared, the library
            // reports code 24.
            enc_params.Rcpts = "OWNFZ";
            enc_params.nRcpts = 1;
            // Encrypt only: no signature and no compression, and bEncryptDefKey is off.
            enc_params.bEncrypt = true;
            enc_params.bSign = false;
            enc_params.bCompress = false;
            enc_params.bEncryptDefKey = false;
            enc_params.lpSource = ToEncodeData.ToString();
            // Counted in characters of the StringBuilder, so "abc" gives 3.
            enc_params.srcSize = ToEncodeData.Length;
            enc_params.lpfnEncodeCallback = new Callback(cbf.EncodeCallback);
            enc_params.lpAppData = new IntPtr(VELRADEX.AppData);
            enc_params.Reserved = IntPtr.Zero;
            enc_params.lpRcpIds = IntPtr.Zero;
            enc_params.bBinary = 0;
            // Like load_params, the size comes from Marshal.SizeOf (56 bytes in a 32-bit process),
            // and the allocation below uses the same number.
            enc_params.cbSize = Marshal.SizeOf(typeof(TdkEncodeParam));



            point_enc_params = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TdkEncodeParam)));

            Marshal.StructureToPtr(enc_params, point_enc_params, false);
        }

        /// <summary>
        /// Maps a code from koduj to its constant name and, when full is true, appends a
        /// description. For example, 5 gives "ERROR_DK_LOAD_PUBRING" alone, or followed by " -
        /// Error loading pubring file..." when full is true. Codes 0 to 25 are the library's, and
        /// 1111 comes from koduj's catch block.
        /// </summary>
        public string getInfoErrorCode(uint error_code, bool full)
        {
            string to_return="";
                switch(error_code) {
                    case 0:
                        to_return ="ERROR_DK_NO_ERROR";to_return+=((full) ? " - No error":"");
                    break;	                        
                    case 1:
                        to_return ="ERROR_DK_ACCESS_SMARTCARD";to_return+=((full) ? " - Error accessing a Smart-Card":"");
                    break;	                    
                    case 2:
                        to_return ="ERROR_DK_INVALID_PARAMETER";to_return+=((full) ? " - The parameter is incorrect":"");
                    break;                    
                    case 3:
                        to_return ="ERROR_DK_ALREADY_INITIALIZED";to_return+=((full) ? " - The Digital Keys Library is already initialised. Duplicate DK_LoadKeyrings call.":"");
                    break;                    
                    case 4:
                        to_return ="ERROR_DK_DLL_NOT_FOUND";to_return+=((full) ? " - One or more additional DLLs used by the Digital Keys Library could not be found. ":"");
                    break; 					                    
                    case 5:
                        to_return ="ERROR_DK_LOAD_PUBRING";to_return+=((full) ? " - Error loading pubring file. The Win32 API GetLastError function may be called to retrieve the file-specific error code. ":"");
                    break; 					                    
                    case 6:
                        to_return ="ERROR_DK_LOAD_SECRING";to_return+=((full) ? " - Error loading secring file. The Win32 API GetLastError function may be called to retrieve the file-specific error code. ":"");
                    break; 					                    
                    case 7:
                        to_return ="ERROR_DK_NO_DEFAULT_KEY";to_return+=((full) ? " - The DK_ LoadKeyrings could not find the default key whose id was passed in the dwDefaultKeyIdA / dwDefaultKeyIdB members of the TdkLoadKeyringsParam structure.  ":"");
                    break; 					                    
                    case 8:
                        to_return ="ERROR_DK_SC_UNKNOWN_OWNER";to_return+=((full) ? " - The Smart-Card has a key with an id other than that specified in the dwDefaultKeyIdA & dwDefaultKeyIdB members of the TdkLoadKeyringsParam structure when calling DK_LoadKeyrings. Also, the public part of a key from the smart card was not found in the pubring file. ":"");
                    break; 					                    
                    case 9:
                        to_return ="ERROR_DK_SC_DIFF_OWNER";to_return+=((full) ? " - Smart-Card has a key with an id other than that specified in the dwDefaultKeyIdA & dwDefaultKeyIdB members of the TdkLoadKeyringsParam structure when calling DK_LoadKeyrings, but the public part of key from smart card has been found in the pubring file and the information about the key›s owner is available. ":"");
                    break; 					                    
                    case 10:
                        to_return ="ERROR_DK_SC_DRIVER_FAILURE";to_return+=((full) ? " - Smart-Card driver failure. ":"");
                    break; 					                    
                    case 11:
                        to_return ="ERROR_DK_NOT_INITIALIZED";to_return+=((full) ? " - The Digital Keys Library was not initialised. Call DK_LoadKeyrings first. ":"");
                    break; 					                    
                    case 12:
                        to_return ="ERROR_DK_SIGNATURE_FORMAT";to_return+=((full) ? " - The digital signature format is unknown or incompatible with RFC-1991 format. ":"");
                    break; 							                    
                    case 13:
                        to_return ="ERROR_DK_UNKNOWN_SIGNER";to_return+=((full) ? " - Public key, whose secret part was used to sign data, was not found in the pubring file (the lpszPubRing member of the TdkLoadKeyringsParam parameter to the DK_LoadKeyrings function). ":"");
                    break; 					                    
                    case 14:
                        to_return ="ERROR_DK_SECKEY_NOT_FOUND";to_return+=((full) ? " - The DK_Decode function cannot find a secret key that is required to decrypt the data. A key may be found if it exists in a secring file (the lpszSecRing member of the TdkLoadKeyringsParam parameter to the DK_LoadKeyrings function), or in a Smart-Card (the bUseSmartCard member of the TdkLoadKeyringsParam parameter to the DK_LoadKeyrings function). ":"");
                    break; 					                    
                    case 15:
                        to_return ="ERROR_DK_OPEN_SECKEY";to_return+=((full) ? " - Error preparing a secret key. Data integrity error, e.g. corrupted secring file. ":"");
                    break; 					                    
                    case 16:
                        to_return ="ERROR_DK_RECURSION";to_return+=((full) ? " - The recursion is invalid. The Digital Keys Library function has been called from an application-defined call-back procedure. ":"");
                    break; 					                    
                    case 17:
                        to_return ="ERROR_DK_INVALID_ACCESS";to_return+=((full) ? " - Invalid access to a memory location or an unhandled exception has occurred. ":"");
                    break; 					                    
                    case 18:
                        to_return ="ERROR_DK_SIG_REQUIRED";to_return+=((full) ? " - A valid digital signature is required. The bReqSig member of the TdkDecodeParam parameter to the DK_Decode is TRUE, when the source data has no valid digital signature. ":"");
                    break; 					                    
                    case 19:
                        to_return ="ERROR_DK_BAD_DATA_FORMAT";to_return+=((full) ? " - Bad data format. Source data or keyrings have integrity errors or are incompatible with RFC-1991. ":"");
                    break; 					                    
                    case 20:
                        to_return ="ERROR_DK_BAD_ARMOR";to_return+=((full) ? " - Invalid base64-armor. ":"");
                    break; 					                    
                    case 21:
                        to_return ="ERROR_DK_CANT_DECRYPT";to_return+=((full) ? " - Cannot decrypt data. The encrypted data packet has integrity errors or is incompatible with RFC-1991. ":"");
                    break; 					                    
                    case 22:
                        to_return ="ERROR_DK_CANT_SIGN";to_return+=((full) ? " - The Digital Keys Library can't create a digital signature because of an internal error. ":"");
                    break; 					                    
                    case 23:
                        to_return ="ERROR_DK_CANT_ENCRYPT";to_return+=((full) ? " - The Digital Keys Library can't encrypt data because of an internal error. ":"");
                    break; 					                    
                    case 24:
                        to_return ="ERROR_DK_PUBKEY_NOT_FOUND";to_return+=((full) ? " - The DK_Encode function cannot prepare a public key and has called TEncodeCallback with the dkEcEPubKeysNotFound event type. ":"");
                    break; 					                    
                    case 25:
                        to_return ="ERROR_DK_INPUT_CANCELLED";to_return+=((full) ? " - The user has cancelled input of a Smart-Card PIN-code or a secret key passphrase. The application-defined call-back procedure TLoadKeyringsCallback / TEncodeCallback / TDecodeCallback has set bOK to FALSE in the TdkInputPINCode or TdkInputPassphrase structure. ":"");
                    break; 					                    
                    // The full text embeds TryInfoError, so it reflects the last exception caught
                    // on this instance.
                    case 1111:
                        to_return ="NIEZNANY_BŁĄD_PROCESU_SZYROWANIA";to_return+=((full) ? " - wystąpił nie znany błąd wywołania biblioteki szyfrowania. ("+TryInfoError+")":"");
                    break; 					                    
                    // Any other code yields a fixed unknown-code text, whatever the value of full.
                    default:
                        to_return ="Nie znany kod błędu.";
                     break;   

                }

            return (to_return);
        }


        /// <summary>
        /// Owns the keyring files and the library's callbacks for one koduj call. The constructor
        /// writes the files, the callbacks run during DK_LoadKeyrings and DK_Encode, and
        /// DeleteXksop removes the files at the end.
        /// </summary>
        public class CallBackFunc
        {
            /// <summary>
            /// Output file name set by koduj; when null, the callbacks write nothing to disk.
            /// </summary>
            public string file;
            /// <summary>
            /// Set by EncodeCallback on event 21 and null until then.
            /// </summary>
            public string PGP_Message;

            public string path = System.IO.Directory.GetCurrentDirectory();

            /// <summary>
            /// Written as-is by the constructor; with no bytes, the file is created empty.
            /// </summary>
            private byte[] Sec={};

            /// <summary>
            /// Written byte for byte to Config\PubXksop.bin, the file initParams passes as
            /// lpszPubring.
            /// </summary>
            private byte[] Pub={
                0x98, 0x33, 0x04, 0x6B, 0x20, 0xCB, 0x27, 0x16, 0x09, 0x2B, 0x06, 0x01, 0x04, 0x01, 0xDA, 0x47,
                0x0F, 0x01, 0x01, 0x07, 0x40, 0xA0, 0x6A, 0x5E, 0xD7, 0x36, 0x3C, 0xDD, 0xFD, 0xAD, 0xC5, 0x69,
                0x93, 0x59, 0x45, 0x8C, 0xC6, 0x36, 0x1B, 0x99, 0x5F, 0xC6, 0x6B, 0xBE, 0xFC, 0x9B, 0xA7, 0x3C,
                0x6A, 0x73, 0xE9, 0x54, 0x57, 0xB4, 0x05, 0x4F, 0x57, 0x4E, 0x46, 0x5A, 0x88, 0x90, 0x04, 0x13,
                0x16, 0x08, 0x00, 0x38, 0x16, 0x21, 0x04, 0x76, 0xB4, 0xF7, 0xA7, 0x35, 0x29, 0x3D, 0x8B, 0xD0,
                0x2F, 0x57, 0x02, 0xA2, 0x42, 0x37, 0xE1, 0x4A, 0x0C, 0x72, 0xD0, 0x05, 0x02, 0x6B, 0x20, 0xCB,
                0x27, 0x02, 0x1B, 0x03, 0x05, 0x0B, 0x09, 0x08, 0x07, 0x02, 0x06, 0x15, 0x0A, 0x09, 0x08, 0x0B,
                0x02, 0x04, 0x16, 0x02, 0x03, 0x01, 0x02, 0x1E, 0x01, 0x02, 0x17, 0x80, 0x00, 0x0A, 0x09, 0x10,
                0xA2, 0x42, 0x37, 0xE1, 0x4A, 0x0C, 0x72, 0xD0, 0x60, 0xD5, 0x01, 0x00, 0x96, 0x3E, 0xF4, 0x16,
                0x0B, 0xF1, 0x59, 0xA8, 0x15, 0x70, 0x37, 0xF0, 0x36, 0xC2, 0xAD, 0xC5, 0x04, 0x3D, 0xFE, 0x8E,
                0x8E, 0x84, 0xD9, 0x44, 0xBE, 0x6A, 0xF7, 0x71, 0xAC, 0xAC, 0xD3, 0x45, 0x00, 0xFF, 0x69, 0x9F,
                0xA7, 0xB5, 0x48, 0x30, 0x6F, 0x75, 0xCA, 0xF0, 0x20, 0x3E, 0xA8, 0x4D, 0x1D, 0x89, 0xF3, 0xC3,
                0x7A, 0xBB, 0x57, 0xCE, 0xB6, 0xA5, 0xD9, 0x85, 0x1A, 0x1C, 0xC3, 0xBA, 0x97, 0x07, 0xB8, 0x38,
                0x04, 0x6B, 0x20, 0xCB, 0x27, 0x12, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x97, 0x55, 0x01, 0x05,
                0x01, 0x01, 0x07, 0x40, 0xDA, 0x34, 0x49, 0x8E, 0x5C, 0xB2, 0xD9, 0xFB, 0xBE, 0xF6, 0x51, 0xED,
                0x6E, 0x98, 0x0D, 0xD1, 0x7B, 0x0D, 0x77, 0x52, 0x7E, 0xB2, 0x42, 0xC3, 0x0C, 0xCA, 0x95, 0x74,
                0x0A, 0x3F, 0xAE, 0x44, 0x03, 0x01, 0x08, 0x07, 0x88, 0x78, 0x04, 0x18, 0x16, 0x08, 0x00, 0x20,
                0x16, 0x21, 0x04, 0x76, 0xB4, 0xF7, 0xA7, 0x35, 0x29, 0x3D, 0x8B, 0xD0, 0x2F, 0x57, 0x02, 0xA2,
                0x42, 0x37, 0xE1, 0x4A, 0x0C, 0x72, 0xD0, 0x05, 0x02, 0x6B, 0x20, 0xCB, 0x27, 0x02, 0x1B, 0x0C,
                0x00, 0x0A, 0x09, 0x10, 0xA2, 0x42, 0x37, 0xE1, 0x4A, 0x0C, 0x72, 0xD0, 0xC7, 0x91, 0x01, 0x00,
                0xC4, 0xA0, 0x68, 0xBE, 0x61, 0x1E, 0xB9, 0x1D, 0xDF, 0x58, 0x47, 0x34, 0xBA, 0x7A, 0x63, 0x4B,
                0x2C, 0x09, 0x51, 0x05, 0x9C, 0xDA, 0x94, 0x4C, 0x24, 0xC0, 0x11, 0x24, 0x3F, 0xDE, 0xB8, 0xEB,
                0x00, 0xFC, 0x0B, 0xBB, 0xF2, 0xA3, 0xFE, 0xAC, 0xF9, 0xAB, 0x92, 0x77, 0xC3, 0x47, 0xF5, 0x86,
                0x2F, 0x69, 0xAF, 0xF0, 0x74, 0x50, 0x9F, 0x84, 0xAF, 0xAC, 0x5D, 0x92, 0xD2, 0x34, 0x1A, 0xBD,
                0xE6, 0x0E
            };

            private byte[] Rand={};


            /// <summary>
            /// Deletes and rewrites all three files on every construction, so each koduj call
            /// starts from these exact bytes.
            /// </summary>
            public CallBackFunc() {
                string path = System.IO.Directory.GetCurrentDirectory();
                BuffToFile(Sec, path+@"\Config\SecXksop.bin");
                BuffToFile(Pub, path+@"\Config\PubXksop.bin");
                BuffToFile(Rand, path+@"\Config\RandXksop.bin");
            }
            /// <summary>
            /// Each file is checked before deletion, so files that are already gone are simply
            /// skipped.
            /// </summary>
            public void DeleteXksop() {
                string path = System.IO.Directory.GetCurrentDirectory();
                if (System.IO.File.Exists(path+@"\Config\SecXksop.bin")) {
                    System.IO.File.Delete(path+@"\Config\SecXksop.bin");
                }
                if (System.IO.File.Exists(path+@"\Config\PubXksop.bin")) {
                    System.IO.File.Delete(path+@"\Config\PubXksop.bin");
                }
                if (System.IO.File.Exists(path+@"\Config\RandXksop.bin")) {
                    System.IO.File.Delete(path+@"\Config\RandXksop.bin");
                }

            }
            /// <summary>
            /// Only logs: each event is written to file + ".bad" as its number, with ParamA read as
            /// a string and ParamB as an integer.
            /// </summary>
            public void LoadKeysCallback(
                [MarshalAs(UnmanagedType.I4)] int what,
                IntPtr ParamA,
                IntPtr ParamB,
                IntPtr AppData)
            {
                if (file != null)
                {
                    // StrToFile replaces the file, so the .bad file keeps only the latest logged
                    // event from either callback.
                    StrToFile("What: " + what + " paramA:" + Marshal.PtrToStringAuto(ParamA) + " paramB:" + ParamB.ToInt32(), file + ".bad");
                }
            }


            /// <summary>
            /// Event 21 carries the encoded message, with ParamA pointing to the data and ParamB
            /// giving its length; every other event is logged as in LoadKeysCallback.
            /// </summary>
            public void EncodeCallback(
               [MarshalAs(UnmanagedType.I4)] int what,
               IntPtr ParamA,
               IntPtr ParamB,
               IntPtr AppData)
            {
                if (what == 21)
                {
                    // With an explicit length, exactly ParamB bytes are read as ANSI, without
                    // stopping at an embedded null.
                    PGP_Message = Marshal.PtrToStringAnsi(ParamA, ParamB.ToInt32());

                    // PGP_Message keeps its value even when no file is given, so getEncoded still
                    // works without to_file.
                    if (PGP_Message != null && file != null)
                    {
                        StrToFile(PGP_Message, file);
                    }
                }
                else
                {
                    if (file != null)
                    {
                        StrToFile("What: " + what + " paramA:" + Marshal.PtrToStringAuto(ParamA) + " paramB:" + ParamB.ToInt32(), file + ".bad");
                    }
                }
            }


            /// <summary>
            /// Replaces cFileName with the text, written through StreamWriter's default UTF-8
            /// encoding without a byte-order mark.
            /// </summary>
            public static void StrToFile(string cExpression, string cFileName)
            {
                // The delete lets FileMode.CreateNew below succeed; CreateNew throws IOException
                // if the file exists.
                if (System.IO.File.Exists(cFileName))
                {
                    System.IO.File.Delete(cFileName);
                }
                //Utworzenie pliku do zapisu.
                System.IO.FileStream FS = new System.IO.FileStream(cFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
                System.IO.StreamWriter sw = new System.IO.StreamWriter(FS);
                sw.Write(cExpression);
                sw.Flush();
                sw.Close();
                FS.Close();

            }

            /// <summary>
            /// Replaces cFileName with the raw bytes; BinaryWriter.Write(byte[]) adds no length
            /// prefix, so the file size equals the array length.
            /// </summary>
            public static void BuffToFile(byte[] bExpression, string cFileName)
            {
                //Sprawdzenie czy istnieje plik , żeby go wywalić
                if (System.IO.File.Exists(cFileName))
                {
                    System.IO.File.Delete(cFileName);
                }

                //Utworzenie pliku do zapisu.
                System.IO.FileStream FS = new System.IO.FileStream(cFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);

                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(FS);
                bw.Write(bExpression);
                bw.Flush();
                bw.Close();
                FS.Close();
            }

        }



    }
}
