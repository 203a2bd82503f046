// Stand-in for the platform's renewal process types: what the renewal filters choose for a header.
namespace Xiap.Framework.Common
{
    public enum RenewalProcessType
    {
        RenewalManual = 1,
        RenewalAutomatic = 2,
        RenewalAutoReview = 3,
        DoNotRenew = 4,
        DoNotProcess = 5,
        UsePolicyRenewalProcessType = 6
    }

    public enum PostRenewalProcessType
    {
        DoNotProcess = 1,
        AuthorisePostRenewal = 2,
        BespokePostRenewalProcess = 3,
        PostRenewalLapse = 4,
        PostRenewalDeleteAndLapse = 5
    }
}
