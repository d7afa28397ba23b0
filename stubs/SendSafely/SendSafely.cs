// Stand-in for the SendSafely .NET client and its service: the host names a local folder that plays
// the service, each package is a folder in it, and files are encrypted into it part by part.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SendSafely.Exceptions;

namespace SendSafely
{
    public interface ISendSafelyProgress { void UpdateProgress(string prefix, double progress); }

    public class PackageInformation { public string PackageId { get; set; } public string KeyCode { get; set; } }

    public class ClientAPI
    {
        const int Part = 1 << 20;
        string host, key, secret;
        public void InitialSetup(string host, string apiKey, string apiSecret) { this.host = host; key = apiKey; secret = apiSecret; }
        /// <summary>
        /// Only an empty key or secret fails here and the host is never contacted, unlike the real
        /// client, which checks the credentials with the server.
        /// </summary>
        public void VerifyCredentials()
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secret)) { throw new BaseException("Invalid API key or secret"); }
        }
        string Dir(string id) { return Path.Combine(host, id); }
        public PackageInformation CreatePackage()
        {
            byte[] b = new byte[24];
            using (var r = RandomNumberGenerator.Create()) { r.GetBytes(b); }
            var p = new PackageInformation { PackageId = Guid.NewGuid().ToString("N"), KeyCode = Convert.ToBase64String(b).Replace('+', '-').Replace('/', '_') };
            Directory.CreateDirectory(Dir(p.PackageId));
            return p;
        }
        public void AddRecipient(string packageId, string email)
        {
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) { throw new InvalidEmailException("Invalid email address: " + email); }
            File.AppendAllText(Path.Combine(Dir(packageId), "recipients"), email + "\n");
        }
        public void EncryptAndUploadFile(string packageId, string keyCode, string path, ISendSafelyProgress progress)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var f = File.OpenRead(path))
                {
                    aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(keyCode));
                    byte[] buf = new byte[Part];
                    int n, i = 0;
                    do
                    {
                        n = f.Read(buf, 0, Part);
                        aes.GenerateIV();
                        using (var o = File.Create(Path.Combine(Dir(packageId), Path.GetFileName(path) + ".part" + ++i)))
                        using (var c = new CryptoStream(o, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            o.Write(aes.IV, 0, aes.IV.Length);
                            c.Write(buf, 0, n);
                        }
                        progress.UpdateProgress("Uploading", f.Length == 0 ? 100 : 100.0 * f.Position / f.Length);
                    } while (f.Position < f.Length);
                }
            }
            catch (Exception e) { throw new FileUploadException("File upload failed: " + e.Message, e); }
        }
        string Link(string packageId, string keyCode) { return new Uri(Path.GetFullPath(Dir(packageId))).AbsoluteUri + "#keyCode=" + keyCode; }
        public string FinalizePackage(string packageId, string keyCode)
        {
            if (!File.Exists(Path.Combine(Dir(packageId), "recipients"))) { throw new PackageFinalizationException("Package has no recipients"); }
            return Link(packageId, keyCode);
        }
        public string FinalizeUndisclosedPackage(string packageId, string keyCode) { return Link(packageId, keyCode); }
        public void DeleteTempPackage(string packageId) { Directory.Delete(Dir(packageId), true); }
    }
}

namespace SendSafely.Exceptions
{
    public class BaseException : Exception { public BaseException(string m, Exception e = null) : base(m, e) { } }
    public class FileUploadException : BaseException { public FileUploadException(string m, Exception e = null) : base(m, e) { } }
    public class InvalidEmailException : BaseException { public InvalidEmailException(string m) : base(m) { } }
    public class InvalidPhonenumberException : BaseException { public InvalidPhonenumberException(string m) : base(m) { } }
    public class InvalidRecipientException : BaseException { public InvalidRecipientException(string m) : base(m) { } }
    public class PackageFinalizationException : BaseException { public PackageFinalizationException(string m) : base(m) { } }
    public class ApproverRequiredException : BaseException { public ApproverRequiredException(string m) : base(m) { } }
}
