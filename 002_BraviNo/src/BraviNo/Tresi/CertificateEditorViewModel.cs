/*
 * Backs a certificate picker: a grouped list of certificate DTOs is shown, and choosing one
 * updates a status message and loads the matching X509Certificate2 from its store through the DAO.
 * The loaded certificate is kept apart from the DTO selection and can be read or replaced through
 * SelectedX509Cert.
 */
namespace BraviNo.Tresi
{
    using DataAccess;
    using Microsoft.FSharp.Core;
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows;
    using System.Windows.Data;

    [Serializable]
    public partial class CertificateEditorViewModel : ViewModelBase
    {
        internal string selectionMessage;

        internal int selectedRow;

        internal CertDTO selectedCert;

        internal CertDAO dao;

        internal ListCollectionView grouped;

        public bool CanRestartConnection
        {
            get { return this.canRestartConnection; }
        }

        internal X509Certificate2 x509Cert;

        public bool RestartConnection
        {
            get { return this.restartConnection; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.restartConnection, value);    
            }
        }

        internal bool restartConnection;

        internal bool canRestartConnection;

        public ListCollectionView Certs
        {
            // Returns the same grouped view instance every time, so sorting or grouping applied to
            // it stays in place between reads.
            get { return this.grouped; }
        }

        public string SelectionMessage
        {
            get { return this.selectionMessage; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectionMessage, value);
            }
        }
        
        public int SelectedRow
        {
            get { return this.selectedRow; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectedRow, value);
            }
        }

        public CertDTO SelectedCert
        {
            get { return this.selectedCert; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectedCert, value);
                // A cleared selection keeps the certificate last loaded, as save keeps the stored one.
                if (value == null) return;
                // The message uses issuedTo from the chosen DTO. Selecting a certificate issued to
                // "localhost" shows "You've selected localhost".
                this.SelectionMessage = "You've selected " + value.issuedTo;
                var storeName = this.selectedCert.storeName;
                var storeLocation = this.selectedCert.storeLocation;
                var thumbprint = this.selectedCert.thumbprint;
                // The DTO's store name, store location and thumbprint locate the certificate
                // through a thumbprint search, so dao must be assigned before any non-null
                // selection is made.
                this.x509Cert = this.dao.search<string>(storeName, storeLocation, thumbprint, X509FindType.FindByThumbprint, true);
            }
        }

        public X509Certificate2 SelectedX509Cert
        {
            get { return this.x509Cert; }
            // Assigns the field directly without raising change notification, so bound controls
            // are not told when the certificate is replaced.
            set { this.x509Cert = value; }
        }

    }
}
