using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Shows forms and pumps their events for the tests; xdotool gives the real mouse.
/// </summary>
static class UI
{
    public static Form Show(params Control[] controls)
    {
        Form form = new Form();
        form.Controls.AddRange(controls);
        form.Show();
        Pump();
        return form;
    }

    public static void Pump(int milliseconds = 200)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        do
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(5);
        } while (DateTime.Now < end);
    }

    public static void Until(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!done() && DateTime.Now < end)
            Pump(20);
    }

    /// <summary>Moves the mouse to a point of the control, then runs xdotool's other words there.</summary>
    public static void Mouse(Control control, Point at, string then = "")
    {
        Point p = control.PointToScreen(at);
        Process.Start("xdotool", "mousemove " + p.X + " " + p.Y + " " + then).WaitForExit();
        Pump(400);
    }

    public static Point Middle(Rectangle r)
    {
        return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    /// <summary>A Tab key as the message loop hands it to the focused control.</summary>
    public static void Tab(Form form)
    {
        Control focused = form.ActiveControl;
        Message m = Message.Create(focused.Handle, 0x100, (IntPtr)Keys.Tab, IntPtr.Zero);
        focused.PreProcessControlMessage(ref m);
        Pump();
    }

    /// <summary>Once a window titled so is shown (a MessageBox or a dialog, which block), hands it to act.</summary>
    public static void WhenShown(string title, Action<Form> act)
    {
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms)
                if (form.Text == title && form.Modal && form.Visible)
                {
                    timer.Dispose();
                    act(form);
                    return;
                }
        };
        timer.Start();
    }
}
