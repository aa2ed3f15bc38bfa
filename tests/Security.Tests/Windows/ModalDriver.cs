using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests.Windows
{
    /// <summary>
    /// Plays the user for modal dialogs: a timer on the test thread finds the open form and acts
    /// on it, and closes every open form after a while so a test never hangs.
    /// </summary>
    internal static class ModalDriver
    {
        public static Timer Drive(Func<Form, bool> match, Action<Form> act)
        {
            int ticks = 0;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(match);
                if (form != null && form.Visible)
                {
                    timer.Stop();
                    act(form);
                }
                else if (++ticks > 100)
                {
                    timer.Stop();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        f.Close();
                    }
                }
            };
            timer.Start();
            return timer;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        public static Button Button(Control parent, string text)
        {
            return All(parent).OfType<Button>().First(b => b.Text.Replace("&", "") == text);
        }

        public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }
    }

    [CollectionDefinition("UI", DisableParallelization = true)]
    public class UiCollection
    {
    }
}
