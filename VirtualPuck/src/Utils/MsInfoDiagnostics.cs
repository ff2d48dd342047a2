/*
 * Runs msinfo32 to write a full system report into the user-data folder, skipping the run when
 * that report file already exists.
 */
using System.IO;
using VirtualPuck.Config;

namespace VirtualPuck.Utils
{
    public class MsInfoDiagnostics
    {
        public static readonly string FULL_SYSTEM_INFO = "full-system-info.nfo";

        private readonly UserData userData;
        private readonly MsInfoWrapper msInfoWrapper;

        public MsInfoDiagnostics(UserData userData, MsInfoWrapper msInfoWrapper)
        {
            this.userData = userData;
            this.msInfoWrapper = msInfoWrapper;
        }

        public virtual void CaptureFullSystemInfoOnce()
        {
            // The existence check and the output argument resolve to the same path. Process.Start
            // does not wait for msinfo32 to finish, so the file may not exist yet when this
            // returns.
            if (!File.Exists(this.OutputFilePath()))
            {
                msInfoWrapper.Start(this.userData.FilePath(FULL_SYSTEM_INFO));
            }
        }

        private string OutputFilePath()
        {
            return this.userData.FilePath(FULL_SYSTEM_INFO);
        }
    }
}
