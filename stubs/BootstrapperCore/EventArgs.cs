// Stand-in for the WiX Burn engine (BootstrapperCore): the event arguments of the events the installer UI handles.
using System;
using System.Collections.Generic;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public class ResultEventArgs : EventArgs
    {
        public Result Result { get; set; }
    }

    /// <summary>Status is an HRESULT: 0 on success, negative on failure.</summary>
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(int status)
        {
            Status = status;
        }

        public int Status { get; private set; }
    }

    public class DetectBeginEventArgs : ResultEventArgs
    {
        public DetectBeginEventArgs(bool installed)
        {
            Installed = installed;
        }

        /// <summary>True when this very version of the bundle is registered on the machine.</summary>
        public bool Installed { get; private set; }
    }

    public class DetectRelatedBundleEventArgs : ResultEventArgs
    {
        public DetectRelatedBundleEventArgs(Version version, RelatedOperation operation)
        {
            Version = version;
            Operation = operation;
        }

        public Version Version { get; private set; }
        public RelatedOperation Operation { get; private set; }
    }

    public class DetectUpdateEventArgs : ResultEventArgs
    {
        public string UpdateLocation { get; set; }
        public Version Version { get; set; }
    }

    public class DetectCompleteEventArgs : StatusEventArgs
    {
        public DetectCompleteEventArgs(int status) : base(status) { }
    }

    public class PlanCompleteEventArgs : StatusEventArgs
    {
        public PlanCompleteEventArgs(int status) : base(status) { }
    }

    public class ApplyBeginEventArgs : ResultEventArgs
    {
    }

    public class ProgressEventArgs : ResultEventArgs
    {
        public ProgressEventArgs(int overallPercentage)
        {
            OverallPercentage = overallPercentage;
        }

        public int OverallPercentage { get; private set; }
    }

    public class ResolveSourceEventArgs : ResultEventArgs
    {
        public ResolveSourceEventArgs(string packageOrContainerId, string localSource, string downloadSource)
        {
            PackageOrContainerId = packageOrContainerId;
            LocalSource = localSource;
            DownloadSource = downloadSource;
        }

        public string PackageOrContainerId { get; private set; }
        public string LocalSource { get; private set; }
        public string DownloadSource { get; private set; }
    }

    /// <summary>Files holds the ids of the processes that run from the install folder.</summary>
    public class ExecuteFilesInUseEventArgs : ResultEventArgs
    {
        public ExecuteFilesInUseEventArgs(string packageId, IList<string> files)
        {
            PackageId = packageId;
            Files = files;
        }

        public string PackageId { get; private set; }
        public IList<string> Files { get; private set; }
    }

    public class ApplyCompleteEventArgs : StatusEventArgs
    {
        public ApplyCompleteEventArgs(int status) : base(status) { }
    }
}
