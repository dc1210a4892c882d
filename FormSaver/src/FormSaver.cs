/*
 * Attaches to a form as a component and takes a snapshot of the form's state when it loads. It
 * then restores the saved state from disk, and writes the current state back when the form closes.
 * Saved values are compared with the snapshot stored beside them, so only controls that still hold
 * that snapshot's value are changed. ApplyUserSettings and Reset apply values without that check.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace FormSaver
{
  public class FormSaver : Component
  {
    Form form;
    bool saveContent;
    string filename;

    FormSettings originalFormSettings;
    PersistentFormSettings userFormSettings;

    [DefaultValue("")]
    [Browsable(false)]
    public Form Form 
    { 
      get 
      {
        // In the designer, the owning form is taken from the host's root component.
        if (form == null && this.DesignMode)
        {
          IDesignerHost host = (IDesignerHost) this.GetService(typeof (IDesignerHost));
          if (host != null)
            this.form = (host.RootComponent as Form);
        }
        return form;
      }
      set 
      {
        if (form != value)
        {
          form = value;
          filename = form.GetType().Name + ".formSaver";
          // The Load and FormClosing handlers drive loading and saving, so a form must be assigned
          // before it loads.
          form.StartPosition = FormStartPosition.CenterScreen;
          form.Load += form_Load;
          form.FormClosing += new FormClosingEventHandler(form_FormClosing);
        }

      }
    }

    [DefaultValue(false)]
    public bool SaveContent { get { return saveContent; } set {saveContent = value;} }

    public FormSaver(System.ComponentModel.IContainer container)
    {
      container.Add(this);
    }

    private void form_Load(object sender, EventArgs e)
    {
      // The snapshot is taken before saved values are applied, so Reset returns the form to its
      // state at load.
      originalFormSettings = new FormSettings(form, saveContent);

      // A missing file or folder means nothing has been saved yet and is ignored. Any other
      // failure is shown in a message, and the form stays as designed.
      try
      {
        userFormSettings = (PersistentFormSettings)PersistentObjects.Persistent.Load(form.Name + ".formSaver");
      }
      catch (FileNotFoundException)
      { }
      catch (DirectoryNotFoundException)
      { }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Could not load settings");
      }
      if (userFormSettings != null)
      {
        // Saved bounds stand as they are: Mono centres a CenterScreen form after its Load.
        form.StartPosition = FormStartPosition.Manual;
        userFormSettings.FormSettings.Apply(form, userFormSettings.BasedOnOriginal);
      }
    }
    
    public void ApplyUserSettings()
    {
      if (userFormSettings != null)
        userFormSettings.FormSettings.Apply(form, null);
    }

    public void SaveSettings()
    {
      
      FormSettings formSettings = new FormSettings(form, saveContent);
      PersistentFormSettings userSettings = new PersistentFormSettings(
        form.Name + ".formSaver",
        formSettings,
        originalFormSettings
      );
      userSettings.Save(userSettings.Filename());
    }

    public void Reset()
    {
      originalFormSettings.Apply(form, null);
    }

    void form_FormClosing(object sender, FormClosingEventArgs e)
    {
      SaveSettings();
    }

  }
}
