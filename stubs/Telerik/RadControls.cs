// Stand-in for Telerik UI for WinForms (not served): the controls the launcher uses, on plain WinForms.
namespace Telerik.WinControls.UI
{
    public class RadForm : System.Windows.Forms.Form { }
}
