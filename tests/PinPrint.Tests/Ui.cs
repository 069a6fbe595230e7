using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PinPrint.Tests
{
    /// <summary>
    /// Runs a test body on its own STA thread and answers, in order, the modal dialogs and message
    /// boxes that it opens; what each showed is kept in Seen.
    /// </summary>
    public sealed class Ui
    {
        public readonly List<string> Seen = new List<string>();
        private readonly Queue<Action<Form>> m_Answers;

        private Ui(Action<Form>[] answers)
        {
            m_Answers = new Queue<Action<Form>>(answers);
        }

        public static Ui Run(Action body, params Action<Form>[] answers)
        {
            Ui ui = new Ui(answers);
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                HashSet<Form> handled = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !handled.Contains(f));
                    if (form == null) return;
                    handled.Add(form);
                    ui.Seen.Add(Describe(form));
                    if (ui.m_Answers.Count > 0) ui.m_Answers.Dequeue()(form);
                    else { ui.Seen.Add("(no answer left: cancelled)"); form.DialogResult = DialogResult.Cancel; }
                };
                timer.Start();
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally { timer.Stop(); timer.Dispose(); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("The test body did not end: " + string.Join(" | ", ui.Seen));
            if (error != null)
                throw new Exception("Test body failed; dialogs: " + string.Join(" | ", ui.Seen), error);
            return ui;
        }

        public static Action<Form> Press(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        /// <summary>Types into the dialog's text box, then presses OK.</summary>
        public static Action<Form> Type(string text)
        {
            return form =>
            {
                form.Controls.OfType<TextBox>().First().Text = text;
                form.AcceptButton.PerformClick();
            };
        }

        /// <summary>Presses a button of the dialog once the answer has returned, then answers the dialog.</summary>
        public static Action<Form> Click(string button, Action<Form> then)
        {
            return form => form.BeginInvoke(new Action(() =>
            {
                ((Button)form.Controls[button]).PerformClick();
                then(form);
            }));
        }

        private static string Describe(Form form)
        {
            // A message box draws its text itself; Mono keeps it in a private field.
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            string text = field != null ? (string)field.GetValue(form) : string.Join("/", form.Controls.Cast<Control>().Where(c => c.Visible).Select(c => c.Text));
            return form.GetType().Name + ": " + form.Text + ": " + text;
        }
    }
}
