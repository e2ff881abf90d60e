using System.IO;
using Xunit;

namespace Security.Tests
{
    public class VelradexTests
    {
        // The key the component is deployed with (VELRADEX's constructor); callers pass it to GetHash.
        const string ValidationKey = "364C135DE6D985E63CA03B89C6AEFA88A0F6D9687AEB529B9ADB9C45D9ABDCC59E3F1EFB9014AD938F3C745B3391CB13F024740428D6849236C885BBC165E2F3";

        readonly VFPNet.VELRADEX component = new VFPNet.VELRADEX();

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
            Assert.Equal(".", component.GetHash(ValidationKey.ToLowerInvariant(), "Zażółć"));
            Assert.Equal(".", component.GetHash("", "Zażółć"));
        }

        [Fact]
        public void GetInfoErrorCodeNamesCodes()
        {
            Assert.Equal("ERROR_DK_PUBKEY_NOT_FOUND", component.getInfoErrorCode(24, false));
            Assert.StartsWith("ERROR_DK_PUBKEY_NOT_FOUND - The DK_Encode function cannot prepare", component.getInfoErrorCode(24, true));
            Assert.Equal("NIEZNANY_BŁĄD_PROCESU_SZYROWANIA", component.getInfoErrorCode(1111, false));
            component.TryInfoError = "library missing";
            Assert.EndsWith("(library missing)", component.getInfoErrorCode(1111, true));
            Assert.Equal("Nie znany kod błędu.", component.getInfoErrorCode(26, false));
            Assert.Equal("Nie znany kod błędu.", component.getInfoErrorCode(26, true));
        }

        [Fact]
        public void GetPathIsTheWorkingDirectory()
        {
            Assert.Equal(Directory.GetCurrentDirectory(), component.getPath());
        }
    }
}
