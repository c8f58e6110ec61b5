using System;
using System.Linq;
using BraviNo.Tresi;
using BraviNo.Tresi.DataAccess;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;

namespace Bootstrap
{
    /// <summary>
    /// Closures of the add-URL dialog.
    /// </summary>
    internal static class AddUrlDialog
    {
        /// <summary>
        /// The name of a hub the user picked.
        /// </summary>
        [Serializable]
        internal sealed class PickedHubName : FSharpFunc<HubInfoSelection, FSharpOption<string>>
        {
            public override FSharpOption<string> Invoke(HubInfoSelection hub) =>
                hub.IsSelected ? FSharpOption<string>.Some(hub.HubInfo.hubName) : null;
        }

        /// <summary>
        /// Whether a history entry is the one of the selected URI.
        /// </summary>
        [Serializable]
        internal sealed class UriMatcher : FSharpFunc<UriHistoryDTO, bool>
        {
            public string selectedUri;
            internal UriMatcher(string selectedUri) { this.selectedUri = selectedUri; }
            public override bool Invoke(UriHistoryDTO dto) => string.Equals(dto.uri, selectedUri);
        }

        /// <summary>
        /// Gives the hubs of a fresh discovery the client methods stored with the history entry.
        /// </summary>
        [Serializable]
        internal sealed class StoredEventsSetter : FSharpFunc<ConnectionInfo, Unit>
        {
            public UriHistoryDTO dto;
            internal StoredEventsSetter(UriHistoryDTO dto) { this.dto = dto; }
            public override Unit Invoke(ConnectionInfo conInfo)
            {
                var stored = JsonConvert.DeserializeObject<ConnectionInfo>(dto.conInfo);
                foreach (var hub in conInfo.serverInfo)
                {
                    var same = stored.serverInfo.FirstOrDefault(h => h.hubName == hub.hubName);
                    if (same != null) hub.events = same.events;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Closures of the hub editor's timeline.
    /// </summary>
    internal static class TimelineArrows
    {
        /// <summary>
        /// An arrow pointing down onto the level arrowBase at the given time, with its label and
        /// colour: an event or a response arriving.
        /// </summary>
        [Serializable]
        internal sealed class IncomingArrow : FSharpFunc<Tuple<DateTime, string, OxyColor>, ArrowAnnotation>
        {
            public FSharpRef<double> arrowBase;
            internal IncomingArrow(FSharpRef<double> arrowBase) { this.arrowBase = arrowBase; }
            public override ArrowAnnotation Invoke(Tuple<DateTime, string, OxyColor> point)
            {
                var x = DateTimeAxis.ToDouble(point.Item1);
                return new ArrowAnnotation
                {
                    StartPoint = new DataPoint(x, arrowBase.contents + 10.0),
                    EndPoint = new DataPoint(x, arrowBase.contents),
                    Text = point.Item2,
                    Color = point.Item3,
                };
            }
        }

        /// <summary>
        /// An arrow pointing up to the level arrowBase at the time of an invocation, labelled with
        /// its hub and method: a call going out.
        /// </summary>
        [Serializable]
        internal sealed class OutgoingArrow : FSharpFunc<InvocationItem, ArrowAnnotation>
        {
            public FSharpRef<double> arrowBase;
            internal OutgoingArrow(FSharpRef<double> arrowBase) { this.arrowBase = arrowBase; }
            public override ArrowAnnotation Invoke(InvocationItem item)
            {
                var x = DateTimeAxis.ToDouble(item.Timestamp);
                return new ArrowAnnotation
                {
                    StartPoint = new DataPoint(x, arrowBase.contents - 10.0),
                    EndPoint = new DataPoint(x, arrowBase.contents),
                    Text = item.Request.Method,
                    Color = OxyColors.Green,
                };
            }
        }
    }
}
