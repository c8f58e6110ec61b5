using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using BraviNo.Tresi;
using BraviNo.Tresi.DataAccess;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace BraviNo.Tests
{
    /// <summary>
    /// The settings editors save through the store, a new editor reads back what was saved, and
    /// the connection made afterwards uses it.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the shared store is ready before every
        /// test.
        /// </summary>
        public SettingsTests()
        {
            TestEnvironment.Ready();
        }

        [Fact]
        public void HttpHeadersAreSavedReadBackAndSentByTheConnection()
        {
            var editor = new HttpHeadersEditorViewModel();
            // Removes every existing header, so the test header is the only one stored. The list
            // is copied first because deleting changes Headers.
            foreach (var h in editor.Headers.ToList()) { editor.SelectedHttpHeader = h; editor.DeleteSelectedCommand.Execute(null); }
            editor.NewHeaderCommand.Execute(null);
            editor.Headers.Last().HttpHeadersDTO.Name = "X-Tresi-Test";
            editor.Headers.Last().HttpHeadersDTO.Value = "42";
            editor.SaveAllCommand.Execute(null);
            Assert.False(editor.CanSaveAll);

            var reread = new HttpHeadersEditorViewModel();
            Assert.Equal("42", reread.Headers.Single(h => h.HttpHeadersDTO.Name == "X-Tresi-Test").HttpHeadersDTO.Value);
            var hub = ConnectionTests.ConnectedHub();
            // The hub echoes back the named request header, which shows the saved value went out
            // with the connection.
            Assert.Equal("42", (string)Client.invoke("Header", hub.proxy, new[] { Tuple.Create("'X-Tresi-Test'", "name") }));
            HubPool.stop(HubPool.getLastActiveConnection().url);
            new HttpHeadersDAO().CompressDB();
        }

        [Fact]
        public void AfterARemovalSaveAllStaysAvailableUntilSaved()
        {
            var editor = new HttpHeadersEditorViewModel();
            editor.NewHeaderCommand.Execute(null);
            editor.SelectedHttpHeader = editor.Headers.Last();
            Assert.True(editor.CanDelete);
            editor.DeleteSelectedCommand.Execute(null);
            // After a removal, setting CanSaveAll to false does not take; it stays true until the
            // next save.
            editor.CanSaveAll = false;
            Assert.True(editor.CanSaveAll);
            editor.SaveAllCommand.Execute(null);
            editor.CanSaveAll = false;
            Assert.False(editor.CanSaveAll);
        }

        [Fact]
        public void CookiesNeedANameAndAValueAndReachTheConnection()
        {
            var sent = new List<NewCookieMessage>();
            var editor = new CookieEditorViewModel();
            editor.Name = "session";
            // A value of only whitespace counts as missing.
            editor.Value = "  ";
            Assert.False(editor.HasNameAndValue);
            Assert.False(editor.NewCookieCommand.CanExecute(null));
            editor.Value = "abc";
            Assert.True(editor.HasNameAndValue);
            // Collects the cookie messages while the command runs, and waits until one arrives.
            using (ConnectionTests.Collect(sent))
            {
                editor.NewCookieCommand.Execute(null);
                ConnectionTests.WaitFor(() => sent.Count == 1);
            }
            Assert.Equal("abc", sent[0].Cookie.Value);
            editor.Cookies.Last().SaveCommand.Execute(null);

            // A saved cookie gets the path "/".
            Assert.Contains(new CookieEditorViewModel().Cookies, c => c.CookieDTO.Name == "session" && c.CookieDTO.Value == "abc" && c.CookieDTO.Path == "/");
            var hub = ConnectionTests.ConnectedHub();
            Assert.Equal("abc", (string)Client.invoke("Cookie", hub.proxy, new[] { Tuple.Create("'session'", "name") }));
            HubPool.stop(HubPool.getLastActiveConnection().url);
            // Deletes and saves all cookies, so later connections send none.
            foreach (var c in editor.Cookies.ToList()) { editor.SelectedCookie = c; editor.DeleteSelectedCommand.Execute(null); }
            editor.SaveAllCommand.Execute(null);
        }

        [Fact]
        public void CredentialsAreTheWindowsAccountOrTheStoredUser()
        {
            var editor = new AuthEditorViewModel();
            editor.IsUsingDefaultWindowsAccount = true;
            // The default Windows account is the shared DefaultCredentials object itself.
            Assert.Same(CredentialCache.DefaultCredentials, editor.GetCredential());

            var changed = new List<string>();
            editor.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            editor.IsUsingWindowsAccount = true;
            // Setting one flag raises change notices for both, in this order.
            Assert.Equal(new[] { "IsUsingWindowsAccount", "IsUsingDefaultWindowsAccount" }, changed);
            editor.UserDTO.UserName = "ann";
            editor.UserDTO.Password = "secret";
            editor.Domain = "lab";
            editor.CanSendCredentials = true;
            editor.save();
            var stored = (NetworkCredential)new AuthEditorViewModel().GetCredential();
            Assert.Equal(new[] { "ann", "secret", "lab" }, new[] { stored.UserName, stored.Password, stored.Domain });
            Assert.True(new AuthEditorViewModel().CanSendCredentials);
            // Turned back off so the stored user is not sent by later tests.
            editor.CanSendCredentials = false;
            editor.save();
        }

        [Fact]
        public void TheWebProxyKeepsOnlyAnAbsoluteUrlAndIsPutInForce()
        {
            var editor = new WebProxyEditorViewModel();
            editor.ProxyUrl = "http://127.0.0.1:3128/";
            // A string that is not an absolute URL is ignored and the previous URL is kept.
            editor.ProxyUrl = "not a url";
            Assert.Equal("http://127.0.0.1:3128/", editor.ProxyUrl);
            editor.CanUseProxy = true;
            editor.UserDTO.UserName = "proxyuser";
            editor.save();
            Assert.Equal("http://127.0.0.1:3128/", NetworkProxy.proxyUrl);
            Assert.Equal("proxyuser", NetworkProxy.proxyUser);
            Assert.True(SoftwareUpdateBoss.useProxy());
            var reread = new WebProxyEditorViewModel();
            Assert.True(reread.CanUseProxy);
            Assert.Equal("proxyuser", reread.UserDTO.UserName);

            reread.CanUseProxy = false;
            reread.save();
            // Switching the proxy off also empties the URL in force.
            Assert.Equal("", NetworkProxy.proxyUrl);
            Assert.False(SoftwareUpdateBoss.useProxy());
        }

        [Fact]
        public void TheConnectionPresentsTheCertificatePickedFromTheStores()
        {
            // The certificate is added to the CurrentUser My store so CertDAO lists it, and it is
            // removed again in finally.
            var cert = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "client.cer"));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                var picked = new CertDAO().allCerts.Single(c => c.thumbprint == cert.Thumbprint);
                Assert.Equal("tresi-test-client", picked.issuedTo);
                // What the certificate editor's save stores (the editor itself holds a WPF type).
                Store.setSetting("certThumbprint", picked.thumbprint);
                Store.setSetting("certStoreName", picked.storeName.ToString());
                Store.setSetting("certStoreLocation", picked.storeLocation.ToString());
                var con = HubPool.connect(TestEnvironment.HubUrl, null, null).Item2;
                // The connection carries exactly one certificate, and it is the one that was
                // picked.
                Assert.Equal(cert.Thumbprint, Assert.Single(((IConnection)con).Certificates.Cast<X509Certificate>()).GetCertHashString());
            }
            finally
            {
                // Blanks the stored thumbprint first, then takes the certificate out of the store.
                Store.setSetting("certThumbprint", "");
                store.Remove(cert);
                store.Close();
            }
        }
    }
}
