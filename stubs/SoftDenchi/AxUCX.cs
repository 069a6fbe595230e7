// Stand-in for the ActiveX control UCX of the soft battery SDK: a plain control that holds its
// OcxState and does nothing else.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxUCXLib
{
    public class AxUCX : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
