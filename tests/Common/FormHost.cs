/*
 * Runs one background STA thread with its own message loop and sends test code onto it through a
 * hidden control. Start creates that thread once, and every other call depends on it. Invoke
 * blocks until the work is done on the UI thread. BeginClick returns at once, so the test can then
 * poll CloseMessageBox while a modal box is open. Field reads private controls through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tortavik.Tests {
    /// <summary>
    /// One Windows Forms UI thread for the whole test run (Mono's X11 driver wants one), on which
    /// forms are created, shown and driven through their own controls.
    /// </summary>
    internal static class FormHost {
        private static Control _marshal;

        public static T Invoke<T>(Func<T> func) {
            Start();
            // Control.Invoke blocks until the delegate has run on the UI thread and returns its
            // result as an object, which is why the cast is needed.
            return (T)_marshal.Invoke(func);
        }

        public static void Invoke(Action action) {
            Invoke(() => { action(); return true; });
        }

        /// <summary>Clicks the button without waiting, for handlers that show a modal box.</summary>
        public static void BeginClick(Form form, string button) {
            Start();
            // BeginInvoke is used instead of Invoke because a click that opens a modal box would
            // block the caller until the box closed, so CloseMessageBox could never run.
            _marshal.BeginInvoke(new Action(() => Field<Button>(form, button).PerformClick()));
        }

        public static void Click(Form form, string button) {
            Invoke(() => Field<Button>(form, button).PerformClick());
        }

        public static T Field<T>(object owner, string name) {
            // A name that is not an instance field of the object's runtime type makes GetField
            // return null, and the call then throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Waits for a message box, returns its text and closes it.</summary>
        public static string CloseMessageBox(TimeSpan timeout) {
            DateTime end = DateTime.UtcNow + timeout;
            while(DateTime.UtcNow < end) {
                string text = Invoke(() => {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(c => c.GetType().Name == "MessageBoxForm");
                    if(box == null) return null;
                    // The longest non-null string field is taken as the message, so between a
                    // caption "Error" and a text "Port not found" the text is chosen.
                    string message = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Where(c => c.FieldType == typeof(string)).Select(c => (string)c.GetValue(box))
                        .Where(c => c != null).OrderByDescending(c => c.Length).FirstOrDefault();
                    box.Close();
                    // An empty string is returned instead of null because null means that no box
                    // was found yet, which keeps the loop waiting.
                    return message ?? string.Empty;
                });
                if(text != null) return text;
                Thread.Sleep(50);
            }
            return null;
        }

        public static void WaitUntil(Func<bool> condition, TimeSpan timeout, string what) {
            DateTime end = DateTime.UtcNow + timeout;
            // The condition runs on the calling thread, not the UI thread. It is checked before
            // the deadline, so it is tested at least once even with a zero timeout.
            while(!condition()) {
                if(DateTime.UtcNow > end) throw new TimeoutException(what);
                Thread.Sleep(50);
            }
        }

        private static void Start() {
            lock(typeof(FormHost)) {
                if(_marshal != null) return;
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() => {
                    _marshal = new Control();
                    _marshal.CreateControl();
                    // Reading Handle creates the window on this thread and ties the control to it.
                    // Ready is set only after that, so no Invoke can arrive before a handle
                    // exists.
                    IntPtr handle = _marshal.Handle;
                    ready.Set();
                    // With no form, the loop runs until the process ends. IsBackground lets the
                    // process exit without stopping it.
                    Application.Run();
                }) { IsBackground = true, Name = "UI" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
        }
    }
}
