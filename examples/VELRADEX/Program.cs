/*
 * Calls each VFPNet.VELRADEX method once and prints the answers: Test, getPath, GetHash of key and
 * password, and the short and full text for the given error code. With five arguments it also runs
 * koduj on the text, looks up the text for its result code and prints the encoded output. Any
 * argument count other than three or five exits with 2.
 */
using System;

namespace VELRADEX.Example
{
    /// <summary>
    /// Does the COM client's part: creates VFPNet.VELRADEX and prints each answer.
    /// Usage: VELRADEX.Example.exe validationKey password errorCode [text outputFile]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3 && args.Length != 5)
            {
                Console.Error.WriteLine("usage: VELRADEX.Example.exe validationKey password errorCode [text outputFile]");
                return 2;
            }
            var component = new VFPNet.VELRADEX();
            Console.WriteLine("Test: " + component.Test());
            Console.WriteLine("getPath: " + component.getPath());
            Console.WriteLine("GetHash: " + component.GetHash(args[0], args[1]));
            // uint.Parse throws on a negative or non-numeric code.
            uint code = uint.Parse(args[2]);
            Console.WriteLine("getInfoErrorCode: " + component.getInfoErrorCode(code, false));
            Console.WriteLine("getInfoErrorCode full: " + component.getInfoErrorCode(code, true));
            if (args.Length == 5)
            {
                uint result = component.koduj(args[3], args[4]);
                Console.WriteLine("koduj: " + result);
                Console.WriteLine("getInfoErrorCode: " + component.getInfoErrorCode(result, true));
                Console.WriteLine("getEncoded:");
                Console.WriteLine(component.getEncoded());
            }
            return 0;
        }
    }
}
