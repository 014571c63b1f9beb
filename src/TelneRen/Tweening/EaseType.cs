/*
 * Choice of curve for TweenUtils.TweenFloat; any value but CubicOut eases linearly.
 */
namespace TelneRen.Tweening
{
    public enum EaseType
    {
        Linear,
        CubicOut
    }
}
