// Stand-in for the VSTO runtime's Ribbon types (Microsoft.Office.Tools.Ribbon) and the namespaces of
// Office core and VSTO's Excel tools that src/ imports: no registry serves them and Office can't run
// here. PerformLoad and PerformClick do the host's part, raising Load and a button's Click.
namespace Microsoft.Office.Core { }

namespace Microsoft.Office.Tools.Excel { }

namespace Microsoft.Office.Tools.Ribbon
{
    using System;
    using System.ComponentModel;

    public class RibbonUIEventArgs : EventArgs { }

    public class RibbonControlEventArgs : EventArgs { }

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonBase : Component
    {
        public event RibbonUIEventHandler Load;
        public void PerformLoad() => Load?.Invoke(this, new RibbonUIEventArgs());
    }

    public class RibbonButton
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public event RibbonControlEventHandler Click;
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs());
    }
}
