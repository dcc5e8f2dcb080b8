namespace SellaNor.Enums.Homepage
{
    /// <summary>
    /// First element the home page opens.
    /// </summary>
    public enum StartType
    {
        Dashboard = 0,
        Hierarchy = 1,
        Notifications = 2
    }
}
