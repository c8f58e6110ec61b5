using BraviNo.Tresi.DataAccess;

namespace BraviNo.Tresi
{
    public static partial class Init
    {
        /// <summary>
        /// Creates the local store when it is missing and puts the stored web proxy in force.
        /// </summary>
        internal static void setupAppData()
        {
            Store.create();
            DataAccess.Proxy.applyProxy();
        }
    }
}
