/*
 * Makes two self-signed certificates as PEM files in a temporary folder. It adds one as a root and
 * one as an intermediate through Cert.MonoCertificates.Add, then checks that each matching store
 * of the current user grew by exactly one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509;
using Xunit;

public class MonoCertificatesTests
{
    [Fact]
    public void AddImportsIntoTrustedRootOrIntermediateStore()
    {
        // Mono keeps the current user's stores under the config folder: point it at a folder of the test's own.
        var home = Directory.CreateTempSubdirectory("certs").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);

        var root = MakePem(home, "Test Root");
        var intermediate = MakePem(home, "Test Intermediate");
        // The counts are taken before adding, so certificates already in the stores do not affect
        // the result.
        var roots = X509StoreManager.CurrentUser.TrustedRoot.Certificates.Count;
        var intermediates = X509StoreManager.CurrentUser.IntermediateCA.Certificates.Count;

        Cert.MonoCertificates.Add(root, false);
        Cert.MonoCertificates.Add(intermediate, true);

        Assert.Equal(roots + 1, X509StoreManager.CurrentUser.TrustedRoot.Certificates.Count);
        Assert.Equal(intermediates + 1, X509StoreManager.CurrentUser.IntermediateCA.Certificates.Count);
    }

    static string MakePem(string folder, string name)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The certificate is valid from a day before now until a day after, so it is current
        // whatever the time of day.
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var path = Path.Combine(folder, name + ".pem");
        File.WriteAllText(path, cert.ExportCertificatePem());
        return path;
    }
}
