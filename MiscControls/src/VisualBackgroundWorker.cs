/*
 * A UserControl that wraps a BackgroundWorker with a progress bar and a status label. Its DoWork,
 * ProgressChanged and RunWorkerCompleted events re-raise the inner worker's events with this
 * control as sender. ProgressChanged first copies the percentage into the bar and the user state
 * into the label. The remaining methods and properties pass through to the inner worker.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MiscControls
{
    public class VisualBackgroundWorker : UserControl
    {
        public VisualBackgroundWorker()
        {
            InitializeComponent();

            label1.Text = "";   // Avoiding the text to show up in the designer
        }

        #region BackgroundWorker wrapper

        #region Event forwarding

        /// <summary>
        /// Each event keeps its own delegate field, so subscribers receive this control, not the
        /// inner worker, as sender.
        /// </summary>
        DoWorkEventHandler doWork;
        [Category("Worker")]
        public event DoWorkEventHandler DoWork
        {
            add { doWork += value; }
            remove { doWork -= value; }
        }
        /// <summary>
        /// BackgroundWorker raises DoWork on a pool thread, so these handlers run off the UI
        /// thread.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (doWork != null)
                doWork(this, e);
        }

        ProgressChangedEventHandler progressChanged;
        [Category("Worker")]
        public event ProgressChangedEventHandler ProgressChanged
        {
            add { progressChanged += value; }
            remove { progressChanged -= value; }
        }
        void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage must lie within the bar's Minimum to Maximum range (0 to 100 by
            // default). UserState is cast to string, so ReportProgress without a state clears the
            // label.
            progressBar1.Value = e.ProgressPercentage;
            label1.Text = (string)e.UserState;
            if (progressChanged != null)
                progressChanged(this, e);
        }

        /// <summary>
        /// Reads the status label, which holds the last reported user state.
        /// </summary>
        public override string Text
        {
            get
            {
                return label1.Text;
            }
        }

        RunWorkerCompletedEventHandler runWorkerCompleted;
        [Category("Worker")]
        public event RunWorkerCompletedEventHandler RunWorkerCompleted
        {
            add { runWorkerCompleted += value; }
            remove { runWorkerCompleted -= value; }
        }
        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (runWorkerCompleted != null)
                runWorkerCompleted(this, e);
        }
        #endregion

        public void CancelAsync()
        {
            backgroundWorker1.CancelAsync();
        }

        /// <summary>
        /// Progress reporting works because InitializeComponent sets WorkerReportsProgress on the
        /// inner worker.
        /// </summary>
        public void ReportProgress(int percentProgress)
        {
            backgroundWorker1.ReportProgress(percentProgress);
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            backgroundWorker1.ReportProgress(percentProgress, userState);
        }

        public void RunWorkerAsync()
        {
            backgroundWorker1.RunWorkerAsync();
        }

        public void RunWorkerAsync(object argument)
        {
            backgroundWorker1.RunWorkerAsync(argument);
        }

        [Browsable(false)]
        public bool CancellationPending
        {
            get { return backgroundWorker1.CancellationPending; }
        }

        [Browsable(false)]
        public bool IsBusy
        {
            get { return backgroundWorker1.IsBusy; }
        }

        /// <summary>
        /// Stored on the inner worker; the wrapper keeps no copy of the setting.
        /// </summary>
        [DefaultValue(false)]
        [Category("Worker")]
        public bool WorkerSupportsCancellation
        {
            get { return backgroundWorker1.WorkerSupportsCancellation; }
            set { backgroundWorker1.WorkerSupportsCancellation = value; }
        }

        /// <summary>
        /// Gives callers the inner worker for members this class does not wrap.
        /// </summary>
        public BackgroundWorker BackgroundWorker
        {
            get
            {
                return backgroundWorker1;
            }
        }
        #endregion
        
        /// <summary>
        /// Hands out the bar itself, so callers can change its range or style.
        /// </summary>
        public System.Windows.Forms.ProgressBar GetProgressBar()
        {
            return progressBar1;
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(0, 21);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(321, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(315, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Current process";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // VisualBackgroundWorker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Name = "VisualBackgroundWorker";
            this.Size = new System.Drawing.Size(321, 44);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
