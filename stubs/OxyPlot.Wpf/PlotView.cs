// Stand-in for OxyPlot.Wpf's PlotView, which no registry here serves. It is its model's view, so
// the model's InvalidatePlot reaches it and the series read their data again; it draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).attach((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        void attach(PlotModel old, PlotModel model)
        {
            if (old != null) ((IPlotModel)old).AttachPlotView(null);
            if (model != null) ((IPlotModel)model).AttachPlotView(this);
            InvalidatePlot(true);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        /// <summary>
        /// Always null in this stub, and the tracker and zoom-rectangle methods below do nothing,
        /// so a mouse never pans, zooms or tracks, unlike OxyPlot's PlotView, which falls back to a
        /// default controller.
        /// </summary>
        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model;
            if (model == null) return;
            lock (model.SyncRoot) ((IPlotModel)model).Update(updateData);
        }

        public void HideTracker() { }

        public void ShowTracker(TrackerHitResult trackerHitResult) { }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType) { }

        public void HideZoomRectangle() { }

        public void ShowZoomRectangle(OxyRect rectangle) { }
    }
}
