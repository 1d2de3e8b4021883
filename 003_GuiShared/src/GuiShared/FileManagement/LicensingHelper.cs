/*
 * VerifyLicenseSignature loads the embedded PEM public key, then checks the licence's Base64
 * signature against the bytes that SignedContent produces. Every failure yields false: a missing
 * key resource, a null licence or empty signature, or a malformed key, signature or Base64 text.
 * Missing-key and format failures are logged. SignedContent must reproduce the signed bytes
 * exactly, so its serializer settings and encoding decide whether any signature can match.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Common;
using ToolControlSystem;

namespace GuiShared.FileManagement
{
    //  A licence counts only with the maker's RSA signature (SHA-256, PKCS#1) over the licence written without its signature.
    //  The maker's public key ships inside this assembly (resource LICENSE_KEY_RESOURCE); without it every licence is refused.
    public static class LicensingHelper
    {
        private const string LICENSE_KEY_RESOURCE = "GuiShared.FileManagement.LicensePublicKey.pem";

        public static bool VerifyLicenseSignature(LicenseInfo licenseInfo)
        {
            // The resource stream is disposed after reading, and the key is read again on every
            // call.
            using (var keyStream = typeof(LicensingHelper).Assembly.GetManifestResourceStream(LICENSE_KEY_RESOURCE))
            {
                if (keyStream == null)
                {
                    Log.Write(Log.Type.ERROR, "No licence key in this build: licence refused");
                    return false;
                }
                using (var reader = new StreamReader(keyStream))
                {
                    return VerifyLicenseSignature(licenseInfo, reader.ReadToEnd());
                }
            }
        }

        private static bool VerifyLicenseSignature(LicenseInfo licenseInfo, string publicKeyPem)
        {
            // A null licence or empty signature is refused before any key work; the ?. keeps a
            // null licence from throwing here.
            if (string.IsNullOrEmpty(licenseInfo?.Signature))
            {
                return false;
            }
            try
            {
                using (var rsa = RSA.Create())
                {
                    rsa.ImportFromPem(publicKeyPem);
                    // VerifyData hashes the content with SHA-256 itself, so the raw serialized
                    // bytes are passed, not a hash.
                    return rsa.VerifyData(SignedContent(licenseInfo), Convert.FromBase64String(licenseInfo.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is CryptographicException)
            {
                Log.Write(Log.Type.ERROR, $"Licence signature not verified: {e.Message}");
                return false;
            }
        }

        //  The licence as XML without its signature: UTF-8, no declaration, no indentation
        public static byte[] SignedContent(LicenseInfo licenseInfo)
        {
            var signature = licenseInfo.Signature;
            // The signature is cleared during serialization so it is left out of the signed bytes.
            // The finally block restores it even if serialization throws.
            licenseInfo.Signature = null;
            try
            {
                var text = new StringBuilder();
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false }))
                {
                    new XmlSerializer(typeof(LicenseInfo)).Serialize(writer, licenseInfo);
                }
                return Encoding.UTF8.GetBytes(text.ToString());
            }
            finally
            {
                licenseInfo.Signature = signature;
            }
        }
    }
}
