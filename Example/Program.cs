using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DraleTix.ShellExecute;
using MiscControls;
using ObjectEditors;

namespace Example
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.Run(new MainForm());
    }
  }

  /// <summary>
  /// The example's window: an object editor and a shell command runner on breakout tabs, its
  /// layout and contents kept by a FormSaver and scaled by a FormScaler.
  /// </summary>
  class MainForm : Form
  {
    IContainer components = new Container();
    TextBox command = new TextBox();
    ExpandableTextBox arguments = new ExpandableTextBox();
    Button run = new Button();
    VisualBackgroundWorker worker = new VisualBackgroundWorker();
    ListView output = new ListView();

    public MainForm()
    {
      Name = "MainForm";
      Text = "Example";
      ClientSize = new Size(480, 400);

      BreakoutTabControl tabs = new BreakoutTabControl();
      tabs.Dock = DockStyle.Fill;
      TabPage objectPage = new TabPage("Object");
      ObjectEditor objectEditor = new ObjectEditor();
      objectEditor.Dock = DockStyle.Fill;
      objectEditor.Target = new Person();
      objectPage.Controls.Add(objectEditor);

      TabPage shellPage = new TabPage("Shell");
      command.Text = "ls";
      command.Bounds = new Rectangle(8, 8, 120, 20);
      arguments.Text = "-l";
      arguments.Bounds = new Rectangle(136, 8, 240, 20);
      run.Text = "Run";
      run.Bounds = new Rectangle(384, 6, 80, 24);
      run.Click += new EventHandler(run_Click);
      worker.Location = new Point(8, 36);
      worker.Width = 456;
      worker.DoWork += new DoWorkEventHandler(worker_DoWork);
      worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
      output.View = View.Details;
      output.Columns.Add("Output");
      output.Bounds = new Rectangle(8, 88, 456, 270);
      shellPage.Controls.AddRange(new Control[] { command, arguments, run, worker, output });

      tabs.TabPages.Add(objectPage);
      tabs.TabPages.Add(shellPage);
      Controls.Add(tabs);

      FormScaler formScaler = new FormScaler();
      components.Add(formScaler);
      formScaler.ParentControl = this;
      FormSaver.FormSaver formSaver = new FormSaver.FormSaver(components);
      formSaver.SaveContent = true;
      formSaver.Form = this;
    }

    void run_Click(object sender, EventArgs e)
    {
      run.Enabled = false;
      worker.RunWorkerAsync(new string[] { command.Text, arguments.Text });
    }

    void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      string[] commandAndArguments = (string[])e.Argument;
      worker.ReportProgress(0, "Running " + commandAndArguments[0]);
      try
      {
        e.Result = ShellExecute.Command(commandAndArguments[0], commandAndArguments[1], TimeSpan.FromSeconds(10));
        worker.ReportProgress(100, "Done");
      }
      catch (Exception ex)
      {
        worker.ReportProgress(100, ex.Message);
      }
    }

    void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      output.Items.Clear();
      if (e.Result != null)
      {
        foreach (string line in ((string)e.Result).TrimEnd('\n').Split('\n'))
        {
          output.Items.Add(line);
        }
      }
      ListViewColumns.AdjustToFit(output, ListViewColumns.SizeMode.ExpandAndShrink);
      run.Enabled = true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>A person, the sample object shown in the editor.</summary>
  class Person
  {
    /// <summary>What the person is called.</summary>
    public string Name { get; set; } = "Ada";

    /// <summary>Shown masked.</summary>
    public string Password { get; set; } = "secret";

    /// <summary>Age in years.</summary>
    public int Age { get; set; } = 36;

    /// <summary>Whether the person takes part.</summary>
    public bool Active { get; set; } = true;

    /// <summary>The day the person works from home.</summary>
    public DayOfWeek HomeDay { get; set; } = DayOfWeek.Friday;

    /// <summary>When the person joined.</summary>
    public DateTime Joined { get; set; } = new DateTime(2020, 3, 1);

    /// <summary>The colour of the person's badge.</summary>
    public Color BadgeColor { get; set; } = Color.SteelBlue;

    /// <summary>The person's first pet, edited in a window of its own.</summary>
    public Pet Pet { get; set; } = new Pet();

    /// <summary>All the person's pets.</summary>
    public List<Pet> Pets { get; set; } = new List<Pet> { new Pet(), new Pet { Name = "Tom", Age = 5 } };
  }

  /// <summary>A pet, the sample's nested object.</summary>
  class Pet
  {
    /// <summary>What the pet answers to.</summary>
    public string Name { get; set; } = "Rex";

    /// <summary>Age in years.</summary>
    public int Age { get; set; } = 3;

    /// <summary>One year older; the Actions menu of the pet's window runs it.</summary>
    public void HaveBirthday()
    {
      Age++;
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
