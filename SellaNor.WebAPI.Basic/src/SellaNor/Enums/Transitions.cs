namespace SellaNor.Enums.Transitions
{
    /// <summary>
    /// Animation between two steps of a dashboard rotation.
    /// </summary>
    public enum AnimationType
    {
        None = 0,
        Fade = 1,
        Overlap = 2,
        Right = 3,
        Left = 4,
        Up = 5,
        Down = 6
    }

    /// <summary>
    /// Length of a transition animation, in seconds.
    /// </summary>
    public enum AnimDuration
    {
        Short = 1,
        Normal = 2,
        Long = 3
    }
}
