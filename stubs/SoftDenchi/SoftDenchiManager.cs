// Stand-in for the soft battery SDK (per-use billing). It is not the real service: it answers
// unpaid (initialises, not charged, trial, no credit left) and its code dialog charges nothing.
using System.Windows.Forms;
using AxUCXLib;

namespace SoftDenchi
{
    public class SoftDenchiManager
    {
        private readonly bool m_bCharged = false;
        private bool m_bInitialized;

        public SoftDenchiManager(AxUCX control)
        {
        }

        public string AppName { get; set; }
        public string WebUrl { get; set; }
        public int SubKey { get; set; }
        public string SdkId { get; set; }
        public int Verify { get; set; }

        /// <summary>Always false: the stand-in has no debug licence.</summary>
        public bool DebugMode
        {
            get { return false; }
        }

        public bool Initialize()
        {
            m_bInitialized = true;
            return true;
        }

        public void Terminate()
        {
            m_bInitialized = false;
        }

        public bool IsChargedSoftDenchi()
        {
            return m_bCharged;
        }

        public bool IsTrial()
        {
            return !m_bCharged;
        }

        /// <summary>
        /// Checks the credit left; without credit it shows the state when bShowDialog is set.
        /// </summary>
        public bool CheckSoftDenchiRest(bool bShowDialog, bool bSilent)
        {
            if (!m_bCharged && bShowDialog && !bSilent)
                MessageBox.Show(GetSoftDenchiStateString(), AppName);
            return m_bCharged;
        }

        public string GetSoftDenchiStateString()
        {
            return (m_bCharged ? "Charged" : "Not charged (trial): no credit left") + (m_bInitialized ? "" : ", not initialised");
        }

        /// <summary>
        /// The code entry dialog of the service; the stand-in accepts no code and charges nothing.
        /// </summary>
        public void ShowInputDenchiNoDialog()
        {
            MessageBox.Show("This stand-in of the billing service accepts no code: " + GetSoftDenchiStateString(), AppName);
        }
    }
}
