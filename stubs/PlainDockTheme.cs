// Stand-in: a plain DockPanelSuite theme. DockPanelSuite 3.1.1 shows no content until
// DockPanel.Theme is a theme of the program's own, and no theme package is served here. This one
// takes the factories of a fresh DockPanel's default theme, except the auto-hide strip, which
// stays hidden: it takes no room (the default strip covers the side panes under Mono).
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace LatticeFrameworkStudio
{
    internal class PlainDockTheme : ThemeBase
    {
        public PlainDockTheme()
        {
            using (DockPanel fresh = new DockPanel())
            {
                DockPanelExtender source = fresh.Theme.Extender;
                Extender.AutoHideWindowFactory = source.AutoHideWindowFactory;
                Extender.DockIndicatorFactory = source.DockIndicatorFactory;
                Extender.DockOutlineFactory = source.DockOutlineFactory;
                Extender.DockPaneCaptionFactory = source.DockPaneCaptionFactory;
                Extender.DockPaneFactory = source.DockPaneFactory;
                Extender.DockPaneSplitterControlFactory = source.DockPaneSplitterControlFactory;
                Extender.DockPaneStripFactory = source.DockPaneStripFactory;
                Extender.DockWindowFactory = source.DockWindowFactory;
                Extender.FloatWindowFactory = source.FloatWindowFactory;
                Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
                Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
                Extender.WindowSplitterControlFactory = source.WindowSplitterControlFactory;
            }
            Extender.AutoHideStripFactory = new HiddenAutoHideStripFactory();
        }

        private class HiddenAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
        {
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
            {
                return new HiddenAutoHideStrip(panel);
            }
        }

        private class HiddenAutoHideStrip : AutoHideStripBase
        {
            public HiddenAutoHideStrip(DockPanel panel) : base(panel)
            {
            }

            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            {
                base.SetBoundsCore(x, y, 0, 0, specified);
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                return Rectangle.Empty;
            }

            protected override IDockContent HitTest(Point point)
            {
                return null;
            }

            protected override int MeasureHeight()
            {
                return 0;
            }
        }
    }
}
