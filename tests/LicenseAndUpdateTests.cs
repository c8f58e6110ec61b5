/*
 * Checks licence validation and the software update flow. LicenseTests runs with no vendor-signed
 * licence installed and checks that unreadable, unsigned and wrongly signed files are refused.
 * Each UpdateTests instance makes fresh served and program folders, points CommonUtils.exePath at
 * the program folder and serves the served folder over HTTP with an HttpListener on a background
 * task. Release writes one release there; tests then call hasUpdate, downloadUpdate and
 * installUpdate in that order. Dispose restores exePath and currentAssemblyVersion, which are
 * shared statics that tests here change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BraviNo.Licensing;
using BraviNo.Tresi;
using Xunit;
using CommonUtils = BraviNo.FS.BraviNoHost.Common.Utils;

namespace BraviNo.Tests
{
    public class LicenseTests
    {
        public LicenseTests()
        {
            TestEnvironment.Ready();
        }

        [Fact]
        public void WithoutAVendorSignedLicenseTheFreeEvaluationIsInForce()
        {
            // With no licence file the free evaluation applies, and hasUpdate answers without
            // offering anything.
            Assert.Equal(LicenseMode.FreeEval, LicenseBoss.currentLicense.Mode);
            Assert.True(LicenseBoss.isLite);
            Assert.Equal(Tuple.Create(false, "You have the latest version for your license type"), SoftwareUpdateBoss.hasUpdate(LicenseBoss.currentLicense));
        }

        [Fact]
        public void LicenseFilesWithoutTheVendorsSignatureAreRefused()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not xml");
            // Only the start of the message is fixed; the rest may vary with the read error.
            Assert.StartsWith("The license file cannot be read", LicenseBoss.checkLicenseFile(file).Item2);

            var doc = new XmlDocument { PreserveWhitespace = true };
            // A well-formed licence with no Signature element.
            doc.LoadXml("<License><Mode>Enterprise</Mode><OperationMode>FeatureAndSupport</OperationMode><EndDate>2099-01-01</EndDate></License>");
            doc.Save(file);
            Assert.Equal(Tuple.Create(false, "The license file is not signed."), LicenseBoss.checkLicenseFile(file));

            // The signature is made with a freshly generated RSA key rather than the vendor's, so
            // it is present and well-formed but fails verification.
            var signed = new SignedXml(doc) { SigningKey = RSA.Create() };
            var reference = new Reference("");
            // The enveloped transform with an empty reference signs the whole document apart from
            // the signature element itself.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            doc.Save(file);
            Assert.Equal(Tuple.Create(false, "The license file's signature is not valid."), LicenseBoss.checkLicenseFile(file));
        }
    }

    /// <summary>
    /// Behind the licence check: a feature-and-support licence the test builds, and a release
    /// folder served over HTTP on this machine (the updatesUrl of the test's config).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Feature-and-support mode is what makes hasUpdate offer releases; the last update test
        /// shows FeatureOnly being refused.
        /// </summary>
        sealed class SupportedLicense : IBraviNoLicense
        {
            public LicenseMode Mode { get; set; } = LicenseMode.Professional;
            public ProductOperationMode OperationMode { get; set; } = ProductOperationMode.FeatureAndSupport;
            public bool MustRegister => false;
            public bool IsAboutToExpire => false;
            public DateTime StartDate => DateTime.Today;
            public DateTime EndDate => DateTime.Today.AddYears(1);
            public XmlDocument RawLicense => null;
        }

        /// <summary>
        /// Each test gets its own folders because xUnit creates a new instance of the class per
        /// test.
        /// </summary>
        readonly string served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tresi-updates-" + Guid.NewGuid())).FullName;
        readonly string program = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tresi-program-" + Guid.NewGuid())).FullName;
        readonly HttpListener server = new HttpListener();
        readonly List<string> log = new List<string>();
        static readonly string newer = "9" + CommonUtils.currentAssemblyVersion;
        /// <summary>
        /// Kept so Dispose can restore the version that the chain test overwrites.
        /// </summary>
        readonly string running = CommonUtils.currentAssemblyVersion;

        public UpdateTests()
        {
            TestEnvironment.Ready();
            CommonUtils.exePath = program;
            server.Prefixes.Add("http://127.0.0.1:18765/updates/");
            server.Start();
            Task.Run(() =>
            {
                // Close makes GetContext throw; the catch swallows it and the loop ends once
                // IsListening is false.
                while (server.IsListening)
                {
                    try
                    {
                        var ctx = server.GetContext();
                        // The request path after /updates/ names a file inside the served folder.
                        var file = Path.Combine(served, ctx.Request.Url.AbsolutePath.Substring("/updates/".Length));
                        ctx.Response.StatusCode = File.Exists(file) ? 200 : 404;
                        // Missing files get 404 with an empty body; existing ones are written
                        // whole.
                        if (File.Exists(file)) ctx.Response.OutputStream.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
            });
        }

        public void Dispose()
        {
            server.Close();
            CommonUtils.exePath = AppDomain.CurrentDomain.BaseDirectory;
            CommonUtils.currentAssemblyVersion = running;
        }

        static string Md5(string text)
        {
            // The hash is written as uppercase hex without dashes, so BitConverter's "AB-CD" form
            // becomes "ABCD".
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        /// <summary>
        /// Serves a release as the latest and under its version: the release it requires, each file
        /// with its content, the MD5 in the manifest and where it goes.
        /// </summary>
        void Release(string version, string requires, params (string name, string content, string md5, string installPath)[] files)
        {
            var release = string.Format(
                "<Release><CurrentReleaseVersion>{0}</CurrentReleaseVersion><ReleaseDate>2026-12-01T00:00:00</ReleaseDate><ReleaseLocation>v{0}</ReleaseLocation><ReleaseName>Tresi {0}</ReleaseName><RequiresRelease>{1}</RequiresRelease></Release>", version, requires);
            // Release.xml is overwritten on each call, so the last release written is the one
            // offered as latest; the versioned copy lets a required release be found by its
            // version.
            File.WriteAllText(Path.Combine(served, "Release.xml"), release);
            File.WriteAllText(Path.Combine(served, "Release." + version + ".xml"), release);
            // The folder name matches the ReleaseLocation written above, v followed by the
            // version.
            var folder = Directory.CreateDirectory(Path.Combine(served, "v" + version)).FullName;
            var manifest = new StringBuilder("<ReleaseManifest><ReleaseFiles>");
            foreach (var f in files)
            {
                File.WriteAllText(Path.Combine(folder, f.name), f.content);
                manifest.AppendFormat("<ReleaseFile><FileName>{0}</FileName><InstallPath><IsRelative>true</IsRelative><Path>{1}</Path></InstallPath><IsNew>true</IsNew><MD5Hash>{2}</MD5Hash><Version>{3}</Version></ReleaseFile>",
                    f.name, f.installPath, f.md5 ?? Md5(f.content), version);
            }
            File.WriteAllText(Path.Combine(folder, "ReleaseManifest.xml"), manifest.Append("</ReleaseFiles></ReleaseManifest>").ToString());
        }

        [Fact]
        public void ANewerReleaseIsOfferedDownloadedAndInstalled()
        {
            File.WriteAllText(Path.Combine(program, "notes.txt"), "old");
            // The install path "." is relative, so the file goes straight into the program folder.
            Release(newer, "", ("notes.txt", "new notes", null, "."));
            var offer = SoftwareUpdateBoss.hasUpdate(new SupportedLicense()).Item2;
            // The offer text is passed as the assertion message so a failure shows what was
            // offered.
            Assert.True(offer == "Version " + newer + " is available for download", offer);
            SoftwareUpdateBoss.downloadUpdate(log.Add);
            Assert.Contains("All files downloaded.", log);
            Assert.Equal(Tuple.Create(true, "Install ok"), SoftwareUpdateBoss.installUpdate(log.Add));
            Assert.Equal("new notes", File.ReadAllText(Path.Combine(program, "notes.txt")));
            // The previous content is kept in the update manager's backup folder.
            Assert.Equal("old", File.ReadAllText(Path.Combine(SoftwareUpdateBoss.updateMgr.BackUpDir, "notes.txt")));
            Assert.Contains("Install successful. Tresi upgraded to version " + newer, log);
            Assert.True(File.Exists(Path.Combine(program, "Install.log")));
        }

        /// <summary>
        /// Running 9.0, release 10.2 requires 10.1, which requires 10.0: each is newer, though it
        /// sorts lower as text, and each is downloaded and installed.
        /// </summary>
        [Fact]
        public void EveryReleaseOfARequiredChainIsDownloadedAndInstalled()
        {
            CommonUtils.currentAssemblyVersion = "9.0.0.0";
            Release("10.0.0.0", "", ("one.txt", "one", null, "."));
            Release("10.1.0.0", "10.0.0.0", ("two.txt", "two", null, "."));
            Release("10.2.0.0", "10.1.0.0", ("three.txt", "three", null, "."));
            Assert.Equal("Version 10.2.0.0 is available for download", SoftwareUpdateBoss.hasUpdate(new SupportedLicense()).Item2);
            SoftwareUpdateBoss.downloadUpdate(log.Add);
            Assert.Equal(Tuple.Create(true, "Install ok"), SoftwareUpdateBoss.installUpdate(log.Add));
            // All three files are present, so each release of the chain was installed, not just
            // the latest.
            Assert.Equal(new[] { "one", "two", "three" }, new[] { "one.txt", "two.txt", "three.txt" }.Select(f => File.ReadAllText(Path.Combine(program, f))));
        }

        [Fact]
        public void TheRunningReleaseIsTheLatestAndOnlySupportedLicensesAsk()
        {
            Release(CommonUtils.currentAssemblyVersion, "", ("notes.txt", "same", null, "."));
            Assert.Equal("You have the latest version", SoftwareUpdateBoss.hasUpdate(new SupportedLicense()).Item2);
            // The same release is refused for a FeatureOnly licence, with the expired-subscription
            // message.
            Assert.Equal("Your subscription has expired. Please contact sales@vendor.example",
                SoftwareUpdateBoss.hasUpdate(new SupportedLicense { OperationMode = ProductOperationMode.FeatureOnly }).Item2);
        }

        [Fact]
        public void ACorruptedDownloadIsRetriedAndThenFails()
        {
            // The manifest hash is that of other text, so every download of notes.txt fails its
            // check.
            Release(newer, "", ("notes.txt", "new notes", Md5("other content"), "."));
            Assert.True(SoftwareUpdateBoss.hasUpdate(new SupportedLicense()).Item1);
            var error = Assert.ThrowsAny<Exception>(() => SoftwareUpdateBoss.downloadUpdate(log.Add));
            Assert.Contains("Retry exceeded", error.Message);
            // Three retries are logged before the download gives up with an exception.
            Assert.Equal(3, log.FindAll(l => l.Contains("is invalid. Retrying...")).Count);
        }

        [Fact]
        public void AFailedInstallRestoresTheBackup()
        {
            File.WriteAllText(Path.Combine(program, "notes.txt"), "old");
            // extra.txt is given a relative folder that does not exist under the program folder,
            // which makes the install fail.
            Release(newer, "", ("notes.txt", "new notes", null, "."), ("extra.txt", "extra", null, "no/such/folder"));
            Assert.True(SoftwareUpdateBoss.hasUpdate(new SupportedLicense()).Item1);
            SoftwareUpdateBoss.downloadUpdate(log.Add);
            Assert.Equal(Tuple.Create(false, "Backup files restored"), SoftwareUpdateBoss.installUpdate(log.Add));
            // After the failed install, notes.txt holds its old content again, restored from the
            // backup.
            Assert.Equal("old", File.ReadAllText(Path.Combine(program, "notes.txt")));
            Assert.Contains(log, l => l.StartsWith("Error:"));
        }
    }
}
