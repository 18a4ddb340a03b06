using System.ComponentModel;

namespace SoltaRia.Controls
{
    /// <summary>
    /// The program's background worker, handed to plug-ins that report what they find as progress.
    /// </summary>
    public class ExtendedBackgroundWorker : BackgroundWorker
    {
        public ExtendedBackgroundWorker()
        {
            WorkerReportsProgress = true;
        }
    }
}
