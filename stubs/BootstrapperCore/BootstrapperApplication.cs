// Stand-in for the WiX Burn engine (BootstrapperCore): the base class of a managed installer UI.
// The engine raises the events below from its own thread while it detects, plans and applies.
using System;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public abstract class BootstrapperApplication
    {
        public Engine Engine { get; private set; }
        public Command Command { get; private set; }

        public event EventHandler<DetectBeginEventArgs> DetectBegin;
        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;
        public event EventHandler<DetectCompleteEventArgs> DetectComplete;
        public event EventHandler<PlanCompleteEventArgs> PlanComplete;
        public event EventHandler<ApplyBeginEventArgs> ApplyBegin;
        public event EventHandler<ResolveSourceEventArgs> ResolveSource;
        public event EventHandler<ExecuteFilesInUseEventArgs> ExecuteFilesInUse;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        /// <summary>What the engine does on loading the UI: it hands over itself and the command line.</summary>
        public void Initialize(Engine engine, Command command)
        {
            Engine = engine;
            Command = command;
            engine.Application = this;
        }

        /// <summary>Runs the UI; the engine calls it on an STA thread of its own.</summary>
        public void Start()
        {
            Run();
        }

        protected abstract void Run();

        internal void OnDetectBegin(DetectBeginEventArgs e) { DetectBegin?.Invoke(this, e); }
        internal void OnDetectRelatedBundle(DetectRelatedBundleEventArgs e) { DetectRelatedBundle?.Invoke(this, e); }
        internal void OnDetectComplete(DetectCompleteEventArgs e) { DetectComplete?.Invoke(this, e); }
        internal void OnPlanComplete(PlanCompleteEventArgs e) { PlanComplete?.Invoke(this, e); }
        internal void OnApplyBegin(ApplyBeginEventArgs e) { ApplyBegin?.Invoke(this, e); }
        internal void OnResolveSource(ResolveSourceEventArgs e) { ResolveSource?.Invoke(this, e); }
        internal void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs e) { ExecuteFilesInUse?.Invoke(this, e); }
        internal void OnProgress(ProgressEventArgs e) { Progress?.Invoke(this, e); }
        internal void OnApplyComplete(ApplyCompleteEventArgs e) { ApplyComplete?.Invoke(this, e); }
    }
}
