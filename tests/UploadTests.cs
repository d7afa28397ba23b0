/*
 * Runs SendSafelyConsoleApplication.exe under Mono in a temporary folder with "svc user" and the
 * test's arguments; the svc folder plays the service. The result file r.txt holds "1" or "0", then
 * the link or the error message, and p.txt holds the last progress value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class UploadTests
{
    readonly string d = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    string Svc => Path.Combine(d, "svc");

    string[] Run(string args)
    {
        // 2,500,000 bytes in 1,048,576-byte parts gives three parts: two full ones and one of
        // 402,848 bytes.
        File.WriteAllBytes(Path.Combine(d, "f.bin"), new byte[2500000]);
        Directory.CreateDirectory(Svc);
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SendSafelyConsoleApplication.exe");
        Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" svc user " + args) { WorkingDirectory = d, UseShellExecute = false }).WaitForExit();
        var r = Path.Combine(d, "r.txt");
        // Returns null when the program wrote no result file.
        return File.Exists(r) ? File.ReadAllLines(r) : null;
    }

    [Fact]
    public void UndisclosedUploadWritesLinkAndProgress()
    {
        var r = Run("secret f.bin r.txt p.txt");
        var pk = Directory.GetDirectories(Svc).Single();
        Assert.Equal("1", r[0]);
        Assert.StartsWith(new Uri(pk).AbsoluteUri + "#keyCode=", r[1]);
        Assert.Equal(3, Directory.GetFiles(pk, "f.bin.part*").Length);
        Assert.Equal("100", File.ReadAllText(Path.Combine(d, "p.txt")));
    }

    [Fact]
    public void UploadToRecipient()
    {
        var r = Run("secret f.bin r.txt p.txt bob@example.com");
        Assert.Equal("1", r[0]);
        Assert.Equal("bob@example.com\n", File.ReadAllText(Path.Combine(Directory.GetDirectories(Svc).Single(), "recipients")));
    }

    void AssertDeleted(string[] r, string message)
    {
        Assert.Equal("0", r[0]);
        Assert.StartsWith(message, r[1]);
        // The 16 characters of ". Deleted - Id#:" are skipped; the rest must be a 32-character id,
        // the length of a package id in the stub, and the service folder must be left empty.
        var id = r[1].Substring(r[1].IndexOf(". Deleted - Id#:") + 16);
        Assert.Equal(32, id.Length);
        Assert.Empty(Directory.GetDirectories(Svc));
    }

    [Fact]
    public void MalformedRecipientDeletesPackage() => AssertDeleted(Run("secret f.bin r.txt p.txt bob"), "Invalid email address: bob. Deleted - Id#:");

    [Fact]
    public void StopFileEndsUploadAndDeletesPackage()
    {
        // The presence of stopss.txt must make the upload fail and the package be deleted.
        File.WriteAllText(Path.Combine(d, "stopss.txt"), "");
        AssertDeleted(Run("secret f.bin r.txt p.txt"), "File upload failed");
    }

    [Fact]
    public void EmptySecretReportsOnly() => Assert.Equal(new[] { "0", "Invalid API key or secret" }, Run("\"\" f.bin r.txt p.txt"));

    /// <summary>
    /// With only three arguments after "svc user", no result file is written.
    /// </summary>
    [Fact]
    public void WrongArgumentCountWritesNothing() => Assert.Null(Run("secret f.bin r.txt"));
}
