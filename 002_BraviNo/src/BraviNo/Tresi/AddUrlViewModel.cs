/*
 * Runs the dialog that discovers a server's hubs. The constructor fills the bindable collections
 * from the stored URI history and wires commands whose can-execute checks guard each action. go
 * connects to the trimmed URL with the non-blank request headers and keeps the result in conInfo.
 * addClientMethod adds a client method to the selected hub. ok reads conInfo, so it needs go to
 * have run first; it narrows the connection to the picked hubs, saves it as the history entry of
 * its URL and sends it on in a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BraviNo.Tresi.DataAccess;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace BraviNo.Tresi
{
    public partial class AddUrlViewModel
    {
        /// <summary>
        /// The discovery dialog: the stored URIs to pick from, the request headers, the hubs found
        /// and the client methods added to them.
        /// </summary>
        public AddUrlViewModel()
        {
            uriHistoryCollection = Data.allUriHistory;
            // storedUris copies the URIs when the dialog model is built, so an entry saved later
            // does not appear in it until a new model is made.
            storedUris = new ObservableCollection<string>(uriHistoryCollection.Select(h => h.uri));
            requestHeaders = new ObservableCollection<Pair<string, string>>();
            hubSelection = new ObservableCollection<HubInfoSelection>();
            clientMethods = new ObservableCollection<ClientMethodSelection>();
            height = 480;
            // go only runs with a non-blank name, so go can trim name without a null check.
            goCommand = new RelayCommand(_ => go(), _ => !string.IsNullOrWhiteSpace(name));
            newKeyPairCommand = new RelayCommand(_ =>
            {
                // The blank pair is for the user to fill in, and the grid is shown so the new row
                // is visible; rows whose key stays blank are dropped in go.
                requestHeaders.Add(new Pair<string, string>("", ""));
                CanShowRequestHeaderGrid = true;
            });
            showReqPanelCommand = new RelayCommand(_ => CanShowRequestHeaderGrid = !canShowRequestHeaderGrid);
            // A count of 0 gives a method with no arguments; a negative count is refused here
            // because Enumerable.Range in addClientMethod throws on it.
            addClientMethodCommand = new RelayCommand(_ => addClientMethod(),
                _ => currentSelectedHub != null && !string.IsNullOrWhiteSpace(currentClientMethod) && currentClientMethodArgCount >= 0);
            // ok reads conInfo.Value, so this command stays off until go has set conInfo.
            okCommand = new RelayCommand(_ => ok(), _ => conInfo != null && HasHubs);
        }

        /// <summary>
        /// Discovers the hubs of the typed URL with the request headers.
        /// </summary>
        internal void go()
        {
            // Rows with a blank key are skipped. Two rows with the same key make ToDictionary
            // throw, so go fails before it connects.
            var headers = requestHeaders.Where(h => !string.IsNullOrWhiteSpace(h.Key)).ToDictionary(h => h.Key, h => h.Value);
            conInfo = FSharpOption<ConnectionInfo>.Some(HubPool.connect(name.Trim(), headers, null).Item1);
            updateHubSelection();
            // ok's can-execute depends on conInfo, which has just changed, so bound controls must
            // be told to ask again.
            okCommand.RaiseCanExecuteChanged();
        }

        internal void addClientMethod()
        {
            // Example: " onTick " with a count of 2 gives the name "onTick" and the args "arg1"
            // and "arg2".
            var func = new FunctionInfo { name = currentClientMethod.Trim(), args = Enumerable.Range(1, currentClientMethodArgCount).Select(i => "arg" + i).ToArray() };
            var hub = currentSelectedHub.hubInfo;
            // Any event with the same name is dropped before the new one is appended, so adding a
            // method again replaces its arguments rather than listing it twice.
            hub.events = hub.events.Where(e => e.name != func.name).Concat(new[] { func }).ToArray();
            clientMethods.Add(new ClientMethodSelection { hubInfo = hub, funcInfo = func, isSelected = true });
        }

        /// <summary>
        /// Keeps the picked hubs, stores the history entry and hands the connection on.
        /// </summary>
        internal void ok()
        {
            var ci = conInfo.Value;
            var picked = SelectedHubs.ToList();
            // Hubs are matched by name, and the unpicked ones are removed from ci itself, so the
            // stored JSON and the message both carry only the picked hubs.
            ci.serverInfo = ci.serverInfo.Where(h => picked.Contains(h.hubName)).ToArray();
            // An earlier entry for the same URL is overwritten, because save upserts on uri.
            new UriHistoryDAO().save(new UriHistoryDTO { uri = ci.url, conInfo = JsonConvert.SerializeObject(ci) });
            Logger.send(new ExploreJSProxyMessage(ci, "AddUrl", openConnectionImmediately));
        }
    }
}
