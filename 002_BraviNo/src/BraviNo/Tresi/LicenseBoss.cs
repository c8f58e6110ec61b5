/*
 * Reads the license once through verifyLicense and derives fixed operation-mode flags from it. The
 * initializers run in textual order, so currentLicense is set before the flags read it.
 */
using BraviNo.Licensing;

namespace BraviNo.Tresi
{
    public static partial class LicenseBoss
    {
        public static IBraviNoLicense currentLicense { get; } = verifyLicense();
        public static bool isLite { get; } = currentLicense.OperationMode == ProductOperationMode.Lite;
        public static bool isFeaturesWithSupport { get; } = currentLicense.OperationMode == ProductOperationMode.FeatureAndSupport;
        public static bool isFeaturesOnly { get; } = currentLicense.OperationMode == ProductOperationMode.FeatureOnly;
    }
}
