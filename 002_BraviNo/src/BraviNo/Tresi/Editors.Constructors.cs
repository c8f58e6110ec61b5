/*
 * View models for the settings dialogs for HTTP headers, cookies, the client certificate,
 * credentials and the web proxy. Each constructor loads the stored values and wires its
 * RelayCommands. Each implements ISettingsEditor, so the main window can call save after the
 * dialog is accepted and then read restart. Header and cookie rows wrap a stored DTO and get the
 * editor's saveAll as a callback, so saving one row writes the whole list through the DAO. The
 * certificate, credential and proxy editors write to Store settings or DataAccess.Proxy.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Data;
using BraviNo.Tresi.DataAccess;

namespace BraviNo.Tresi
{
    public partial class HttpHeadersEditorViewModel : ISettingsEditor
    {
        readonly HttpHeadersDAO dao = new HttpHeadersDAO();

        /// <summary>
        /// The stored headers; new, delete selected and save all.
        /// </summary>
        public HttpHeadersEditorViewModel()
        {
            initializationStage = 1;
            // Every row gets saveAll, so a row's own save command persists all headers, not only
            // that row.
            headers = new ObservableCollection<HttpHeaderModel>(dao.allHeaders.Select(h => new HttpHeaderModel(h, saveAll)));
            // Restarting is offered only when the last active connection has a non-blank URL.
            canRestartConnection = !string.IsNullOrWhiteSpace(HubPool.getLastActiveConnection().url);
            newHeaderCommand = new RelayCommand(_ =>
            {
                // A new row starts with an empty name and value and is only stored by saveAll;
                // CanSaveAll enables the save command until then.
                headers.Add(new HttpHeaderModel(new HttpHeadersDTO { Name = "", Value = "" }, saveAll));
                CanSaveAll = true;
            });
            deleteSelectedCommand = new RelayCommand(_ =>
            {
                headers.Remove(selectedHttpHeader);
                // Marks a removal the DAO has not yet seen; saveAll clears the flag again.
                collectionItemRemoved = true;
                CanSaveAll = true;
            }, _ => CanDelete);
            saveAllCommand = new RelayCommand(_ => saveAll(), _ => canSaveAll);
        }

        internal void saveAll()
        {
            // Passes the DTO of every current row, new unsaved ones included, then resets both
            // dirty flags.
            dao.saveAll(headers.Select(h => h.header));
            collectionItemRemoved = false;
            CanSaveAll = false;
        }

        void ISettingsEditor.save() => saveAll();
        bool ISettingsEditor.restart => restartConnection;
    }

    public partial class HttpHeaderModel
    {
        public HttpHeaderModel(HttpHeadersDTO header, Action saveAll)
        {
            this.header = header;
            saveCommand = new RelayCommand(_ => saveAll(), _ => canSave);
        }
    }

    public partial class CookieEditorViewModel : ISettingsEditor
    {
        readonly CookieDAO dao = new CookieDAO();

        /// <summary>
        /// The stored cookies; a new one needs a name and a value and goes to the connection too.
        /// </summary>
        public CookieEditorViewModel()
        {
            initializationStage = 1;
            cookies = new ObservableCollection<CookieModel>(dao.allCookies.Select(c => new CookieModel(c, saveAll)));
            newCookieCommand = new RelayCommand(_ => newCookie(), _ => hasNameAndValue);
            deleteSelectedCommand = new RelayCommand(_ =>
            {
                cookies.Remove(selectedCookie);
                collectionItemRemoved = true;
                CanSaveAll = true;
            }, _ => CanDelete);
            saveAllCommand = new RelayCommand(_ => saveAll(), _ => canSaveAll);
            PropertyChanged += (s, e) => { if (e.PropertyName == "HasNameAndValue") newCookieCommand.RaiseCanExecuteChanged(); };
        }

        internal void newCookie()
        {
            // Name and value are trimmed, a null domain becomes empty and a blank path becomes
            // "/", e.g. path "  " is stored as "/".
            var dto = new CookieDTO { Name = name.Trim(), Value = value.Trim(), Domain = domain ?? "", Path = string.IsNullOrWhiteSpace(path) ? "/" : path };
            cookies.Add(new CookieModel(dto, saveAll));
            CanSaveAll = true;
            var url = HubPool.getLastActiveConnection().url;
            var host = string.IsNullOrWhiteSpace(url) ? "localhost" : new Uri(url).Host;
            // MainWindowViewModel listens for NewCookieMessage and adds the cookie to the active
            // connection, so the cookie applies even before the list is saved.
            Logger.send(new NewCookieMessage(url, null, null, new Cookie(dto.Name, dto.Value, dto.Path, dto.Domain == "" ? host : dto.Domain), "CookieEditor"));
        }

        internal void saveAll()
        {
            dao.saveAll(cookies.Select(c => c.cook));
            collectionItemRemoved = false;
            CanSaveAll = false;
        }

        void ISettingsEditor.save() => saveAll();
        /// <summary>
        /// Cookie changes never ask for a restart, because new cookies reach the connection through
        /// the message above.
        /// </summary>
        bool ISettingsEditor.restart => false;
    }

    public partial class CookieModel
    {
        public CookieModel(CookieDTO cookie, Action saveAll)
        {
            initializationStage = 1;
            cook = cookie;
            saveCommand = new RelayCommand(_ => saveAll(), _ => canSave);
        }
    }

    public partial class CertificateEditorViewModel : ISettingsEditor
    {
        /// <summary>
        /// The certificates of the stores, grouped by store; the one picked is presented by the
        /// connection.
        /// </summary>
        public CertificateEditorViewModel()
        {
            dao = new CertDAO();
            // The stored certificates are copied into a list and grouped by their Store property
            // for display.
            grouped = new ListCollectionView(dao.allCerts.ToList());
            grouped.GroupDescriptions.Add(new PropertyGroupDescription("Store"));
            canRestartConnection = !string.IsNullOrWhiteSpace(HubPool.getLastActiveConnection().url);
            // An empty stored thumbprint means no certificate is chosen; otherwise the stored
            // issued-to name is shown.
            selectionMessage = Store.setting("certThumbprint") == "" ? "No certificate selected" : "Selected: " + Store.setting("certIssuedTo");
        }

        void ISettingsEditor.save()
        {
            // Accepting the dialog without a selection leaves the stored certificate unchanged.
            if (selectedCert == null) return;
            // Thumbprint, store name, store location and issued-to name are written together, so
            // they describe the same certificate.
            Store.setSetting("certThumbprint", selectedCert.thumbprint);
            Store.setSetting("certStoreName", selectedCert.storeName.ToString());
            Store.setSetting("certStoreLocation", selectedCert.storeLocation.ToString());
            Store.setSetting("certIssuedTo", selectedCert.issuedTo);
        }

        bool ISettingsEditor.restart => restartConnection;
    }

    public partial class AuthEditorViewModel : ISettingsEditor
    {
        /// <summary>
        /// The stored credential settings and user.
        /// </summary>
        public AuthEditorViewModel()
        {
            // The credential record is kept under the key "connection", and save writes it back
            // under the same key.
            userDto = new BasicAuthDAO().get("connection");
            domain = userDto.domain;
            // Flags are stored as the strings "true" and "false"; any other stored value reads as
            // false.
            isUsingWindowsAccount = Store.setting("useStoredUser") == "true";
            canSendCredentials = Store.setting("sendCredentials") == "true";
            canRestartConnection = !string.IsNullOrWhiteSpace(HubPool.getLastActiveConnection().url);
        }

        internal void save()
        {
            // A null domain is stored as an empty string.
            userDto.domain = domain ?? "";
            new BasicAuthDAO().save("connection", userDto);
            Store.setSetting("useStoredUser", isUsingWindowsAccount ? "true" : "false");
            Store.setSetting("sendCredentials", canSendCredentials ? "true" : "false");
        }

        void ISettingsEditor.save() => save();
        bool ISettingsEditor.restart => restartConnection;

        /// <summary>
        /// The credentials the connection sends, as stored.
        /// </summary>
        internal static ICredentials storedCredential() => new AuthEditorViewModel().GetCredential();
    }

    public partial class WebProxyEditorViewModel : ISettingsEditor
    {
        /// <summary>
        /// The stored web proxy.
        /// </summary>
        public WebProxyEditorViewModel()
        {
            proxyUrl = DataAccess.Proxy.storedProxyUrl();
            canUseProxy = DataAccess.Proxy.storedProxyInUse();
            userDto = DataAccess.Proxy.storedProxyUser();
            canRestartConnection = !string.IsNullOrWhiteSpace(HubPool.getLastActiveConnection().url);
        }

        /// <summary>
        /// The proxy URL, the in-use flag and the proxy user go to DataAccess.Proxy in one call.
        /// </summary>
        internal void save() => DataAccess.Proxy.saveProxy(proxyUrl, canUseProxy, userDto);

        void ISettingsEditor.save() => save();
        bool ISettingsEditor.restart => restartConnection;
    }
}
