/*
 * Licence types and the check that chooses the licence in force. verifyLicense uses the licence
 * file beside the program only when checkLicenseFile accepts it. Otherwise it uses a built-in free
 * evaluation licence in Lite mode that runs from DateTime.MinValue to DateTime.MaxValue.
 * FileLicense reads its fields from the XML by element name on every property access. A WCF
 * contract and client for registering an installation with the licence service are declared at the
 * end.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using BraviNo.Licensing;

namespace BraviNo.Licensing
{
    public enum LicenseMode
    {
        FreeEval,
        Trial,
        Standard,
        Professional,
        Enterprise,
    }

    public enum ProductOperationMode
    {
        Lite,
        FeatureOnly,
        FeatureAndSupport,
    }

    public interface IBraviNoLicense
    {
        LicenseMode Mode { get; }
        ProductOperationMode OperationMode { get; }
        bool MustRegister { get; }
        bool IsAboutToExpire { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        XmlDocument RawLicense { get; }
    }
}

namespace BraviNo.Tresi
{
    public static partial class LicenseBoss
    {
        /// <summary>
        /// The licence file beside the program.
        /// </summary>
        public static string licenseFile => Path.Combine(Utils.exePath, "Tresi.lic");

        /// <summary>
        /// The vendor's public key that signs licence files; this repository does not hold it, so
        /// no signature checks.
        /// </summary>
        static readonly System.Security.Cryptography.RSA vendorKey = null;

        /// <summary>
        /// The licence in force: the licence file when its signature checks, else the built-in free
        /// evaluation licence.
        /// </summary>
        static IBraviNoLicense verifyLicense()
        {
            // File.Exists is checked first, so a missing file never reaches the XML load; an
            // accepted file is loaded twice, once by the check and once by FileLicense.
            return File.Exists(licenseFile) && checkLicenseFile(licenseFile).Item1 ? new FileLicense(licenseFile) : FreeEvaluation;
        }

        /// <summary>
        /// Whether the file is a licence signed by the vendor, with the reason when it is not.
        /// </summary>
        public static Tuple<bool, string> checkLicenseFile(string file)
        {
            // Whitespace is preserved because an XML signature covers the exact signed content;
            // reformatting would change what it covers.
            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.Load(file);
            }
            catch (Exception ex)
            {
                // A read or parse failure is returned as a reason rather than thrown.
                return Tuple.Create(false, "The license file cannot be read: " + ex.Message);
            }
            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // Both zero and several signatures are rejected; exactly one is required.
            if (signatures.Count != 1)
                return Tuple.Create(false, "The license file is not signed.");
            var signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)signatures[0]);
            if (vendorKey == null || !signed.CheckSignature(vendorKey))
                return Tuple.Create(false, "The license file's signature is not valid.");
            return Tuple.Create(true, "The license is valid.");
        }

        /// <summary>
        /// A new instance is created on each access.
        /// </summary>
        static IBraviNoLicense FreeEvaluation => new FreeEvaluationLicense();

        sealed class FreeEvaluationLicense : IBraviNoLicense
        {
            public LicenseMode Mode => LicenseMode.FreeEval;
            public ProductOperationMode OperationMode => ProductOperationMode.Lite;
            public bool MustRegister => false;
            public bool IsAboutToExpire => false;
            public DateTime StartDate => DateTime.MinValue;
            public DateTime EndDate => DateTime.MaxValue;
            /// <summary>
            /// The raw document holds only the mode and an empty Email element.
            /// </summary>
            public XmlDocument RawLicense { get; } = rawLicense("<License><Mode>FreeEval</Mode><Email></Email></License>");
        }

        /// <summary>
        /// A licence read from a file whose signature checked.
        /// </summary>
        sealed class FileLicense : IBraviNoLicense
        {
            public FileLicense(string file)
            {
                RawLicense = new XmlDocument();
                RawLicense.Load(file);
            }

            /// <summary>
            /// Takes the first element with that name anywhere in the document; a missing one
            /// yields "", on which Enum.Parse and DateTime.Parse below throw.
            /// </summary>
            string value(string name) => RawLicense.SelectSingleNode("//" + name)?.InnerText ?? "";
            public LicenseMode Mode => (LicenseMode)Enum.Parse(typeof(LicenseMode), value("Mode"));
            /// <summary>
            /// Past the end date the mode drops to Lite, whatever OperationMode says; e.g. an
            /// EndDate of yesterday gives Lite.
            /// </summary>
            public ProductOperationMode OperationMode => DateTime.Today > EndDate ? ProductOperationMode.Lite : (ProductOperationMode)Enum.Parse(typeof(ProductOperationMode), value("OperationMode"));
            public bool MustRegister => value("MustRegister") == "true";
            /// <summary>
            /// True when 30 days or fewer are left, including expired licences, whose difference is
            /// negative.
            /// </summary>
            public bool IsAboutToExpire => (EndDate - DateTime.Today).TotalDays <= 30;
            /// <summary>
            /// Invariant culture makes the dates parse the same way under any system locale.
            /// </summary>
            public DateTime StartDate => DateTime.Parse(value("StartDate"), System.Globalization.CultureInfo.InvariantCulture);
            public DateTime EndDate => DateTime.Parse(value("EndDate"), System.Globalization.CultureInfo.InvariantCulture);
            public XmlDocument RawLicense { get; }
        }

        static XmlDocument rawLicense(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }
    }
}

namespace BraviNo.CS.BraviNoHost.Common.BravinoSvc
{
    [ServiceContract]
    public interface IBraviNoService
    {
        [OperationContract]
        bool RegisterInstallation2(string ipAddress, string mode, string email, string startDate, string endDate, string rawLicenseXml);
    }

    /// <summary>
    /// WCF client of the vendor's licence service.
    /// </summary>
    public class BraviNoServiceClient : ClientBase<IBraviNoService>, IBraviNoService
    {
        public BraviNoServiceClient(Binding binding, EndpointAddress address) : base(binding, address)
        {
        }

        public bool RegisterInstallation2(string ipAddress, string mode, string email, string startDate, string endDate, string rawLicenseXml)
        {
            // Forwards the call to the channel for the binding and endpoint given to the
            // constructor.
            return Channel.RegisterInstallation2(ipAddress, mode, email, startDate, endDate, rawLicenseXml);
        }
    }
}
