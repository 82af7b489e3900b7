/*
 * Two states for an install task: waiting or finished.
 */
using System.Windows.Forms;
using Brivono.Utils;

namespace Brivono.RCPlus.Win.Install
{
    public enum InstallTaskState
    {
        Waiting =0,

        Finished=1,
    }
}
