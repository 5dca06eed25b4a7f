namespace DravaVo.Base
{
    /// <summary>
    /// How long a toast stays: Short is 2 seconds, Long 5.
    /// </summary>
    public enum ToastDuration
    {
        Short = 2,
        Long = 5
    }
}
