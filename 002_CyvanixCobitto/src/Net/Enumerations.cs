using Cyvanix.Cobitto.Net;

namespace Cyvanix.Cobitto.Net
{
    public enum GroupPermission
    {
        Public,
        Confidential,
        Private,
        Secret,
    }

    public enum MemberStatus
    {
        /// <summary>
        /// NotContained is 0, so it is the default for an unset status.
        /// </summary>
        NotContained,
        Joined,
        PendingApplicantUser,
        PendingApproverUser,
    }

 

    public enum MessageCode
    {
        /// <summary>
        /// Only the texts listed in ToCode map to a value other than Unknown.
        /// </summary>
        Success,
        GroupNameExists,
        Unknown,
    }


}
