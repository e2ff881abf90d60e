/*
 * Checks VFPNet.VELRADEX's answers: the Test reply, GetHash against a known value and against
 * wrong keys, the short and full error texts, getPath, and koduj's encryption, proved by
 * decrypting its output with gpg. Each test instance moves into its own temporary working
 * directory, then moves back and deletes it in Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test runs in a fresh working directory, since koduj builds its keyring paths from it.
    /// </summary>
    public class VelradexTests : IDisposable
    {
        // The key the component is deployed with (VELRADEX's constructor); callers pass it to GetHash.
        const string ValidationKey = "364C135DE6D985E63CA03B89C6AEFA88A0F6D9687AEB529B9ADB9C45D9ABDCC59E3F1EFB9014AD938F3C745B3391CB13F024740428D6849236C885BBC165E2F3";

        readonly VFPNet.VELRADEX component = new VFPNet.VELRADEX();
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the directory in
        /// effect before the constructor changes it.
        /// </summary>
        readonly string previousDirectory = Directory.GetCurrentDirectory();
        readonly string workDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public VelradexTests()
        {
            Directory.CreateDirectory(workDirectory);
            Directory.SetCurrentDirectory(workDirectory);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(workDirectory, true);
        }

        [Fact]
        public void TestAnswersOk()
        {
            Assert.Equal("OK", component.Test());
        }

        [Fact]
        public void GetHashIsHmacSha1OfUtf16PasswordOnlyForTheRightKey()
        {
            // Computed outside the project: Base64(HMAC-SHA1(key, UTF-16LE("Zażółć"))).
            Assert.Equal("4mdCtdk3P74sUesLtJQlMLdBLJM=", component.GetHash(ValidationKey, "Zażółć"));
            // A key that differs only in letter case, or an empty key, gives "." instead of a
            // hash.
            Assert.Equal(".", component.GetHash(ValidationKey.ToLowerInvariant(), "Zażółć"));
            Assert.Equal(".", component.GetHash("", "Zażółć"));
        }

        [Fact]
        public void GetInfoErrorCodeNamesCodes()
        {
            Assert.Equal("ERROR_DK_PUBKEY_NOT_FOUND", component.getInfoErrorCode(24, false));
            Assert.StartsWith("ERROR_DK_PUBKEY_NOT_FOUND - The DK_Encode function cannot prepare", component.getInfoErrorCode(24, true));
            Assert.Equal("NIEZNANY_BŁĄD_PROCESU_SZYROWANIA", component.getInfoErrorCode(1111, false));
            // With TryInfoError set, the full text for 1111 ends with that value in parentheses.
            component.TryInfoError = "library missing";
            Assert.EndsWith("(library missing)", component.getInfoErrorCode(1111, true));
            // Code 26 has no name of its own and gets the same text in both the short and the full
            // form.
            Assert.Equal("Nie znany kod błędu.", component.getInfoErrorCode(26, false));
            Assert.Equal("Nie znany kod błędu.", component.getInfoErrorCode(26, true));
        }

        [Fact]
        public void GetPathIsTheWorkingDirectory()
        {
            Assert.Equal(Directory.GetCurrentDirectory(), component.getPath());
        }
    
        [Fact]
        public void KodujEncryptsForOwnfzAndRemovesTheKeyrings()
        {
            Directory.CreateDirectory("Config");
            // Two calls in a row show that koduj works again after removing its keyring files, and
            // that Config is left empty each time.
            foreach (string text in new[] { "Zażółć gęślą jaźń", "second call" })
            {
                string file = Path.Combine(workDirectory, "message.asc");
                Assert.Equal(0u, component.koduj(text, file));
                Assert.StartsWith("-----BEGIN PGP MESSAGE-----", component.getEncoded());
                Assert.Equal(File.ReadAllText(file), component.getEncoded());
                Assert.Equal(text, Decrypt(file));
                Assert.Empty(Directory.GetFiles("Config"));
            }
        }

        [Fact]
        public void KodujWithoutConfigFolderThrows()
        {
            // Without a Config folder, koduj throws an IOException or a subtype of it.
            Assert.ThrowsAny<IOException>(() => component.koduj("text", Path.Combine(workDirectory, "message.asc")));
        }

        /// <summary>Decrypts with the recipient's test secret key in a fresh gpg home.</summary>
        string Decrypt(string file)
        {
            // A gpg home inside the work directory keeps the import away from the user's own
            // keyring and is deleted along with that directory.
            string home = Path.Combine(workDirectory, "gnupg");
            Directory.CreateDirectory(home);
            string key = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ownfz-secret.asc");
            Gpg(home, "--import \"" + key + "\"");
            return Gpg(home, "--decrypt \"" + file + "\"");
        }

        static string Gpg(string home, string arguments)
        {
            var start = new ProcessStartInfo("gpg", "--homedir \"" + home + "\" --batch --quiet " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8
            };
            using (var gpg = Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit, so gpg cannot block on a
                // full pipe while the test waits for it to exit. A non-zero exit code fails the
                // test.
                string output = gpg.StandardOutput.ReadToEnd();
                gpg.WaitForExit();
                Assert.Equal(0, gpg.ExitCode);
                return output;
            }
        }
    }
}
