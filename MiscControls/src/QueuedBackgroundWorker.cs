/*
 * Runs BackgroundWorker jobs one at a time. Each RunWorkerAsync call queues its argument and
 * starts it at once if the worker is idle; otherwise RunWorkerCompleted starts the next queued
 * item. CancelAsync empties the queue, then cancels the current run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MiscControls
{
    // Background worker, with the optional to queue jobs to run later.
    // Not fully inhereted since capicity to run multiple jobs at the same time is lost.
    public class QueuedBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Pending arguments in call order; the parameterless overload queues null.
        /// </summary>
        Queue<object> waitingAsync = new Queue<object>();

        private System.ComponentModel.Container components;
        private System.Windows.Forms.Timer timer1;

        public QueuedBackgroundWorker()
        {
            InitializeComponent();
        }

        public new void RunWorkerAsync()
        {
            RunWorkerAsync(null);
        }
        public new void RunWorkerAsync(object argument)
        {
            waitingAsync.Enqueue(argument);

            if (!IsBusy)
                StartNextFromQueue();
        }

        public new void CancelAsync()
        {
            // The queue is emptied before cancelling, so the completion handler finds nothing more
            // to start.
            waitingAsync.Clear();

            base.CancelAsync();
        }

        void StartNextFromQueue()
        {
            // base.RunWorkerAsync may only start when idle.
            if (IsBusy)
                throw new Exception("Tried to start next but worker was busy");

            if (waitingAsync.Count > 0)
            {
                base.RunWorkerAsync(waitingAsync.Dequeue());
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer1.Tick += new EventHandler(timer1_Tick);
            // Custom
            this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(QueuedBackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Chains the next queued argument once a run finishes.
        /// </summary>
        void QueuedBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartNextFromQueue();
        }

        void timer1_Tick(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                StartNextFromQueue();
                timer1.Stop();
            }
        }
    }
}
