namespace SellaNor.Enums.Dashboards
{
    /// <summary>
    /// How a dashboard widget is shown. -1 (no widget type) is kept outside the enum.
    /// infolder behaves as Hierarchy and inquery as Document.
    /// </summary>
    public enum WidgetType
    {
        Elemento = 0,
        Texto = 1,
        Button = 2,
        Document = 3,
        RealTime = 4,
        Hierarchy = Texto,
        infolder = Hierarchy,
        inquery = Document
    }
}
